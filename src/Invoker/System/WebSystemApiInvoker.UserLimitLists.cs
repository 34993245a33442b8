/*
 * Serves permission ("limit") data to a web client as ExecuteResult responses. Each method reads
 * its JSON input from the inherited Param, opens a database context for the database named by
 * ZTDBName, runs parameterized SQL and wraps the rows in the result. Any exception is logged and
 * turned into a bare ERROR result. The tree method returns one level of model limit nodes. The two
 * list methods take the children of a given limit and, for each child, run a five-statement batch
 * that sorts its sub-limits into Read, Add, Edit, Del and other groups by ID suffix: one reads a
 * login's stored values, the other reads the model table with every value zero.
 */
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using TelriDor.DbConnection;
using System.Data;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Returns the direct children of one node in the model limit tree, so a client walks the
        /// tree one level per call by passing a returned LimitID back as Type.
        /// </summary>
        public ExecuteResult WebGetUserLimitTree()
        {
            try
            {
                // Param is deserialized before the database is touched, so malformed JSON or a
                // missing ZTDBName ends in the catch block and an ERROR result rather than a
                // partial answer.
                WebGetUserLimitTreeModel p = JsonConvert.DeserializeObject<WebGetUserLimitTreeModel>(Param.ToString());

                string strSQL = string.Empty;

                // The context is created per call for the database named in the request and is
                // disposed when the using block exits, including after the return below.
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(p.ZTDBName))
                {
                    // Only LimitID and LimitName are selected; rows are ordered by SysID so
                    // siblings keep a stable display order. A parent with no children gives an
                    // empty collection, not an error.
                    strSQL = string.Format(@"SELECT LimitID,LimitName FROM dbo.Aps_Model_UserLimit WHERE ParID=@ParID ORDER BY SysID");
                    // The request's Type value is bound as @ParID, so it selects the parent node
                    // whose children are listed.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dbContext.Query<WebGetUserLimitTreeBack>(strSQL, new { ParID = p.Type }));
                }
            }
            catch (Exception ex)
            {
                // The full exception text is written to the log, while the caller only receives
                // the ERROR code with no message or data.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// Builds, for every child of the requested limit, a record holding the child plus the
        /// values one login holds for its sub-limits, grouped as Read, Add, Edit, Del and other.
        /// </summary>
        public ExecuteResult WebGetUserLimitList()
        {
            try
            {
                WebGetUserLimitList p = JsonConvert.DeserializeObject<WebGetUserLimitList>(Param.ToString());

                List<WebGetUserLimitListBack> WebGetUserLimitListBack = new List<WebGetUserLimitListBack>();

                // Both dt and dtall are reassigned by the queries below before they are read.
                DataTable dt = new DataTable();
                DataTable[] dtall = new DataTable[5];
                string Where = string.Empty;
                string LimitID = string.Empty;

                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(p.ZTDBName))
                {
                    // The constant 0 column means every top-level record's LimitVal comes out
                    // false; only the grouped sub-lists carry the login's stored values.
                    Where = string.Format(@"SELECT LimitID,LimitName, 0 LimitValue FROM dbo.Aps_Model_UserLimit WHERE ParID=@ParID");
                    dt = dbContext.QueryDataTable(Where, new { ParID = p.LimitID }, null, null, CommandType.Text);
                    // With no children the loop is skipped and the method returns SUCCESS with an
                    // empty list.
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // A fresh record and five fresh lists are made per child, so entries
                            // never leak from one child into the next.
                            WebGetUserLimitListBack DLWGetModel = new WebGetUserLimitListBack();

                            List<ReadListBack> ReadListBack = new List<ReadListBack>();
                            List<ADDListBack> ADDListBack = new List<ADDListBack>();
                            List<EditListBack> EditListBack = new List<EditListBack>();
                            List<DelListBack> DelListBack = new List<DelListBack>();
                            List<OtherListBack> OtherListBack = new List<OtherListBack>();

                            DLWGetModel.LimitID = row["LimitID"].ToString();
                            DLWGetModel.LimitName = row["LimitName"].ToString();
                            // Any LimitValue text other than "0" counts as true. A database NULL
                            // becomes an empty string through ToString and so also reads as true.
                            DLWGetModel.LimitVal = row["LimitValue"].ToString() == "0" ? false : true;

                            // The child's ID serves as both @ParID and the base of the suffixed
                            // IDs below. Example: a child "M1" is matched against "M1_Read",
                            // "M1_Add", "M1_Edit" and "M1_Del" among the rows whose ParID is "M1".
                            LimitID = row["LimitID"].ToString();
                            // Five SELECTs are sent in one batch, one batch per child, so n
                            // children cost n + 1 queries in total. The result tables are read by
                            // position: 0 Read, 1 Add, 2 Edit, 3 Del, 4 everything under the child
                            // that matches none of the four suffixed IDs. If fewer than five
                            // tables came back, the indexing below would throw and the catch would
                            // return ERROR.
                            dtall = dbContext.ExecuteProcedureEx(@"SELECT LimitID,LimitName,LimitValue FROM dbo.Aps_Sys_UserLimit WHERE ParID=@ParID AND LoginID=@LoginID AND LimitID =@LimitID + '_Read'
                                                        SELECT LimitID,LimitName,LimitValue FROM dbo.Aps_Sys_UserLimit WHERE ParID=@ParID AND LoginID=@LoginID AND LimitID =@LimitID + '_Add'
                                                        SELECT LimitID,LimitName,LimitValue FROM dbo.Aps_Sys_UserLimit WHERE ParID=@ParID AND LoginID=@LoginID AND LimitID =@LimitID + '_Edit'
                                                        SELECT LimitID,LimitName,LimitValue FROM dbo.Aps_Sys_UserLimit WHERE ParID=@ParID AND LoginID=@LoginID AND LimitID =@LimitID + '_Del'
                                                        SELECT LimitID,LimitName,LimitValue FROM dbo.Aps_Sys_UserLimit WHERE ParID=@ParID AND LoginID=@LoginID AND (LimitID !=@LimitID + '_Read' AND LimitID !=@LimitID + '_Add' AND LimitID !=@LimitID + '_Edit' AND LimitID !=@LimitID + '_Del' )",
                                new { ParID = row["LimitID"].ToString(), LoginID = p.LimitLoginID, LimitID = LimitID }, null, null, CommandType.Text);

                            #region 菜单权限
                            // Each group list is assigned only when its result set has rows;
                            // otherwise that property of the record is left unassigned rather than
                            // set to an empty list.
                            if (dtall[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtall[0].Rows)
                                {
                                    ReadListBack ListBack = new ReadListBack();
                                    ListBack.LimitID = dr["LimitID"].ToString();
                                    ListBack.LimitName = dr["LimitName"].ToString();
                                    ListBack.LimitVal = dr["LimitValue"].ToString() == "0" ? false : true;

                                    ReadListBack.Add(ListBack);
                                }
                                DLWGetModel.ReadList = ReadListBack;
                            }

                            // Result set 1 holds the row whose ID is the child ID plus "_Add".
                            if (dtall[1].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtall[1].Rows)
                                {
                                    ADDListBack ListBack = new ADDListBack();
                                    ListBack.LimitID = dr["LimitID"].ToString();
                                    ListBack.LimitName = dr["LimitName"].ToString();
                                    ListBack.LimitVal = dr["LimitValue"].ToString() == "0" ? false : true;

                                    ADDListBack.Add(ListBack);
                                }
                                DLWGetModel.ADDList = ADDListBack;
                            }

                            // Result set 2 holds the row whose ID is the child ID plus "_Edit".
                            if (dtall[2].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtall[2].Rows)
                                {
                                    EditListBack ListBack = new EditListBack();
                                    ListBack.LimitID = dr["LimitID"].ToString();
                                    ListBack.LimitName = dr["LimitName"].ToString();
                                    ListBack.LimitVal = dr["LimitValue"].ToString() == "0" ? false : true;

                                    EditListBack.Add(ListBack);
                                }
                                DLWGetModel.EditList = EditListBack;
                            }

                            // Result set 3 holds the row whose ID is the child ID plus "_Del".
                            if (dtall[3].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtall[3].Rows)
                                {
                                    DelListBack ListBack = new DelListBack();
                                    ListBack.LimitID = dr["LimitID"].ToString();
                                    ListBack.LimitName = dr["LimitName"].ToString();
                                    ListBack.LimitVal = dr["LimitValue"].ToString() == "0" ? false : true;

                                    DelListBack.Add(ListBack);
                                }
                                DLWGetModel.DelList = DelListBack;
                            }

                            // Result set 4 gathers every other sub-limit of this child for the
                            // login, so the other list can hold many rows while the four fixed
                            // groups normally hold at most the rows with one exact ID each.
                            if (dtall[4].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtall[4].Rows)
                                {
                                    OtherListBack ListBack = new OtherListBack();
                                    ListBack.LimitID = dr["LimitID"].ToString();
                                    ListBack.LimitName = dr["LimitName"].ToString();
                                    ListBack.LimitVal = dr["LimitValue"].ToString() == "0" ? false : true;

                                    OtherListBack.Add(ListBack);
                                }
                                DLWGetModel.OtherList = OtherListBack;
                            }
                            #endregion

                            // Records are appended in the order the first query returned the
                            // children; that query has no ORDER BY, so the order is whatever the
                            // database yields.
                            WebGetUserLimitListBack.Add(DLWGetModel);
                        }

                    }

                }

                // The list is returned even when some records lack one or more group lists.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", WebGetUserLimitListBack);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }


        /// <summary>
        /// Same shape of output as WebGetUserLimitList, but read entirely from the model table and
        /// without any login, so it describes the available sub-limits of each child with every
        /// value false.
        /// </summary>
        public ExecuteResult WebGetUserLimitModelList()
        {
            try
            {
                // The same input type as the user list is reused; only ZTDBName and LimitID are
                // read here, and LimitLoginID plays no part.
                WebGetUserLimitList p = JsonConvert.DeserializeObject<WebGetUserLimitList>(Param.ToString());

                List<WebGetUserLimitListBack> WebGetUserLimitListBack = new List<WebGetUserLimitListBack>();

                DataTable dt = new DataTable();
                DataTable[] dtall = new DataTable[5];
                string Where = string.Empty;
                string LimitID = string.Empty;

                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(p.ZTDBName))
                {
                    // Children of the requested limit, with the same constant 0 value, so each
                    // top-level LimitVal is false.
                    Where = string.Format(@"SELECT LimitID,LimitName, 0 LimitValue FROM dbo.Aps_Model_UserLimit WHERE ParID=@ParID");
                    dt = dbContext.QueryDataTable(Where, new { ParID = p.LimitID }, null, null, CommandType.Text);
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            WebGetUserLimitListBack DLWGetModel = new WebGetUserLimitListBack();

                            List<ReadListBack> ReadListBack = new List<ReadListBack>();
                            List<ADDListBack> ADDListBack = new List<ADDListBack>();
                            List<EditListBack> EditListBack = new List<EditListBack>();
                            List<DelListBack> DelListBack = new List<DelListBack>();
                            List<OtherListBack> OtherListBack = new List<OtherListBack>();

                            DLWGetModel.LimitID = row["LimitID"].ToString();
                            DLWGetModel.LimitName = row["LimitName"].ToString();
                            // The column is always 0 here, so this comparison always yields false.
                            DLWGetModel.LimitVal = row["LimitValue"].ToString() == "0" ? false : true;

                            LimitID = row["LimitID"].ToString();
                            // Same five-way split by suffix as the user version, but against
                            // Aps_Model_UserLimit with a constant 0 value column, so every
                            // LimitVal in the groups is false too. Example: for child "M1" the
                            // four fixed groups are the model rows "M1_Read", "M1_Add", "M1_Edit"
                            // and "M1_Del", and the fifth group holds the other model rows under
                            // "M1".
                            dtall = dbContext.ExecuteProcedureEx(@"SELECT LimitID,LimitName,0 LimitValue FROM dbo.Aps_Model_UserLimit WHERE ParID=@ParID  AND LimitID =@LimitID + '_Read'
                                                            SELECT LimitID,LimitName,0 LimitValue FROM dbo.Aps_Model_UserLimit WHERE ParID=@ParID  AND LimitID =@LimitID + '_Add'
                                                            SELECT LimitID,LimitName,0 LimitValue FROM dbo.Aps_Model_UserLimit WHERE ParID=@ParID  AND LimitID =@LimitID + '_Edit'
                                                            SELECT LimitID,LimitName,0 LimitValue FROM dbo.Aps_Model_UserLimit WHERE ParID=@ParID  AND LimitID =@LimitID + '_Del'
                                                            SELECT LimitID,LimitName,0 LimitValue FROM dbo.Aps_Model_UserLimit WHERE ParID=@ParID  AND (LimitID !=@LimitID + '_Read' AND LimitID !=@LimitID + '_Add' AND LimitID !=@LimitID + '_Edit' AND LimitID !=@LimitID + '_Del' )",
                                new { ParID = row["LimitID"].ToString(), LimitID = LimitID }, null, null, CommandType.Text);

                            #region 菜单权限
                            // As in the user version, a group list is set only when its result set
                            // is non-empty.
                            if (dtall[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtall[0].Rows)
                                {
                                    ReadListBack ListBack = new ReadListBack();
                                    ListBack.LimitID = dr["LimitID"].ToString();
                                    ListBack.LimitName = dr["LimitName"].ToString();
                                    ListBack.LimitVal = dr["LimitValue"].ToString() == "0" ? false : true;

                                    ReadListBack.Add(ListBack);
                                }
                                DLWGetModel.ReadList = ReadListBack;
                            }

                            // Result set 1 holds the model row for the child ID plus "_Add".
                            if (dtall[1].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtall[1].Rows)
                                {
                                    ADDListBack ListBack = new ADDListBack();
                                    ListBack.LimitID = dr["LimitID"].ToString();
                                    ListBack.LimitName = dr["LimitName"].ToString();
                                    ListBack.LimitVal = dr["LimitValue"].ToString() == "0" ? false : true;

                                    ADDListBack.Add(ListBack);
                                }
                                DLWGetModel.ADDList = ADDListBack;
                            }

                            // Result set 2 holds the model row for the child ID plus "_Edit".
                            if (dtall[2].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtall[2].Rows)
                                {
                                    EditListBack ListBack = new EditListBack();
                                    ListBack.LimitID = dr["LimitID"].ToString();
                                    ListBack.LimitName = dr["LimitName"].ToString();
                                    ListBack.LimitVal = dr["LimitValue"].ToString() == "0" ? false : true;

                                    EditListBack.Add(ListBack);
                                }
                                DLWGetModel.EditList = EditListBack;
                            }

                            // Result set 3 holds the model row for the child ID plus "_Del".
                            if (dtall[3].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtall[3].Rows)
                                {
                                    DelListBack ListBack = new DelListBack();
                                    ListBack.LimitID = dr["LimitID"].ToString();
                                    ListBack.LimitName = dr["LimitName"].ToString();
                                    ListBack.LimitVal = dr["LimitValue"].ToString() == "0" ? false : true;

                                    DelListBack.Add(ListBack);
                                }
                                DLWGetModel.DelList = DelListBack;
                            }

                            // Result set 4 holds every other model row under this child.
                            if (dtall[4].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtall[4].Rows)
                                {
                                    OtherListBack ListBack = new OtherListBack();
                                    ListBack.LimitID = dr["LimitID"].ToString();
                                    ListBack.LimitName = dr["LimitName"].ToString();
                                    ListBack.LimitVal = dr["LimitValue"].ToString() == "0" ? false : true;

                                    OtherListBack.Add(ListBack);
                                }
                                DLWGetModel.OtherList = OtherListBack;
                            }
                            #endregion

                            // One record is added per child row from the first query, whether or
                            // not any of its groups had rows.
                            WebGetUserLimitListBack.Add(DLWGetModel);
                        }

                    }

                }

                // SUCCESS is returned with the list, which is empty when the requested limit has
                // no children.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", WebGetUserLimitListBack);
            }
            catch (Exception ex)
            {
                // As elsewhere in this class, the error is logged in full and the caller only
                // receives the ERROR code.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }


    }
}
