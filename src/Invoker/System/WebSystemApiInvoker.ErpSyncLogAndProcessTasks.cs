/*
 * Provides four operations on a database chosen by a ZTDBName value: clearing user links to ERP
 * records that no longer exist, reading four ERP option values, writing an operation log entry,
 * and summarising progress per process. Except for the first, each method deserialises its input
 * from the inherited Param JSON, opens a context from the resolved IDbContextFactory inside a
 * using block so it is disposed on exit, and wraps the outcome in an ExecuteResult. Each of them
 * catches any exception, writes it to Logger and reports failure instead of throwing.
 */
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.DbConnection;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.OpenXmlFormats.Dml.Diagram;
using NPOI.SS.Formula.Functions;
using NPOI.SS.UserModel;
using System;
using System.Data;
using System.Management;
using NPOI.SS.Formula.Functions;
using System.Web;
using Newtonsoft.Json.Linq;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 将管家婆登录账户与用户表同步
        /// </summary>
        public bool SyncErpDataToUser(string ZTDBName)
        {
            // Stays true unless the batch throws, so the caller only learns success or failure
            // while the exception text goes to the log.
            bool IsVerification = true;
            try
            {
                // One batch handles Erp_UserID, Erp_EID, Erp_DID, Erp_WID and Erp_KID in turn. For
                // each, it saves the LoginIDs of undeleted, not-stopped users whose stored id is
                // absent from the matching live ERP set in a temp table, then sets that id to 0
                // for them. Department, workshop and stock ids count as live only for undeleted
                // leaf rows with soncount and sonnum both 0, so a user pointing at a parent node
                // is reset as well. The final DROP removes all five temp tables.
                string sql = @"--查询 管家婆已经删除的关联操作人 将用户表更新空
                                            SELECT Erp_UserID,LoginID  INTO #SyncErpUserTab  FROM dbo.Aps_Sys_User WHERE Deleted='0' AND IsStop ='0' AND Erp_UserID NOT IN (SELECT e.EID FROM dbo.Bas_Employee e INNER JOIN Sys_Loginuser sl ON sl.EID = e.EID  WHERE e.Deleted='0' AND e.level >0)
                                            UPDATE Aps_Sys_User SET Erp_UserID=0 WHERE LoginID IN(SELECT LoginID FROM #SyncErpUserTab)
                                            --查询 管家婆已经删除的经手人 将用户表更新空
                                            SELECT Erp_EID,LoginID INTO #SyncErpEidTab FROM dbo.Aps_Sys_User WHERE Deleted='0' AND IsStop ='0' AND Erp_EID NOT IN ( SELECT EID FROM Bas_Employee e  WHERE e.Deleted='0' AND e.Parid !='root' AND e.level !='0' AND UserCode !='admin' GROUP BY EID )
                                            UPDATE Aps_Sys_User SET Erp_EID = 0 WHERE LoginID IN(SELECT LoginID FROM #SyncErpEidTab)
                                            --查询 管家婆已经删除的部门 将用户表更新空
                                            SELECT Erp_DID,LoginID INTO #SyncErpDidTab FROM dbo.Aps_Sys_User WHERE Deleted='0' AND IsStop ='0' AND Erp_DID NOT IN ( SELECT DID FROM Bas_Department   WHERE Deleted='0' AND  soncount=0 AND sonnum=0 GROUP BY DID )
                                            UPDATE Aps_Sys_User SET Erp_DID=0 WHERE LoginID IN(SELECT LoginID FROM #SyncErpDidTab)
                                            --查询 管家婆已经删除的车间 将用户表更新空
                                            SELECT Erp_WID,LoginID INTO #SyncErpWidTab FROM dbo.Aps_Sys_User WHERE Deleted='0' AND IsStop ='0' AND Erp_WID NOT IN ( SELECT WID FROM Bas_Workshop   WHERE Deleted='0' AND  soncount=0 AND sonnum=0 GROUP BY WID )
                                            UPDATE Aps_Sys_User SET Erp_WID=0 WHERE LoginID IN(SELECT LoginID FROM #SyncErpWidTab)
                                            --查询 管家婆已经删除的仓库 将用户表更新空
                                            SELECT Erp_KID,LoginID INTO #SyncErpKidTab FROM dbo.Aps_Sys_User WHERE Deleted='0' AND IsStop ='0' AND Erp_KID NOT IN ( SELECT KID FROM Bas_Stock   WHERE Deleted='0' AND  soncount=0 AND sonnum=0 GROUP BY KID )
                                            UPDATE Aps_Sys_User SET Erp_KID=0 WHERE LoginID IN(SELECT LoginID FROM #SyncErpKidTab)
                                            DROP TABLE #SyncErpEidTab,#SyncErpUserTab,#SyncErpDidTab,#SyncErpWidTab,#SyncErpKidTab";
                // The whole batch runs in one Execute call without parameters, and the context is
                // disposed once it returns.
                using (var erpProductDb = Manger.Resolve<IDbContextFactory>().CreateDbContext(ZTDBName))
                {
                    erpProductDb.Execute(sql, null);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                IsVerification = false;
            }
            return IsVerification;
        }

        /// <summary>
        /// Web 同步好友系统数量权限配置
        /// </summary>
        /// <returns></returns>
        public ExecuteResult SyncErpField()
        {
            try
            {
                // Param carries JSON, and only its ZTDBName is used here, to choose the database.
                WebSystemModel jsonObj = JsonConvert.DeserializeObject<WebSystemModel>(Param.ToString());//多参数
                DataTable dt = new DataTable();
                using (var erpProductDb = Manger.Resolve<IDbContextFactory>().CreateDbContext(jsonObj.ZTDBName))
                {
                    string FreeByItem = "0", SerialNumberbyitem = "0", ProduceByitem = "0", ValidByitem = "0";

                    // Four UNION ALL branches each fetch the Sys_Userconfig value for one
                    // ConfigName, and the results are read back by row position below.
                    DataTable dt_erp = erpProductDb.QueryDataTable(@"SELECT Value FROM dbo.Sys_Userconfig WHERE ConfigName   = 'isfreeitem'
                                            UNION ALL
                                            SELECT Value FROM dbo.Sys_Userconfig WHERE ConfigName  = 'ifuseproducedate'
                                            UNION ALL
                                            SELECT Value FROM dbo.Sys_Userconfig WHERE ConfigName  = 'Ifusevaliddate'
                                            UNION ALL
                                            SELECT Value FROM Sys_Userconfig WHERE ConfigName='ifusegoodsnumber'");
                    // Rows are read by index 0 to 3. If a config name is missing, that branch
                    // returns no row, and the indexer throws on the short table. The catch then
                    // turns this into an ERROR result.
                    FreeByItem = dt_erp.Rows[0]["Value"].ToString();
                    ProduceByitem = dt_erp.Rows[2]["Value"].ToString();
                    ValidByitem = dt_erp.Rows[3]["Value"].ToString();
                    SerialNumberbyitem = dt_erp.Rows[1]["Value"].ToString();

                    // The anonymous object becomes the payload of the SUCCESS result, carrying the
                    // four values as strings under these property names.
                    var result = new { ifuseproducedate = FreeByItem, Ifusevaliddate = SerialNumberbyitem, Ifusegoodsnumber = ProduceByitem, isfreeitem = ValidByitem };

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
        /// 小程序 新增操作日志记录 增删改查 Web独有
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebSubmitlog()
        {
            try
            {
                // Param is deserialised into the WebSubmitlog input type, and its ZTDBName selects
                // the database the log entry is written to.
                WebSubmitlog jsonObj = JsonConvert.DeserializeObject<WebSubmitlog>(Param.ToString());//多参数
                // OperateTime comes from the server clock, not from the request, formatted with
                // milliseconds as yyyy-MM-dd HH:mm:ss.fff. Every other field is copied from the
                // request unchanged.
                SubmitLogReqModel submitLog = new SubmitLogReqModel
                {
                    loginid = jsonObj.LoginID,
                    OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    Platform = jsonObj.Platform,
                    IP = jsonObj.IP,
                    LogType = jsonObj.LogType,
                    OperateType = jsonObj.OperateType,
                    ModuleType = jsonObj.ModuleType,
                    DataID = jsonObj.DataID,
                    DataCode = jsonObj.DataCode,
                    Content = jsonObj.Content,
                    Comment = jsonObj.Comment
                };
                using (var erpProductDb = Manger.Resolve<IDbContextFactory>().CreateDbContext(jsonObj.ZTDBName))
                {
                    // Writing is delegated to SystemApiInvoker.SubmitLog with the open context, so
                    // it runs before the using block disposes it. Any exception from it becomes an
                    // ERROR result.
                    SystemApiInvoker.SubmitLog(erpProductDb, submitLog);
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// 获取APS工序进度列表  Web专用
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetProcessTaskList()
        {
            try
            {
                WebGetProcessTaskListModel formJson = JsonConvert.DeserializeObject<WebGetProcessTaskListModel>(Param.ToString());//多参数 
                DataTable dt = new DataTable();
                string sqlBeginDateTitle = string.Empty;
                // The date filter is added only when both BeginDate and EndDate are non-empty. If
                // either is missing, every undeleted task is counted.
                if (!string.IsNullOrEmpty(formJson.BeginDate) && !string.IsNullOrEmpty(formJson.EndDate))
                {
                    // CONVERT style 120 into NVARCHAR(10) yields the date part as yyyy-mm-dd, so
                    // the comparisons with the parameters are string comparisons that order
                    // correctly only when the inputs use the same fixed-width form. A task passes
                    // when its planned end is on or after BeginDate and its planned begin is on or
                    // before either bound.
                    sqlBeginDateTitle = @" AND( ( CONVERT(NVARCHAR(10), ABI.PlanBeginTime, 120) <= @BeginDate OR  CONVERT(NVARCHAR(10), ABI.PlanBeginTime, 120) <= @EndDate )  AND CONVERT(NVARCHAR(10), ABI.PlanEndTime, 120) >= @BeginDate) ";
                }
                // For each process name, the query counts tasks and sums the planned quantity plus
                // the audited, undeleted reported good and defect quantities, joined on task bill
                // and process. Progress is the reported quantity as a rounded percentage of the
                // planned quantity. With 200 planned, 90 good and 10 defects, it is 50 when the
                // WorkOrderProcessScheduleIncludeDefects config value is 'true' and 45 otherwise.
                // Groups are ordered by the highest SysID of each process.
                string sql = string.Format(@"
                                            DECLARE @WorkOrderProcessScheduleIncludeDefects VARCHAR(100)=''
                                            SELECT @WorkOrderProcessScheduleIncludeDefects=ConfigValue FROM Aps_Sys_ConfigData WHERE ConfigKey='WorkOrderProcessScheduleIncludeDefects'
                                            SELECT p.ProcessName,COUNT(1) AS TaskNum,dbo.FN_Aps_NumberClearZero(ISNULL(SUM(ABI.PlanBaseQty),0)) PlanBaseQty,dbo.FN_Aps_NumberClearZero(ISNULL(SUM(ABRW.GoodBaseQty),0)) AS GoodBaseQty,dbo.FN_Aps_NumberClearZero(ISNULL(SUM(ABRW.DefectsBaseQty),0)) AS DefectsBaseQty,
                                                CASE WHEN @WorkOrderProcessScheduleIncludeDefects='true' THEN  dbo.FN_Aps_NumberClearZero(ROUND((SUM(ISNULL(ABRW.GoodBaseQty,0)+ISNULL(ABRW.DefectsBaseQty,0)) / SUM(ABI.PlanBaseQty))*100,0)) 
                                                ELSE dbo.FN_Aps_NumberClearZero(ROUND((SUM(ISNULL(ABRW.GoodBaseQty,0)) / SUM(ABI.PlanBaseQty))*100,0)) END  AS Progress
                                                FROM dbo.Aps_Bill_TaskIndex  ABI
                                                LEFT JOIN (SELECT TaskBillID,TaskProcessID,SUM(GoodBaseQty) GoodBaseQty,SUM(DefectsBaseQty) DefectsBaseQty FROM Aps_Bill_ReportWorkBillData WHERE 1=1 AND Deleted = '0' AND BillAudit='1' GROUP BY TaskBillID,TaskProcessID) ABRW ON ABRW.TaskProcessID = ABI.TaskProcessID AND ABI.BillID = ABRW.TaskBillID
                                                INNER JOIN Aps_Bas_Process p ON p.ProcessID = ABI.TaskProcessID
                                                WHERE 1=1  AND ABI.Deleted='0' " + sqlBeginDateTitle + @"  AND ABI.Deleted='0' GROUP BY p.ProcessName  ORDER BY MAX(p.SysID)");

                // BeginDate and EndDate are always passed as parameters, even when the filter is
                // absent and the batch never references them.
                var sqlParams = new
                {
                    BeginDate = formJson.BeginDate,
                    EndDate = formJson.EndDate,
                };
                using (var erpProductDb = Manger.Resolve<IDbContextFactory>().CreateDbContext(formJson.ZTDBName))
                {

                    // The table is returned unchanged inside the SUCCESS result, so its column
                    // names ProcessName, TaskNum, PlanBaseQty, GoodBaseQty, DefectsBaseQty and
                    // Progress are what the caller receives.
                    dt = erpProductDb.QueryDataTable(sql, sqlParams);
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dt);
            }
            catch (Exception ex)
            {
                // Any failure, including SQL errors, is logged in full and reported as a bare
                // ERROR with no data.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
    }
}
