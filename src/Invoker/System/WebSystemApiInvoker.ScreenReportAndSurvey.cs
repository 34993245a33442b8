/*
 * Serves three production-screen queries, each reached through the same steps: this.Param is
 * parsed as JSON into a WebScreenModel, its ZTDBName picks the database through the
 * IDbContextFactory resolved from Manger, and raw SQL is run against that context. Each query
 * returns a SUCCESS ExecuteResult carrying its rows. On any exception it logs the full text and
 * returns an ERROR result with an empty payload. No state is shared between the methods, and they
 * need no call order.
 */
using Carpa.Dependency;
using Carpa.Web;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Dto.Output.System;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker
    {
        /// <summary>
        /// APS工单生产进展显示
        /// </summary>
        public ExecuteResult WebReportScreenList()
        {
            try
            {
                // Only ZTDBName is read from the parsed model in this method.
                var item = JsonConvert.DeserializeObject<WebScreenModel>(this.Param.ToString());
                // Keeps audited, non-deleted rows whose CreateTime date (first 10 characters of
                // style 120) equals the server's current date. Grouping uses the full CreateTime,
                // but only 16 characters (to the minute) are output, so two groups can show the
                // same minute.
                string sql = string.Format(@"SELECT CONVERT(NVARCHAR(16),RI.CreateTime,120) CreateTime,U.UserName,Pr.ProcessName,p.PTypeName,dbo.FN_Aps_NumberClearZero(SUM(RI.GoodBaseQty))  GoodQty ,dbo.FN_Aps_NumberClearZero(SUM(RI.DefectsBaseQty))  AS  DefectsQty FROM Aps_Bill_ReportWorkBillData RI
                                            INNER JOIN dbo.Aps_Sys_User U ON U.LoginID = RI.ProductionUserID
                                            INNER JOIN dbo.Aps_Bas_Process Pr ON Pr.ProcessID = RI.TaskProcessID
                                            INNER JOIN dbo.Aps_Bas_PType P ON P.PTypeID = RI.ProductPTypeID
                                            WHERE  RI.Deleted ='0'  AND CONVERT(NVARCHAR(10),RI.CreateTime,120) = CONVERT(NVARCHAR(10),GETDATE(),120) AND RI.BillAudit = 1
                                            GROUP BY RI.CreateTime,U.UserName,Pr.ProcessName,p.PTypeName");
                // The context is disposed when the using block ends, after the table has been
                // read.
                using (var context = Manger.Resolve<IDbContextFactory>().CreateDbContext(item.ZTDBName))
                {
                    DataTable Data = context.QueryDataTable(sql);
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", Data);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                // On failure the payload is an empty object, not an empty table.
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }
        /// <summary>
        /// APS工单进度中心
        /// </summary>
        public ExecuteResult WebWorkSurveyScreenList()
        {
            try
            {
                var item = JsonConvert.DeserializeObject<WebScreenModel>(this.Param.ToString());
                string Where = string.Empty;
                string sql = string.Empty;
                // A null WorkState list throws here and lands in the catch, giving an error
                // result; an empty list adds no state filter.
                if (item.WorkState.Count > 0)
                {
                    // The list itself is supplied as the WorkState parameter in the query call
                    // below.
                    Where = Where + " AND ABWOI.BillState IN @WorkState";
                }

                // The date filter applies only when both bounds are present. CreateTime is turned
                // into 'yyyy-mm-dd hh:mi:ss' text and compared as a string, so an End holding only
                // a date sorts before every time on that day and leaves that day's rows out.
                if (!string.IsNullOrEmpty(item.Begin) && !string.IsNullOrEmpty(item.End))
                {
                    Where = Where + " AND CONVERT(NVARCHAR(50),ABWOI.CreateTime,120)  BETWEEN @Begin AND @End ";
                }
                using (var context = Manger.Resolve<IDbContextFactory>().CreateDbContext(item.ZTDBName))
                {
                    // WorkTimeState is blank for states 9 and 10. Otherwise it is blank unless
                    // PlanEndTime is at least one calendar day past. For example, an end three
                    // days ago gives '逾期3天' and an end earlier today gives DATEDIFF 0, so it stays
                    // blank. ProcessSpeed is completed task count over summed ProcessQty, e.g.
                    // '2/5'. ISNULL shows 0 for orders with no completed tasks. Rows come highest
                    // priority first.
                    sql = $@"SELECT ABWOI.BillID,ABWOI.BillCode,ABWOI.BillState,ABWOI.BillPriority,p.PTypeCode,P.PTypeName,p.Standard,p.Type,dbo.FN_Aps_NumberClearZero(SUM(ABWOI.PlanBaseQty)) PlanBaseQty,dbo.FN_Aps_NumberClearZero(SUM(ABWOI.GoodBaseQty)) GoodBaseQty,
                                          CASE WHEN ABWOI.BillState = 9 OR ABWOI.BillState = 10 THEN '' ELSE
                                           CASE WHEN ABWOI.PlanEndTime < = CONVERT(NVARCHAR(50),GETDATE(),121) THEN
								  CASE WHEN DATEDIFF(DAY,ABWOI.PlanEndTime,CONVERT(NVARCHAR(50),GETDATE(),121)) <=0 THEN '' ELSE 
								    '逾期'+CAST(DATEDIFF(DAY,ABWOI.PlanEndTime,CONVERT(NVARCHAR(50),GETDATE(),121)) AS NVARCHAR(10))+'天'
								  END
								  ELSE '' 
								  END END WorkTimeState,                                  
                                          CAST(ISNULL(Speed.CompleteNubProc,0) AS NVARCHAR(100)) + '/'+ CAST(SUM(ABWOI.ProcessQty) AS NVARCHAR(100)) AS   ProcessSpeed
                                          FROM Aps_Bill_WorkOrderIndex ABWOI
                                          INNER JOIN Aps_Bas_PType P ON p.PTypeID = ABWOI.ProductPTypeID
                                          --工序进度 -- 完成的工序数
                                          LEFT JOIN ( SELECT WorkOrderBillID,COUNT(1) CompleteNubProc FROM Aps_Bill_TaskIndex WHERE Deleted='0' AND Complete ='1' GROUP BY WorkOrderBillID ) Speed ON Speed.WorkOrderBillID = ABWOI.BillID
                                          WHERE 1=1  AND ABWOI.Deleted ='0' {Where}
                                          GROUP BY ABWOI.BillID,ABWOI.BillCode,ABWOI.BillState,p.PTypeCode,P.PTypeName,p.Standard,p.Type,ABWOI.PlanEndTime,Speed.CompleteNubProc,ABWOI.BillPriority ORDER BY ABWOI.BillPriority DESC";

                    // All three parameters are always passed, even when Where does not use them.
                    DataTable Data = context.QueryDataTable(sql, new { WorkState = item.WorkState, Begin = item.Begin, End = item.End });
                    List<BackWorkSurveyScreen> items = new List<BackWorkSurveyScreen>();
                    // Every cell is copied as text, so numbers and states reach the caller as
                    // strings.
                    for (int i = 0; i < Data.Rows.Count; i++)
                    {
                        BackWorkSurveyScreen back = new BackWorkSurveyScreen();
                        back.BillCode = Data.Rows[i]["BillCode"].ToString();
                        back.BillState = Data.Rows[i]["BillState"].ToString();
                        back.BillPriority = Data.Rows[i]["BillPriority"].ToString();
                        back.PTypeCode = Data.Rows[i]["PTypeCode"].ToString();
                        back.PTypeName = Data.Rows[i]["PTypeName"].ToString();
                        back.Standard = Data.Rows[i]["Standard"].ToString();
                        back.Type = Data.Rows[i]["Type"].ToString();
                        back.PlanBaseQty = Data.Rows[i]["PlanBaseQty"].ToString();
                        back.GoodBaseQty = Data.Rows[i]["GoodBaseQty"].ToString();
                        back.WorkTimeState = Data.Rows[i]["WorkTimeState"].ToString();
                        back.ProcessSpeed = Data.Rows[i]["ProcessSpeed"].ToString();

                        // A further query runs for each order row. For each process body line it
                        // sums CompleteBaseQty over the summed task PlanBaseQty and multiplies by
                        // 100, in body SortNum order. For example, 30 of 120 gives 25.
                        back.TaskSpeedList = context.Query<BackWorkSurveyScreenTaskSpeed>(@"SELECT body.BillID as WorkOrderBillID,body.DetailID,task.TaskProcessID,p.ProcessCode AS ProcessCode,p.ProcessName AS ProcessName,
                                                                        dbo.FN_Aps_NumberClearZero(CAST((SUM(CompleteBaseQty)/SUM(task.PlanBaseQty))*100 AS VARCHAR(100))) AS CompleteRatio
                                                                        FROM dbo.Aps_Bill_WorkOrderProcessBody body
                                                                        INNER JOIN Aps_Bill_TaskIndex task ON task.WorkOrderDetailID=body.DetailID AND task.WorkOrderBillID = body.BillID AND task.Deleted='0'
                                                                        INNER JOIN dbo.Aps_Bas_Process p ON task.TaskProcessID = p.ProcessID 
                                                                        WHERE body.BillID=@BillID GROUP BY body.BillID,body.DetailID,task.TaskProcessID,p.ProcessCode,p.ProcessName,body.SortNum  ORDER BY body.SortNum", new { BillID = Data.Rows[i]["BillID"].ToString() }).ToList();
                        items.Add(back);
                    }
                    // Unlike the other two methods, the list is wrapped in an object under an
                    // items property.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { items });
                }
            }
            catch (Exception ex)
            {
                // The error payload is an empty list of a different model type than the success
                // list.
                List<BackWorkBillListModel> items = new List<BackWorkBillListModel>();
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", items);
            }
        }

        /// <summary>
        /// APS工单生产工序进度
        /// </summary>
        public ExecuteResult WebTaskSurveySpeedList()
        {
            try
            {
                var item = JsonConvert.DeserializeObject<WebScreenModel>(this.Param.ToString());
                string sql = string.Empty;
                using (var context = Manger.Resolve<IDbContextFactory>().CreateDbContext(item.ZTDBName))
                {
                    // Counts and sums non-deleted tasks per process across the whole database,
                    // with no date or state filter. NotTaskNum is planned minus good; for example,
                    // 100 planned and 80 good gives 20.
                    sql = $@"SELECT TI.TaskProcessID,P.ProcessCode,P.ProcessName,COUNT(*) TaskNum,dbo.FN_Aps_NumberClearZero(SUM(PlanBaseQty)) AS PlanBaseQty,dbo.FN_Aps_NumberClearZero(SUM(GoodBaseQty)) GoodBaseQty,dbo.FN_Aps_NumberClearZero(SUM(DefectsBaseQty)) DefectsBaseQty,dbo.FN_Aps_NumberClearZero(SUM(PlanBaseQty) - SUM(GoodBaseQty)) NotTaskNum FROM Aps_Bill_TaskIndex TI 
                                        INNER JOIN dbo.Aps_Bas_Process P ON TI.TaskProcessID = P.ProcessID 
                                        WHERE 1=1 AND TI.Deleted = '0'
                                        GROUP BY TI.TaskProcessID,P.ProcessName,P.ProcessCode";

                    DataTable Data = context.QueryDataTable(sql);
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", Data);
                }
            }
            catch (Exception ex)
            {
                // An empty table is returned on failure so the payload keeps the success shape.
                DataTable Data = new DataTable();
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", Data);
            }
        }
    }


}
