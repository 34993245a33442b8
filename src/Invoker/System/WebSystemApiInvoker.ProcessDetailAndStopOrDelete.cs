/*
 * Three request handlers on the invoker each parse a JSON request from Param, open a database
 * context named by the request's ZTDBName and wrap their outcome in an ExecuteResult.
 * GetProcessDetail returns a process row together with its report-work scope logins and its linked
 * defects. GetProcessUserDefinedList returns the custom-field layout, either blank for a new
 * process or merged with the values stored for an existing one. WebStopOrDeletedProcesses checks
 * the caller's permission and then flags processes as deleted or stopped. Any exception is logged
 * and turned into a bare error result.
 */
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Data;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// 公共方法
    /// </summary>
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 获取工序详情
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetProcessDetail()
        {
            try
            {
                GetProcessDetailModel dt = JsonConvert.DeserializeObject<GetProcessDetailModel>(Param.ToString());

                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(dt.ZTDBName))
                {
                    #region 操作数据库
                    string sql = string.Empty;
                    DataTable[] ds = new DataTable[4];
                    DataTable DT = new DataTable();
                    DataTable dt1 = new DataTable();
                    DataTable dt2 = new DataTable();

                    // One batch of three SELECTs shares the single @ProcessID parameter, so the
                    // tables come back in this order: the process row, the scope LoginIDs and the
                    // DefectsIDs.
                    sql += string.Format(@"SELECT ProcessID,ProcessCode,ProcessName,WagePricingWay,ReportWorkQtyRatio,WageByHourly,WageByBaseUnit,Comment FROM Aps_Bas_Process WHERE ProcessID=@ProcessID;SELECT LoginID FROM Aps_Bas_ProcessReportWorkScope WHERE ProcessID=@ProcessID;SELECT DefectsID FROM Aps_Bas_ProcessHaveDefects WHERE ProcessID=@ProcessID");

                    ds = db.ExecuteProcedureEx(sql, new {

                        ProcessID = dt.ProcessID
                    });
                    // When the batch returns no tables, the three empty tables created above are
                    // returned instead.
                    if (ds.Length > 0)
                    {
                        DT = ds[0];
                        dt1 = ds[1];
                        dt2 = ds[2];
                    }
                    // The caller reads the three tables under the keys Processinfo, Processmember
                    // and Processdefects.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { Processinfo = DT, Processmember = dt1, Processdefects = dt2 });
                    #endregion
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.ToString());

                return new ExecuteResult(ResCodeEnum.ERROR); ;
            }
        }

        /// <summary>
        /// 获取保存/编辑工序自定义信息
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetProcessUserDefinedList()
        {
            try
            {
                GetProcessUserDefinedModel dt = JsonConvert.DeserializeObject<GetProcessUserDefinedModel>(Param.ToString());

                string sql = string.Empty;
                DataTable dt1 = new DataTable();

                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(dt.ZTDBName))
                {
                    #region 操作数据库

                    // The value "Add" means there are no stored values yet, so every configured
                    // field is returned with a blank ProcessID and value; any other Type takes the
                    // edit branch.
                    if (dt.Type == "Add")
                    {
                        sql = string.Format(@"SELECT '' AS ProcessID,ISNULL(UserDefinedID,'') AS UserDefinedID,ISNULL(UserDefinedName,'') AS UserDefinedName,'' AS UserDefinedValue,UserDefinedType,DefaultCurrentTime,DateTimeFormat,Decimals,MultiRow,MustInput,GuideText,HintText FROM Aps_Sys_UserDefinedConfig_Process ORDER BY SysID");
                    }
                    else
                    {
                        // The first half keeps only fields that have a stored value for this
                        // process, because the WHERE on ABPU drops unmatched LEFT JOIN rows. The
                        // second half adds the configured fields without a stored value, stamped
                        // with the requested ProcessID and a blank value. For example, with config
                        // fields A, B and C and a stored value only for B, B comes from the first
                        // half and A and C from the second, returned as A, B, C by SysID.
                        sql = string.Format(@"SELECT * FROM ( SELECT ASUD.SysID,ISNULL(ABPU.ProcessID,'') AS ProcessID,ISNULL(ABPU.UserDefinedID,'') AS UserDefinedID,ISNULL(ASUD.UserDefinedName,'') AS UserDefinedName,ISNULL(ABPU.UserDefinedValue,'') AS UserDefinedValue,ASUD.UserDefinedType,ASUD.DefaultCurrentTime,ASUD.DateTimeFormat,ASUD.Decimals,ASUD.MultiRow,ASUD.MustInput,ASUD.GuideText,HintText  FROM Aps_Sys_UserDefinedConfig_Process ASUD LEFT JOIN Aps_Bas_ProcessUserDefinedData ABPU ON ASUD.UserDefinedID = ABPU.UserDefinedID  WHERE ABPU.ProcessID=@ProcessID
                                              UNION ALL
                                              SELECT SysID,@ProcessID AS ProcessID,ISNULL(UserDefinedID,'') AS UserDefinedID,ISNULL(UserDefinedName,'') AS UserDefinedName,'' AS UserDefinedValue,UserDefinedType,DefaultCurrentTime,DateTimeFormat,Decimals,MultiRow,MustInput,GuideText,HintText  FROM Aps_Sys_UserDefinedConfig_Process  WHERE  UserDefinedID NOT IN (SELECT DISTINCT UserDefinedID FROM Aps_Bas_ProcessUserDefinedData WHERE ProcessID=@ProcessID) )  T ORDER BY T.SysID");
                    }

                    // The Add query never references @ProcessID, so the parameter only matters for
                    // the edit query.
                    dt1 = db.QueryDataTable(sql, new { ProcessID = dt.ProcessID });

                    #endregion
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dt1);
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.ToString());

                return new ExecuteResult(ResCodeEnum.ERROR); ;
            }
        }

        /// <summary>
        /// 删除/停用工序信息
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebStopOrDeletedProcesses()
        {
            try
            {
                // Type "0" means delete, which sets the Deleted column; any other value means
                // stop, which sets IsStop. DeletedState "Stop" switches the target from the ID
                // list to every currently stopped, undeleted process.
                WebStopOrDeletedProcessesModel dt = JsonConvert.DeserializeObject<WebStopOrDeletedProcessesModel>(Param.ToString());

                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(dt.ZTDBName))
                {
                    #region  操作数据库
                    string sql = string.Empty;
                    string sqlStr = "";
                    string stateStr = "";
                    int totalNum = 0;
                    int failedNum = 0;
                    if (dt.ProcessIDList.Count > 0)
                    {
                        // Each ID is appended with its single quotes doubled. For a delete, the
                        // first ID still used by an undeleted task row aborts the whole request
                        // before anything is updated. totalNum counts the requested IDs.
                        foreach (var item in dt.ProcessIDList)
                        {
                            sqlStr = sqlStr + (item.ProcessID ?? "").Replace("'", "''") + ",";
                            if (dt.Type == "0")
                            {
                                int usedCount = db.QueryFirstOrDefault<int>("SELECT COUNT(1) FROM dbo.Aps_Bill_TaskIndex WHERE TaskProcessID IN (@ProcessID) AND Deleted='0'", new { ProcessID = item.ProcessID });
                                if (usedCount > 0)
                                {
                                    return new ExecuteResult(ResCodeEnum.ERROR, "", "", "当前工序已使用,不允许删除");
                                }
                            }
                            totalNum++;
                        }

                        // Trace: IDs P1 and P2 give "P1,P2," here, then "P1','P2" after the next
                        // line, which the update wraps as IN('P1','P2'). An empty list leaves the
                        // string empty, which becomes IN('').
                        sqlStr = sqlStr.TrimEnd(',');
                        sqlStr = sqlStr.Replace(",", "','");
                    }
                    
                    if (dt.Type=="0")
                    {
                        // A login with no limit row gets the default 0 from
                        // QueryFirstOrDefault<int>, which is treated the same as an explicit
                        // denial.
                        string limitSql = string.Format("select CAST(LimitValue as int) from Aps_Sys_UserLimit where LimitID='PC_Process_Del' AND LoginID=@LoginID");
                        int limitValue = db.QueryFirstOrDefault<int>(limitSql, new { LoginID = dt.LoginID });
                        if (limitValue == 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "当前用户没有工序删除权限", "", "当前用户没有工序删除权限");
                        }
                        // The same @State value is written to every matched row.
                        stateStr = " ,Deleted=@State";
                    }
                    else
                    {
                        string limitSql = string.Format("select CAST(LimitValue as int) from Aps_Sys_UserLimit where LimitID='PC_Process_Stop' AND LoginID=@LoginID");
                        int limitValue = db.QueryFirstOrDefault<int>(limitSql, new { LoginID = dt.LoginID });
                        if (limitValue == 0)
                        {
                            // Unlike the delete denial, this message goes only in the second field
                            // and the data is empty.
                            return new ExecuteResult(ResCodeEnum.ERROR, "当前用户没有工序停用权限", "", "");
                        }
                        stateStr = " ,IsStop=@State";
                    }
                    if (dt.DeletedState== "Stop")
                    {
                        // totalNum is replaced by the count of all stopped, undeleted processes. A
                        // delete here skips in-use processes through NOT EXISTS rather than
                        // aborting, so failedNum counts the rows that were skipped.
                        totalNum = db.QueryFirstOrDefault<int>("SELECT COUNT(1) FROM Aps_Bas_Process WHERE IsStop ='1' AND Deleted='0'");
                        sql = string.Format(@"UPDATE Aps_Bas_Process SET UpdateLoginID=@LoginID,UpdateTime=CONVERT(NVARCHAR(50), GETDATE(),121) " + stateStr+ " WHERE IsStop ='1' AND Deleted='0'" + (dt.Type == "0" ? " AND NOT EXISTS (SELECT 1 FROM dbo.Aps_Bill_TaskIndex T WHERE T.TaskProcessID=Aps_Bas_Process.ProcessID AND T.Deleted='0')" : "") + ";");
                    }
                    else
                    {
                        sql = string.Format(@"UPDATE Aps_Bas_Process SET UpdateLoginID=@LoginID,UpdateTime=CONVERT(NVARCHAR(50), GETDATE(),121) " + stateStr + " WHERE ProcessID IN('" + sqlStr + "');");
                    }
                    // failedNum is the difference between the rows targeted and the rows affected.
                    // Example: 5 stopped processes with 2 still in use gives 3 updated and 2
                    // failed, reported as "删除成功3行,失败2行".
                    int updatedCount = db.Execute(sql, new { LoginID = dt.LoginID, State = dt.State });
                    failedNum = totalNum - updatedCount;
                    // A delete reports its counts message whether it succeeds or fails; a stop
                    // reports only "success" or "error". Zero affected rows always yields an error
                    // code.
                    if (dt.Type == "0")
                    {
                        if (updatedCount > 0)
                        {
                            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "删除成功" + updatedCount.ToString() + "行,失败" + failedNum.ToString() + "行");
                        }
                        else
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "删除成功" + updatedCount.ToString() + "行,失败" + failedNum.ToString() + "行");
                        }
                    }
                    else
                    {
                        if (updatedCount > 0)
                        {
                            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "success");
                        }
                        else
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // The full exception text is logged, while the caller receives only the ERROR code
                // with no message.
                this.Logger.Error(ex.ToString());

                return new ExecuteResult(ResCodeEnum.ERROR); ;
            }
        }
    }
}
