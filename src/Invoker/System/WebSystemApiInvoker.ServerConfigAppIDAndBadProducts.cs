/*
 * Provides the web endpoints for maintaining defect items: listing them with filters and paging,
 * adding or editing one, and deleting or stopping a batch, plus one endpoint that returns a
 * freshly generated ID. Each method reads its request by deserializing the inherited Param JSON,
 * opens a database context for the model's ZTDBName, and runs SQL against Aps_Bas_Defects through
 * Dapper or ExecuteProcedureEx. Write endpoints first look up the caller's LimitValue in
 * Aps_Sys_UserLimit and refuse the action when it is missing or zero. Exceptions are logged and
 * returned as an ERROR result.
 */
using Carpa.Dependency;
using Dapper;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.Dto.Input;
using NPOI.Util;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        #region 新增配置appID
        /// <summary>
        /// Nothing is stored or looked up; the only output is a new GUID.
        /// </summary>
        public ExecuteResult WebNewServerConfigAppID()
        {
            try
            {
                int resCode = 0;
                string resMsg = "";
                string content = "";
                Guid uid = Guid.NewGuid();
                // The result code is 0 cast to ResCodeEnum. The "N" format gives 32 hex digits
                // with no hyphens or braces, lowercased.
                return new ExecuteResult((ResCodeEnum)resCode, resMsg, content, uid.ToString("N").ToLower());
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion

        #region 获取不良品项内容列表
        /// <summary>
        /// 获取基础数据列表
        /// </summary>
        public ExecuteResult WebGetBadProductsList()
        {
            try
            {
                // The model supplies the three text filters, IsStop, Page, PageSize and ZTDBName.
                var entity = JsonConvert.DeserializeObject<WebBadProductsModel>(Param.ToString());
                string sql = string.Empty;
                string where = string.Empty;
                string Total = string.Empty;
                DataTable dt = new DataTable();
                DataTable[] dts = new DataTable[2];
                // Each non-empty filter appends a LIKE condition ending in "AND". The "1=1" placed
                // after the accumulated text closes that trailing AND, so with no filters the
                // clause is just "where 1=1 ...".
                if (!string.IsNullOrEmpty(entity.UserCode))
                {
                    where += "  ABD.DefectsCode like @UserCode AND";
                }
                if (!string.IsNullOrEmpty(entity.BadProductsName))
                {
                    where += "  ABD.DefectsName like @BadProductsName AND";
                }
                if (!string.IsNullOrEmpty(entity.Comment))
                {
                    where += "  ABD.Comment like  @Comment AND";
                }
                string state = string.Empty;
                // Only IsStop "0" limits results to active rows. Any other value, including null,
                // returns both active and stopped rows.
                if (entity.IsStop == "0")
                {

                    state = " AND ABD.IsStop='0'";
                }
                // Wrapping each value in % makes the filters match substrings; for example,
                // UserCode "A1" becomes "%A1%".
                var param = new
                {
                    UserCode = "%" + entity.UserCode + "%",
                    BadProductsName = "%" + entity.BadProductsName + "%",
                    Comment = "%" + entity.Comment + "%",
                };

                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(entity.ZTDBName))
                {
                    // The batch copies the filtered, non-deleted rows into a temp table numbered
                    // by SysID. It then returns the total count, then the requested page, and
                    // finally drops the temp table. Page is 1-based: with Page 3 and PageSize 20,
                    // the bounds are (3-1)*20+1 = 41 and 3*20 = 60.
                    sql = string.Format(@"SELECT  ROW_NUMBER() OVER(ORDER BY ABD.SysID) AS RowIndex,DefectsID,DefectsCode,DefectsName,ABD.IsStop,ABD.Comment,CONVERT(NVARCHAR(50),ABD.CreateTime,120) CreateTime,ABD.CreateLoginID,ABD.UpdateLoginID, CONVERT(NVARCHAR(50),ABD.UpdateTime,120) UpdateTime,ISNULL(CreateUser.UserName,'') AS CreateName,ISNULL(UpdateUser.UserName,'') AS UpdateName INTO  #WebBadProducts FROM Aps_Bas_Defects ABD 
                                          LEFT JOIN  Aps_Sys_User CreateUser ON CreateUser.LoginID = ABD.CreateLoginID 
                                          LEFT JOIN Aps_Sys_User UpdateUser ON UpdateUser.LoginID = ABD.UpdateLoginID
                                          where " + where + @" 1=1 AND ABD.Deleted = '0' " + state + @"
                                         SELECT COUNT(*) total FROM #WebBadProducts WHERE 1=1;SELECT * FROM #WebBadProducts WHERE RowIndex BETWEEN " + ((entity.Page - 1) * entity.PageSize + 1) + " AND " + (entity.Page * entity.PageSize) + ";DROP TABLE #WebBadProducts ");

                    // The first table holds the single count cell and the second holds the page
                    // rows. If no tables come back, Total stays an empty string and List is an
                    // empty table.
                    dts = db.ExecuteProcedureEx(sql, param);
                    if (dts.Length != 0)
                    {
                        Total = dts[0].Rows[0][0].ToString();
                        dt = dts[1];
                    }
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { Total = Total, List = dt });
                }
            }
            catch (Exception ex)
            {
                // The failure result keeps the same Total/List shape, with Total "0", so callers
                // can read it the same way as a success.
                string Total = "0";
                DataTable dt = new DataTable();
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { Total = Total, List = dt });
            }
        }
        #endregion

        #region 新增或编辑不良品项
        public ExecuteResult WebAddOrEditBadProducts()
        {
            try
            {
                var entity = JsonConvert.DeserializeObject<WebBadProductsOperateModel>(Param.ToString());
                string sql = string.Empty;
                //判断当前编码是否重复 
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(entity.ZTDBName))
                {
                    string SqlWhere = string.Empty;
                    // Type "0" means edit. It excludes the record's own DefectsID so an unchanged
                    // code is not counted as a duplicate of itself.
                    if (entity.Type == "0")
                    {
                        SqlWhere = " AND DefectsID !=@DefectsID";
                    }
                    // Only rows that are neither deleted nor stopped count, so a code held by a
                    // stopped or deleted record can be reused.
                    var isnumber = db.QueryFirstOrDefault<int>(@"SELECT COUNT(*) FROM Aps_Bas_Defects WHERE 1=1  " + SqlWhere + @" AND DefectsCode =@UserCode AND Deleted ='0'  AND IsStop ='0' ", new { UserCode = entity.UserCode, DefectsID = entity.DefectsID });
                    if (isnumber > 0)
                    {
                        // A duplicate is reported with code SUCCESS and content "UserCodeRepeat",
                        // so callers must check the content, not just the code.
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "UserCodeRepeat");
                    }
                    else if (entity.Type == "1" || entity.Type == "2")//新增||复制新增
                    {
                        // Type "1" (new) and Type "2" (copy as new) share this path. A missing
                        // permission row yields the default 0, which is treated the same as an
                        // explicit 0.
                        var sqlStr = string.Format(@"select CAST(LimitValue as int) from Aps_Sys_UserLimit where LimitID='PC_Defects_Add' AND LoginID=@LoginID");
                        var limitadd = db.QueryFirstOrDefault<int>(sqlStr, new
                        {
                            LoginID = entity.LoginID
                        });
                        if (limitadd == 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "当前用户没有不良品项新增权限", "", "");
                        }
                        // The new DefectsID is the first 13 characters of a GUID's text, which is
                        // 8 hex digits, a hyphen and 4 hex digits. CreateTime is written as
                        // style-121 text, UpdateTime as null and UpdateLoginID as an empty string.
                        sql = string.Format(@"INSERT INTO Aps_Bas_Defects(DefectsID,DefectsCode,DefectsName,Comment,CreateTime,CreateLoginID,UpdateTime,UpdateLoginID) VALUES(LEFT(CAST(NEWID() AS VARCHAR(50)),13),@UserCode,@BadProductsName,@Comment,CONVERT(NVARCHAR(50), GETDATE(),121),@CreateID,null,'')");
                    }
                    else if (entity.Type == "0")//编辑
                    {
                        var sqlStr = string.Format(@"select CAST(LimitValue as int) from Aps_Sys_UserLimit where LimitID='PC_Defects_Edit' AND LoginID=@LoginID");
                        var limitadd = db.QueryFirstOrDefault<int>(sqlStr, new
                        {
                            LoginID = entity.LoginID
                        });
                        if (limitadd == 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "当前用户没有不良品项编辑权限", "", "");
                        }
                        sql = string.Format(@"UPDATE Aps_Bas_Defects SET DefectsCode=@UserCode,DefectsName=@BadProductsName,Comment=@Comment,UpdateTime=CONVERT(NVARCHAR(50), GETDATE(),121),UpdateLoginID = @UpdateID WHERE DefectsID=@DefectsID");
                    }

                    // One parameter object serves both the insert and the update. The caller's
                    // LoginID is supplied as both CreateID and UpdateID.
                    var param = new
                    {
                        UserCode = entity.UserCode,
                        BadProductsName = entity.BadProductsName,
                        Comment = entity.Comment,
                        DefectsID = entity.DefectsID,
                        CreateID = entity.LoginID,
                        UpdateID = entity.LoginID
                    };
                    // Execute returns the number of affected rows. An edit whose DefectsID matches
                    // no row affects 0 rows and returns ERROR with "error".
                    var rt = db.Execute(sql, param);
                    if (rt > 0)
                    {
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "success");
                    }
                    else
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion

        #region 删除停用不良品项
        /// <summary>
        /// 删除停用不良品项
        /// </summary>
        public ExecuteResult WebDeletedOrStopBadProducts()
        {
            try
            {
                // Type "0" means stop or re-enable, and any other Type means delete. State is the
                // value written to IsStop or Deleted respectively.
                var entity = JsonConvert.DeserializeObject<WebDeletedOrStopBadProductsModel>(Param.ToString());
                string sql = string.Empty;
                var ids = new List<string>();
                string state = string.Empty;

                int count = 0;
                // count is the number of IDs requested and is used later to report how many rows
                // were not updated.
                foreach (var item in entity.IDList)
                {
                    ids.Add(item.DefectsID);
                    count++;
                }
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(entity.ZTDBName))
                {
                    // Deletion needs the PC_Defects_Del permission and is blocked for the whole
                    // batch when any ID is still linked to an active, non-deleted process.
                    if (entity.Type != "0")
                    {
                        var sqlstr = string.Format(@"select CAST(LimitValue as int) from Aps_Sys_UserLimit where LimitID='PC_Defects_Del' AND LoginID=@LoginID");
                        var limitdel = db.QueryFirstOrDefault<int>(sqlstr, new
                        {

                            LoginID = entity.LoginID
                        });
                        if (limitdel == 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "当前用户没有不良品项删除权限", "", "当前用户没有不良品项删除权限");
                        }

                        // GROUP BY returns one count per referenced defect, and
                        // QueryFirstOrDefault reads the first. Any referenced ID therefore gives a
                        // value above 0, while no references give no rows and the default 0.
                        sql = string.Format(@"SELECT COUNT(PD.DefectsID) FROM Aps_Bas_Process P INNER JOIN Aps_Bas_ProcessHaveDefects PD ON P.ProcessID = PD.ProcessID WHERE P.Deleted ='0' AND P.IsStop='0' AND PD.DefectsID IN @IDs GROUP BY PD.DefectsID");
                        int SqlNum = db.QueryFirstOrDefault<int>(sql, new { IDs = ids });
                        if (SqlNum > 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "no");
                        }
                    }

                    // Stopping needs the PC_Defects_Stop permission and, unlike deletion, has no
                    // check against processes that use the defect.
                    if (entity.Type == "0")
                    {
                        var sqlstr = string.Format(@"select CAST(LimitValue as int) from Aps_Sys_UserLimit where LimitID='PC_Defects_Stop' AND LoginID=@LoginID");
                        var limitdel = db.QueryFirstOrDefault<int>(sqlstr, new
                        {

                            LoginID = entity.LoginID
                        });
                        if (limitdel == 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "当前用户没有不良品项停用权限", "", "");
                        }
                        state = ", IsStop = @State";

                    }
                    else
                    {
                        state = ", Deleted = @State";
                    }
                    // Dapper expands "IN @IDs" into one parameter per list element. UpdateTime is
                    // written as style-120 text, and the column set by State is chosen above.
                    sql = string.Format(@"UPDATE Aps_Bas_Defects SET UpdateTime =CONVERT(NVARCHAR(50), GETDATE(),120) " + state + @" WHERE DefectsID IN @IDs");
                    var sqlnum = db.Execute(sql, new { IDs = ids, State = entity.State });
                    int num = 0;
                    if (sqlnum > 0)
                    {
                        // Failures are requested IDs minus updated rows. For example, 5 IDs with 3
                        // rows updated gives "删除成功3行,失败2行!". A stop request only gets "success".
                        num = count - sqlnum;
                        if (entity.Type == "0")
                        {
                            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "success");

                        }
                        else
                        {
                            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "删除成功" + sqlnum + "行,失败" + num + "行!");
                        }
                    }
                    else
                    {
                        // When no row was updated, the result is ERROR. A stop request gets
                        // "error", and a delete request gets the same success/failure message
                        // format.
                        if (entity.Type == "0")
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");

                        }
                        else
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "删除成功" + sqlnum + "行,失败" + num + "行!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Permission and in-use refusals return earlier with their own messages. Only
                // unexpected exceptions reach this point and return a bare ERROR.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion
    }
}
