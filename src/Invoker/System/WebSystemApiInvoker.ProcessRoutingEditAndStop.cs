/*
 * Implements three web endpoints for process routings, each reading a JSON request from Param,
 * opening a database context named by ZTDBName, and answering with an ExecuteResult.
 * WebAddOrEditProcessRouting checks that the routing code is unique and that the user holds the
 * add or edit permission, then builds one SQL batch that writes the header, the process steps and
 * their user-defined values. WebRountingGxList returns steps merged with their user-defined
 * values, plus the field definitions and the header, either from the database or as a blank
 * template for a new routing. WebDeletedOrStopProcessRouting sets the Deleted or IsStop flag on a
 * list of routings after its own permission check.
 */
using Carpa.Dependency;
using Dapper;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Dto.Output.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json;
using NPOI.HSSF.Record;
using NPOI.SS.Formula.Functions;
using NPOI.Util.ArrayExtensions;
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker:BasicInvoker, IBasicInvoker
    {

        public ExecuteResult WebAddOrEditProcessRouting()
        {
            try
            {
                WebAddOrEditProcessRoutingModel getResult = JsonConvert.DeserializeObject<WebAddOrEditProcessRoutingModel>(Param.ToString());
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(getResult.ZTDBName))
                {
                    string Command = string.Empty;
                    string _WhereSql = string.Empty;
                    var _Param = new DynamicParameters();
                    if (getResult.Type == "0")
                    {
                        // Only in edit mode is the routing itself excluded, so keeping its current
                        // code is not a duplicate; in add mode the RoutingID value passed below is
                        // not referenced by the SQL.
                        _WhereSql = "  AND RoutingID !=@RoutingID ";
                    };
                    string strSql = "SELECT COUNT(1) FROM Aps_Bas_ProcessRoutingIndex WHERE Deleted = '0' AND RoutingCode =@RoutingCode " + _WhereSql + "";
                    // Only rows with Deleted = '0' count, so a code used only by deleted routings
                    // may be used again.
                    if(dbContext.QueryFirstOrDefault<int>(strSql, new { RoutingCode = getResult.RoutingCode, RoutingID = getResult.RoutingID }) > 0)
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "", "","CodeRepeat");
                    };
                   
                    if (getResult.Type == "1" || getResult.Type == "2")
                    {
                        // QueryFirstOrDefault returns 0 when the user has no row for this limit,
                        // so a missing entry denies access just like a stored 0.
                        var sqlStr = string.Format(@"select CAST(LimitValue as int) from Aps_Sys_UserLimit where LimitID='PC_ProcessRouting_Add' AND LoginID=@LoginID");
                        if (dbContext.QueryFirstOrDefault<int>(sqlStr, new { LoginID = getResult.LoginID }) == 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "当前用户没有工艺路线新增权限", "","当前用户没有工艺路线新增权限");
                        }
                        // @RoutingID is a T-SQL variable declared inside the batch, not a Dapper
                        // parameter, so every later INSERT in the same batch reuses it. It takes
                        // the first 13 characters of a NEWID string, that is 8 hex digits, a
                        // hyphen and 4 hex digits. The trailing SELECT is the batch's first result
                        // set, so ExecuteScalar returns the new ID.
                        Command = string.Format(@"DECLARE @RoutingID NVARCHAR(50);SET @RoutingID = LEFT(CAST(NEWID() AS VARCHAR(50)),13);
                                         INSERT INTO Aps_Bas_ProcessRoutingIndex (RoutingID,RoutingCode,RoutingName,Comment,CreateLoginID,CreateTime,UpdateTime,UpdateLoginID) VALUES (@RoutingID,@RoutingCode,@RoutingName,@Comment,@LoginID,CONVERT(NVARCHAR(50), GETDATE(),121),null,'');SELECT @RoutingID AS RoutingID;");
                        _Param.Add("LoginID", getResult.LoginID);
                        if (getResult.ProcessList.Count > 0)
                        {
                            // Each step gets its own numbered parameter set; for two steps the
                            // names are SortNum0, ProcessType0, ProcessID0, ReportWorkQtyRatio0,
                            // then SortNum1 and so on. This keeps the names unique within one
                            // DynamicParameters object.
                            int processIndex = 0;
                            foreach (var processitem in getResult.ProcessList)
                            {
                                // Style 120 formats the time as yyyy-mm-dd hh:mi:ss, while the
                                // header above uses style 121, which also keeps milliseconds.
                                Command += string.Format(@"INSERT INTO Aps_Bas_ProcessRoutingBody (RoutingID,SortNum,ProcessType,BodyProcessID,ReportWorkQtyRatio,CreateTime,UpdateTime)
                                                    VALUES(@RoutingID,@SortNum" + processIndex + ",@ProcessType" + processIndex + ",@ProcessID" + processIndex + ",@ReportWorkQtyRatio" + processIndex + ",CONVERT(NVARCHAR(50), GETDATE(),120),null);");
                                _Param.Add("SortNum" + processIndex, processitem.rowindex);
                                _Param.Add("ProcessType" + processIndex, processitem.processtype);
                                _Param.Add("ProcessID" + processIndex, processitem.processid);
                                _Param.Add("ReportWorkQtyRatio" + processIndex, processitem.reportworkqtyratio);
                                processIndex++;
                            };
                        };
                        if (getResult.CustomizeList.Count > 0)
                        {
                            int customizeIndex = 0;
                            foreach (var customize in getResult.CustomizeList)
                            {
                                // The INSERT ... SELECT looks up the field ID by name, so a name
                                // with no matching row in the process field configuration inserts
                                // nothing, and one row is inserted for each matching config row.
                                Command += string.Format(@"INSERT INTO Aps_Bas_ProcessRoutingBodyUserDefinedData(RoutingID,SortNum,UserDefinedID,UserDefinedValue,CreateTime,UpdateTime)
                                                   SELECT @RoutingID,@CustomizeSortNum" + customizeIndex + ",A.UserDefinedID,@UserDefinedValue" + customizeIndex + ",GETDATE(),null FROM dbo.Aps_Sys_UserDefinedConfig_Process A  WHERE A.UserDefinedName = @UserDefinedName" + customizeIndex + ";");
                                _Param.Add("CustomizeSortNum" + customizeIndex, customize.SortNum);
                                _Param.Add("UserDefinedValue" + customizeIndex, customize.UserDefinedValue);
                                _Param.Add("UserDefinedName" + customizeIndex, customize.UserDefinedName);
                                customizeIndex++;
                            };
                        };
                    }
                    else if (getResult.Type == "0")
                    {
                        var queryIsPermission = String.Format(@"SELECT LimitValue FROM dbo.Aps_Sys_UserLimit WHERE LimitID = 'PC_ProcessRouting_Edit' AND LoginID=@LoginID");
                        if(dbContext.QueryFirstOrDefault<int>(queryIsPermission,new { LoginID = getResult.LoginID }) == 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "当前用户没有工艺路线编辑权限", "","当前用户没有工艺路线编辑权限");
                        };
                        // With XACT_ABORT ON, any runtime error rolls back the whole transaction,
                        // so the header update, the deletes and the reinserts are applied together
                        // or not at all.
                        Command = String.Format(@"SET XACT_ABORT ON;BEGIN TRAN;UPDATE Aps_Bas_ProcessRoutingIndex SET RoutingCode=@RoutingCode,RoutingName= @RoutingName,Comment=@Comment,UpdateTime=GETDATE(),UpdateLoginID=@LoginID WHERE RoutingID=@RoutingID;");
                        _Param.Add("LoginID", getResult.LoginID);
                        _Param.Add("RoutingID", getResult.RoutingID);
                        // Existing steps are deleted and rewritten only when the request carries
                        // steps; an empty list leaves the stored steps as they are.
                        if (getResult.ProcessList.Count > 0)
                        {
                            Command += string.Format(@"DELETE FROM Aps_Bas_ProcessRoutingBody WHERE RoutingID=@RoutingID;");
                            int processIndex = 0;
                            foreach (var item in getResult.ProcessList)
                            {

                                Command += string.Format(@"INSERT INTO Aps_Bas_ProcessRoutingBody (RoutingID,SortNum,ProcessType,BodyProcessID,ReportWorkQtyRatio,CreateTime,UpdateTime)
                                                    VALUES(@RoutingID,@SortNum" + processIndex + ",@ProcessType" + processIndex + ",@ProcessID" + processIndex + ",@ReportWorkQtyRatio" + processIndex + ",CONVERT(NVARCHAR(50), GETDATE(),121),CONVERT(NVARCHAR(50), GETDATE(),121));");
                                _Param.Add("SortNum" + processIndex, item.rowindex);
                                _Param.Add("ProcessType" + processIndex, item.processtype);
                                _Param.Add("ProcessID" + processIndex, item.processid);
                                _Param.Add("ReportWorkQtyRatio" + processIndex, item.reportworkqtyratio);
                                processIndex++;
                            }
                        };
                        // User-defined values follow the same rule as the steps: they are replaced
                        // only when the request sends at least one.
                        if (getResult.CustomizeList.Count > 0)
                        {
                            Command += string.Format(@"DELETE FROM Aps_Bas_ProcessRoutingBodyUserDefinedData WHERE RoutingID=@RoutingID;");
                            int customizeIndex = 0;
                            foreach (var customize in getResult.CustomizeList)
                            {
                                Command += string.Format(@"INSERT INTO Aps_Bas_ProcessRoutingBodyUserDefinedData(RoutingID,SortNum,UserDefinedID,UserDefinedValue,CreateTime,UpdateTime)
                                                   SELECT @RoutingID,@CustomizeSortNum" + customizeIndex + ",A.UserDefinedID,@UserDefinedValue" + customizeIndex + ",GETDATE(),GETDATE() FROM dbo.Aps_Sys_UserDefinedConfig_Process A  WHERE A.UserDefinedName = @UserDefinedName" + customizeIndex + ";");
                                _Param.Add("CustomizeSortNum" + customizeIndex, customize.SortNum);
                                _Param.Add("UserDefinedValue" + customizeIndex, customize.UserDefinedValue);
                                _Param.Add("UserDefinedName" + customizeIndex, customize.UserDefinedName);
                                customizeIndex++;
                            }
                        };
                        // This batch selects nothing, so the scalar result in edit mode carries no
                        // routing ID.
                        Command += "COMMIT TRAN;";
                    };
                    // These parameters are shared by both the add and the edit batches, so they
                    // are added once after the branch.
                    _Param.Add("RoutingCode", getResult.RoutingCode);
                    _Param.Add("RoutingName", getResult.RoutingName);
                    _Param.Add("Comment", getResult.Comment);
                    var result =  dbContext.ExecuteScalar<string>(Command, _Param);
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", result);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// Collects four result sets from one batch in a fixed order: step rows, user-defined field
        /// definitions, stored user-defined values, and the routing header. It turns each field
        /// definition into an extra column on the step table and fills in the stored values.
        /// </summary>
        public ExecuteResult WebRountingGxList()
        {
            try
            {
                WebRountingGxListModel getModel = JsonConvert.DeserializeObject<WebRountingGxListModel>(Param.ToString());
                string strSql = string.Empty;
                DataTable[] dt = new DataTable[4];
                DataTable dt1 = new DataTable();
                DataTable dt2 = new DataTable();
                DataTable dt3 = new DataTable();
                DataTable dt4 = new DataTable();
                string _querySql = "";
               
                // Type "1" yields a blank template for a new routing: one default step with
                // RowIndex 1, type '1', workLimit '所有人' and ratio 1, plus empty value and header
                // rows with matching column names.
                if (getModel.Type == "1")
                {
                     strSql = string.Format(@"SELECT '' as SysID,1 AS RowIndex,'1' ProcessType,'' ProcessID,'所有人' AS workLimit,1 AS ReportWorkQtyRatio,'' as RoutingID;");
                     _querySql = string.Format(@"   SELECT '' RoutingID,'' SortNum,'' UserDefinedID,'' UserDefinedName,'' UserDefinedType,'' UserDefinedValue;");
                }
                else
                {
                     // The temp table pairs each process with the user names allowed to report
                     // work on it. STUFF(... FOR XML PATH('')) joins those names with commas and
                     // strips the leading comma. Steps with no scope entries fall back to '所有人'.
                     strSql =String.Format(@"--工序报工权限
                                            SELECT WS.ProcessID,u.UserName INTO #WebScopeList FROM Aps_Bas_ProcessReportWorkScope WS INNER JOIN dbo.Aps_Sys_User u ON WS.LoginID = u.LoginID
                                            SELECT Abp.SortNum AS RowIndex,SysID,cast(ProcessType as varchar(2)) as  ProcessType,BodyProcessID AS ProcessID,ISNULL(Scope.BadStr,'所有人') AS workLimit,ReportWorkQtyRatio,RoutingID FROM 
                                            Aps_Bas_ProcessRoutingBody Abp
                                            LEFT JOIN (
                                            SELECT ProcessID, STUFF((SELECT ',' + t2.UserName FROM #WebScopeList t2 WHERE t2.ProcessID = t1.ProcessID FOR XML PATH('')), 1, 1, '') AS BadStr  FROM #WebScopeList t1 GROUP BY ProcessID
                                            ) Scope ON Scope.ProcessID = Abp.BodyProcessID
                                            WHERE RoutingID =@RoutingID
                                            ORDER BY Abp.SortNum ASC;
                                            DROP TABLE #WebScopeList;");
                    // Values are read for every routing, not just the requested one; the merge
                    // loop below keeps only those whose RoutingID and SortNum match a step row.
                    _querySql = string.Format(@"  SELECT ABPUD.RoutingID,ABPUD.SortNum,ASUDC.UserDefinedID,ASUDC.UserDefinedName,ASUDC.UserDefinedType,ABPUD.UserDefinedValue FROM Aps_Bas_ProcessRoutingBodyUserDefinedData ABPUD INNER JOIN Aps_Sys_UserDefinedConfig_Process ASUDC ON ASUDC.UserDefinedID = ABPUD.UserDefinedID;");
                };

                // Field definitions always come second and stored values third, whatever the type,
                // so the indexes dt[1] and dt[2] stay valid in both modes.
                strSql +=string.Format(@"SELECT UserDefinedID,UserDefinedName,UserDefinedType FROM dbo.Aps_Sys_UserDefinedConfig_Process;" + _querySql + "");
                if (getModel.Type == "1")
                {
                    strSql +=string.Format(@"SELECT '' RoutingID,'' RoutingCode,'' RoutingName,'' Comment;");
                }
                else
                {
                    strSql +=string.Format(@"SELECT RoutingID,RoutingCode,RoutingName,Comment FROM dbo.Aps_Bas_ProcessRoutingIndex WHERE RoutingID =@RoutingID;");
                };
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(getModel.ZTDBName))
                {
                    // All result sets are read into a DataTable array in query order, which fixes
                    // the mapping dt1 to steps, dt2 to field definitions, dt3 to values and dt4 to
                    // the header.
                    dt = dbContext.ExecuteProcedureEx(strSql, new { RoutingID = getModel.RoutingID }, null, null, CommandType.Text, true);
                    if (dt.Length > 0)
                    {
                        dt1 = dt[0];
                        dt2 = dt[1];
                        dt3 = dt[2];
                        dt4 = dt[3];
                    };
                    int rowcount = dt1.Columns.Count;
                    // Adds one string column per configured field name, skipping names already
                    // present, whether from an earlier definition or an existing column such as
                    // RowIndex.
                    for (int i = 0; i < dt2.Rows.Count; i++)
                    {
                        string ColName = dt2.Rows[i]["UserDefinedName"].ToString();
                        DataColumn dataColumn = new DataColumn(ColName);
                        if (!dt1.Columns.Contains(ColName))
                        {
                            dt1.Columns.Add(dataColumn);
                        };
                        rowcount++;
                    };
                    // For each step row, scans every value row and copies the value where the
                    // field column exists and both RoutingID and SortNum match. The comparison is
                    // done on strings, so a SortNum of 2 matches a RowIndex of 2. For example, a
                    // value row (R1, 2, field F, "10") sets column F of the step row with
                    // RoutingID R1 and RowIndex 2 to "10".
                    for (int i = 0; i < dt1.Rows.Count; i++)
                    {
                        for (int k = 0; k < dt3.Rows.Count; k++)
                        {
                            string col = dt3.Rows[k]["UserDefinedName"].ToString();
                            string RoutingID = dt3.Rows[k]["RoutingID"].ToString();
                            if (dt1.Columns.Contains(col) && RoutingID == dt1.Rows[i]["RoutingID"].ToString() && dt3.Rows[k]["SortNum"].ToString() == dt1.Rows[i]["RowIndex"].ToString())
                            {
                                string dr = dt3.Rows[k]["UserDefinedValue"].ToString();
                                dt1.Rows[i][col] = dr;
                            }
                        };
                    };
                    // The field definitions and header are returned unchanged beside the widened
                    // step table.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new
                    {
                        CustomerizeList = dt1,
                        ProcessCustomerizeList = dt2,
                        basisInfo = dt4
                    });
                };
            }
            catch (Exception ex)
            {
                // The error result keeps the same three keys with empty tables, so callers can
                // read the same shape on failure.
                DataTable dt0 = new DataTable();
                DataTable dt01 = new DataTable();
                DataTable dt02 = new DataTable();
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new
                {
                    CustomerizeList = dt0,
                    ProcessCustomerizeList = dt01,
                    basisInfo = dt02
                });
            };
        }

        /// <summary>
        /// Updates the Deleted flag (Type "0") or the IsStop flag (any other type) to the requested
        /// State for a list of routing IDs. It stamps the update user and time, and the message
        /// reports how many rows changed.
        /// </summary>
        public ExecuteResult WebDeletedOrStopProcessRouting()
        {
            try
            {
                WebDeletedOrStopProcessRouting getResult = JsonConvert.DeserializeObject<WebDeletedOrStopProcessRouting>(Param.ToString());
                string Command = string.Empty;
                string RoutingIdList = "";
                string Value = ""; 
                int row = 0;
                var _Param = new DynamicParameters();
                if (getResult.RoutingIDList.Count > 0)
                {
                    // Builds an IN list of numbered parameters, so the IDs [A, B] become
                    // "@RoutingID0,@RoutingID1" with one Dapper parameter each; row ends up as the
                    // number of IDs sent.
                    foreach (var item in getResult.RoutingIDList)
                    {
                        RoutingIdList += "@RoutingID" + row + ",";
                        _Param.Add("RoutingID" + row, item.RoutingID);
                        row++;
                    };
                    RoutingIdList = RoutingIdList.TrimEnd(',');
                };
                if (getResult.Type == "0")
                {
                    Value = " ,Deleted=@State";
                }
                else
                {
                    Value = " ,IsStop=@State";
                };
                _Param.Add("State", getResult.State);
                _Param.Add("LoginID", getResult.LoginID);
                // An empty ID list becomes IN(''), so the UPDATE runs but matches no routing with
                // a non-empty ID.
                Command = string.Format(@"UPDATE Aps_Bas_ProcessRoutingIndex SET UpdateLoginID=@LoginID,UpdateTime=CONVERT(NVARCHAR(50), GETDATE(),121) " + Value + " WHERE RoutingID IN(" + (RoutingIdList == "" ? "''" : RoutingIdList) + ");");
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(getResult.ZTDBName))
                {
                    // The permission checked depends on the type: the delete limit for Type "0"
                    // and the stop limit otherwise; as elsewhere, a missing limit row reads as 0
                    // and denies access.
                    if(getResult.Type == "0")
                    {
                        var sqlStr = string.Format(@"select CAST(LimitValue as int) from Aps_Sys_UserLimit where LimitID='PC_ProcessRouting_Del' AND LoginID=@LoginID");
                        if (dbContext.QueryFirstOrDefault<int>(sqlStr, new {LoginID = getResult.LoginID}) == 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "当前用户没有工艺路线删除权限", "","当前用户没有工艺路线删除权限");
                        }
                    }
                    else
                    {
                        var sql = string.Format(@"select CAST(LimitValue as int) from Aps_Sys_UserLimit where LimitID='PC_ProcessRouting_Stop' AND LoginID=@LoginID");
                        if (dbContext.QueryFirstOrDefault<int>(sql, new { LoginID = getResult.LoginID }) == 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "当前用户没有工艺路线停用权限", "", "当前用户没有工艺路线停用权限");
                        }
                    }
                    // Execute returns the number of rows updated. The failure count is the number
                    // of IDs sent minus that number; for example, 5 IDs with 3 updated gives 3
                    // succeeded and 2 failed. An ID sent twice is updated once but counted twice
                    // in row.
                    var i = dbContext.Execute(Command, _Param);
                    int num = row - i;
                    if (i > 0)
                    {
                        if (getResult.Type == "0")
                        {
                            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "删除成功" + i + "行,失败" + num + "行!");
                        }
                        else
                        {
                            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "success");
                        }
                    }
                    else
                    {
                        // When nothing was updated, delete mode still returns the count message
                        // with 0 successes, but with an error code.
                        if (getResult.Type == "0")
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "删除成功" + i + "行,失败" + num + "行!");
                        }
                        else
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
                        }
                    };
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            };
        }
    }
}
