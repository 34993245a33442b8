/*
 * Returns a paged production summary of report-work records, with a total count, filtered by
 * optional fields from the request JSON. The method turns that JSON into a filter model. Each
 * supplied filter adds an " AND ..." fragment to a WHERE string and its value to a named-parameter
 * dictionary. The fragments and parameters cover the work order, the task, the product and the
 * report-work row. The grouped query runs twice in one batch: once to count its rows and once to
 * fetch one page. The result wraps the count and the page table. Any exception is logged and
 * returned as an error result with an empty payload.
 */
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.Web.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {

        /// <summary>
        /// WebAPi   生产汇总
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebProductionSumList()
        {
            // Deserialization, SQL building and the database call all sit inside this try, so any
            // failure in them ends in the same logged error result.
            try
            {
                // Every list filter is read with .Count below, so the JSON is expected to carry
                // each list, even if empty; a missing list throws and lands in the catch block.
                WebProductionSumListModel input = JsonConvert.DeserializeObject<WebProductionSumListModel>(Param.ToString());

                // This placeholder is replaced by whatever ExecuteProcedureEx returns; its two
                // empty slots are never read.
                DataTable[] tables = new DataTable[2];

                // Stays empty, and is returned as Data, when the query yields no result tables.
                DataTable table = new DataTable();


                // Kept as a string because it is copied straight from the "total" cell and
                // returned as text.
                string count = "0";
                #region  构建where条件语句
                // Every fragment starts with " AND" and is appended after "WHERE 1=1 AND
                // RWB.Deleted='0'", so the SQL stays valid with any number of fragments, including
                // none.
                string whereSql = string.Empty;
                if (!string.IsNullOrEmpty(input.PtypeCode))
                {
                    whereSql += $" AND P.PtypeCode Like @PtypeCode";
                }
                if (!string.IsNullOrEmpty(input.PtypeName))
                {
                    whereSql += $" AND P.PtypeName Like @PtypeName";
                }
                if (!string.IsNullOrEmpty(input.Standard))
                {
                    whereSql += $" AND P.Standard Like @Standard";
                }
                if (!string.IsNullOrEmpty(input.WorkBillCode))
                {
                    whereSql += $" AND WOI.BillCode Like @WorkBillCode";
                }
                // These four LIKE parameters are always added, even when their filter is off; the
                // value is wrapped for a contains match, e.g. PtypeCode "A1" becomes "%A1%", and a
                // null input gives "%%".
                var param = new Dictionary<string, object> { { "PtypeCode", "%" + input.PtypeCode + "%" }, { "PtypeName", "%" + input.PtypeName + "%" }, { "Standard", "%" + input.Standard + "%" }, { "WorkBillCode", "%" + input.WorkBillCode + "%" } };

                #region 工单信息

                string billstrings = string.Empty;
                // IN lists are built from numbered parameters. For example, WorkBillState [3,5]
                // yields "IN (@WorkBillState0,@WorkBillState1)" with values "3" and "5". An empty
                // list adds no clause.
                if (input.WorkBillState.Count > 0)
                {
                    for (int i = 0; i < input.WorkBillState.Count; i++)
                    {
                        billstrings += "@WorkBillState" + i + ",";
                        param.Add("WorkBillState" + i, Convert.ToString(input.WorkBillState[i]));
                    }
                    // Drops the comma left after the last placeholder so the IN list parses.
                    billstrings = billstrings.TrimEnd(',');
                    whereSql += $" AND WOI.BillState IN ({billstrings})";
                }
                // Date bounds are passed as the strings received and compared inclusively, with >=
                // for a Begin bound and <= for an End bound. SQL Server converts the text to the
                // column type, so the format must be one it accepts.
                if (!string.IsNullOrEmpty(input.BillPlanBeginTimeBegin))
                {
                    whereSql += $" AND WOI.PlanBeginTime >= @BillPlanBeginTimeBegin ";
                    param.Add("BillPlanBeginTimeBegin", input.BillPlanBeginTimeBegin);
                }
                if (!string.IsNullOrEmpty(input.BillPlanBeginTimeEnd))
                {
                    whereSql += $" AND WOI.PlanBeginTime <= @BillPlanBeginTimeEnd ";
                    param.Add("BillPlanBeginTimeEnd", input.BillPlanBeginTimeEnd);
                }
                if (!string.IsNullOrEmpty(input.BillPlanEndTimeBegin))
                {
                    whereSql += $" AND WOI.PlanEndTime >= @BillPlanEndTimeBegin ";
                    param.Add("BillPlanEndTimeBegin", input.BillPlanEndTimeBegin);
                }
                if (!string.IsNullOrEmpty(input.BillPlanEndTimeEnd))
                {
                    whereSql += $" AND WOI.PlanEndTime <= @BillPlanEndTimeEnd ";
                    param.Add("BillPlanEndTimeEnd", input.BillPlanEndTimeEnd);
                }
                if (!string.IsNullOrEmpty(input.BillRealityBeginTimeBegin))
                {
                    whereSql += $" AND WOI.RealityBeginTime >= @BillRealityBeginTimeBegin ";
                    param.Add("BillRealityBeginTimeBegin", input.BillRealityBeginTimeBegin);
                }
                if (!string.IsNullOrEmpty(input.BillRealityBeginTimeEnd))
                {
                    whereSql += $" AND WOI.RealityBeginTime <= @BillRealityBeginTimeEnd ";
                    param.Add("BillRealityBeginTimeEnd", input.BillRealityBeginTimeEnd);
                }
                if (!string.IsNullOrEmpty(input.BillRealityEndTimeBegin))
                {
                    whereSql += $" AND WOI.RealityEndTime >= @BillRealityEndTimeBegin ";
                    param.Add("BillRealityEndTimeBegin", input.BillRealityEndTimeBegin);
                }
                if (!string.IsNullOrEmpty(input.BillRealityEndTimeEnd))
                {
                    whereSql += $" AND WOI.RealityEndTime <= @BillRealityEndTimeEnd ";
                    param.Add("BillRealityEndTimeEnd", input.BillRealityEndTimeEnd);
                }
                // Unlike the four LIKE filters above, this parameter is added only when the clause
                // is used.
                if (!string.IsNullOrEmpty(input.Comment))
                {
                    whereSql += $" AND WOI.Comment Like @Comment";
                    param.Add("Comment", "%" + input.Comment + "%");
                }
                #endregion

                #region  任务报工信息

                string processIds = string.Empty;
                // Each IN list uses its own parameter prefix; Dictionary.Add throws on a duplicate
                // key, so a new filter needs a prefix not already in use.
                if (input.ProcessIds.Count > 0)
                {
                    for (int i = 0; i < input.ProcessIds.Count; i++)
                    {
                        processIds += "@ProcessId" + i + ",";
                        param.Add("ProcessId" + i, Convert.ToString(input.ProcessIds[i]));
                    }
                    processIds = processIds.TrimEnd(',');
                    whereSql += $" AND RWB.TaskProcessID IN ({processIds})";
                }

                string taskState = string.Empty;
                #region 任务信息
                // This filters the task's BillState, which is separate from the work order's
                // BillState above; the TaskState prefix keeps the two parameter sets apart.
                if (input.TaskState.Count > 0)
                {
                    for (int i = 0; i < input.TaskState.Count; i++)
                    {
                        taskState += "@TaskState" + i + ",";
                        param.Add("TaskState" + i, Convert.ToString(input.TaskState[i]));
                    }
                    taskState = taskState.TrimEnd(',');
                    whereSql += $" AND Task.BillState IN ({taskState})";
                }
                if (!string.IsNullOrEmpty(input.TaskPlanBeginTimeBegin))
                {
                    whereSql += $" AND Task.PlanBeginTime >= @TaskPlanBeginTimeBegin ";
                    param.Add("TaskPlanBeginTimeBegin", input.TaskPlanBeginTimeBegin);
                }
                if (!string.IsNullOrEmpty(input.TaskPlanBeginTimeEnd))
                {
                    whereSql += $" AND Task.PlanBeginTime <= @TaskPlanBeginTimeEnd ";
                    param.Add("TaskPlanBeginTimeEnd", input.TaskPlanBeginTimeEnd);
                }
                if (!string.IsNullOrEmpty(input.TaskPlanEndTimeBegin))
                {
                    whereSql += $" AND Task.PlanEndTime >= @TaskPlanEndTimeBegin ";
                    param.Add("TaskPlanEndTimeBegin", input.TaskPlanEndTimeBegin);
                }
                if (!string.IsNullOrEmpty(input.TaskPlanEndTimeEnd))
                {
                    whereSql += $" AND Task.PlanEndTime <= @TaskPlanEndTimeEnd ";
                    param.Add("TaskPlanEndTimeEnd", input.TaskPlanEndTimeEnd);
                }
                if (!string.IsNullOrEmpty(input.TaskRealityBeginTimeBegin))
                {
                    whereSql += $" AND Task.RealityBeginTime >= @TaskRealityBeginTimeBegin ";
                    param.Add("TaskRealityBeginTimeBegin", input.TaskRealityBeginTimeBegin);
                }
                if (!string.IsNullOrEmpty(input.TaskRealityBeginTimeEnd))
                {
                    whereSql += $" AND Task.RealityBeginTime <= @TaskRealityBeginTimeEnd ";
                    param.Add("TaskRealityBeginTimeEnd", input.TaskRealityBeginTimeEnd);
                }
                if (!string.IsNullOrEmpty(input.TaskRealityEndTimeBegin))
                {
                    whereSql += $" AND Task.RealityEndTime >= @TaskRealityEndTimeBegin ";
                    param.Add("TaskRealityEndTimeBegin", input.TaskRealityEndTimeBegin);
                }
                if (!string.IsNullOrEmpty(input.TaskRealityEndTimeEnd))
                {
                    whereSql += $" AND Task.RealityEndTime <= @TaskRealityEndTimeEnd ";
                    param.Add("TaskRealityEndTimeEnd", input.TaskRealityEndTimeEnd);
                }
                #endregion

                string productionUserIDs = string.Empty;
                // Restricts report rows to the listed production users; the same users are joined
                // by LoginID below for their names.
                if (input.ProductionUserID.Count > 0)
                {
                    for (int i = 0; i < input.ProductionUserID.Count; i++)
                    {
                        productionUserIDs += "@ProductionUserID" + i + ",";
                        param.Add("ProductionUserID" + i, Convert.ToString(input.ProductionUserID[i]));
                    }
                    productionUserIDs = productionUserIDs.TrimEnd(',');
                    whereSql += $" AND RWB.ProductionUserID IN ({productionUserIDs})";
                }
                // Under SQL comparison rules a NULL AuditTime never satisfies >= or <=, so setting
                // either audit-time bound excludes unaudited rows.
                if (!string.IsNullOrEmpty(input.AuditTimeBegin))
                {
                    whereSql += $" AND RWB.AuditTime >=@AuditTimeBegin ";
                    param.Add("AuditTimeBegin", input.AuditTimeBegin);
                }
                if (!string.IsNullOrEmpty(input.AuditTimeEnd))
                {
                    whereSql += $" AND RWB.AuditTime <=@AuditTimeEnd ";
                    param.Add("AuditTimeEnd", input.AuditTimeEnd);
                }
                if (!string.IsNullOrEmpty(input.ReportWorkBeginTimeBegin))
                {
                    whereSql += $" AND RWB.ReportWorkBeginTime >=@ReportWorkBeginTimeBegin ";
                    param.Add("ReportWorkBeginTimeBegin", input.ReportWorkBeginTimeBegin);
                }
                if (!string.IsNullOrEmpty(input.ReportWorkBeginTimeEnd))
                {
                    whereSql += $" AND RWB.ReportWorkBeginTime <=@ReportWorkBeginTimeEnd ";
                    param.Add("ReportWorkBeginTimeEnd", input.ReportWorkBeginTimeEnd);
                }
                if (!string.IsNullOrEmpty(input.ReportWorkEndTimeBegin))
                {
                    whereSql += $" AND RWB.ReportWorkEndTime >= @ReportWorkEndTimeBegin ";
                    param.Add("ReportWorkEndTimeBegin", input.ReportWorkEndTimeBegin);
                }
                if (!string.IsNullOrEmpty(input.ReportWorkEndTimeEnd))
                {
                    whereSql += $" AND RWB.ReportWorkEndTime <= @ReportWorkEndTimeEnd ";
                    param.Add("ReportWorkEndTimeEnd", input.ReportWorkEndTimeEnd);
                }

                string wagePricingWay = string.Empty;
                // Values are matched against the stored codes, such as 'ByThePiece' or 'ByTime',
                // not the display labels the SELECT maps them to.
                if (input.WagePricingWay.Count > 0)
                {
                    for (int i = 0; i < input.WagePricingWay.Count; i++)
                    {
                        wagePricingWay += "@WagePricingWay" + i + ",";
                        param.Add("WagePricingWay" + i, Convert.ToString(input.WagePricingWay[i]));
                    }
                    wagePricingWay = wagePricingWay.TrimEnd(',');
                    whereSql += $" AND RWB.WagePricingWay IN ({wagePricingWay})";
                }

                string billAudit = string.Empty;
                // Matched against the raw stored flag ('0' or '1'), not the label shown in the
                // output.
                if (input.BillAudit.Count > 0)
                {
                    for (int i = 0; i < input.BillAudit.Count; i++)
                    {
                        billAudit += "@BillAudit" + i + ",";
                        param.Add("BillAudit" + i, Convert.ToString(input.BillAudit[i]));
                    }
                    billAudit = billAudit.TrimEnd(',');
                    whereSql += $" AND RWB.BillAudit IN ({billAudit})";
                }

                string auditLoginID = string.Empty;
                if (input.AuditLoginIDs.Count > 0)
                {
                    for (int i = 0; i < input.AuditLoginIDs.Count; i++)
                    {
                        auditLoginID += "@AuditLoginID" + i + ",";
                        param.Add("AuditLoginID" + i, Convert.ToString(input.AuditLoginIDs[i]));
                    }
                    auditLoginID = auditLoginID.TrimEnd(',');
                    whereSql += $" AND RWB.AuditLoginID IN ({auditLoginID})";
                }
                // Filters on the report row's creation time, the same column that orders and
                // groups the summary.
                if (!string.IsNullOrEmpty(input.ReportWorkCreateTimeBegin))
                {
                    whereSql += $" AND RWB.CreateTime >= @ReportWorkCreateTimeBegin ";
                    param.Add("ReportWorkCreateTimeBegin", input.ReportWorkCreateTimeBegin);
                }
                if (!string.IsNullOrEmpty(input.ReportWorkCreateTimeEnd))
                {
                    whereSql += $" AND RWB.CreateTime <= @ReportWorkCreateTimeEnd ";
                    param.Add("ReportWorkCreateTimeEnd", input.ReportWorkCreateTimeEnd);
                }
                string createLoginID = string.Empty;
                // Uses the CreateLoginID prefix, which is distinct from the UpdateLoginID and
                // AuditLoginID prefixes, for the same duplicate-key reason.
                if (input.ReportWorkCreateLoginIDs.Count > 0)
                {
                    for (int i = 0; i < input.ReportWorkCreateLoginIDs.Count; i++)
                    {
                        createLoginID += "@CreateLoginID" + i + ",";
                        param.Add("CreateLoginID" + i, Convert.ToString(input.ReportWorkCreateLoginIDs[i]));
                    }
                    createLoginID = createLoginID.TrimEnd(',');
                    whereSql += $" AND RWB.CreateLoginID IN ({createLoginID})";
                }
                string updateLoginID = string.Empty;
                if (input.ReportWorkUpdateLoginIDs.Count > 0)
                {
                    for (int i = 0; i < input.ReportWorkUpdateLoginIDs.Count; i++)
                    {
                        updateLoginID += "@UpdateLoginID" + i + ",";
                        param.Add("UpdateLoginID" + i, Convert.ToString(input.ReportWorkUpdateLoginIDs[i]));
                    }
                    updateLoginID = updateLoginID.TrimEnd(',');
                    whereSql += $" AND RWB.UpdateLoginID IN ({updateLoginID})";
                }


                #endregion
                #endregion


                // Despite its name, this is the grouped row query used for both the count and the
                // page. Rows are grouped by process, creation time, producer, auditor, audit flag,
                // pricing way and product name, then numbered by CreateTime descending. Hours and
                // minutes are summed separately and concatenated without carrying, so 1h50m plus
                // 0h20m shows as "1小时70分钟". The inner joins drop report rows that lack a matching
                // process, producer, product, undeleted task or work order. The LEFT JOIN keeps
                // rows that have no auditor.
                string selectCount = @"                                                SELECT  ROW_NUMBER() OVER(ORDER BY RWB.Createtime DESC) AS RowIndex,PS.ProcessName,CONVERT(varchar(30),RWB.CreateTime, 120) as reportworkcreatetime,PU.UserName,AU.UserName as auditusername,
                                                CASE WHEN RWB.BillAudit='0' THEN '未审核'  WHEN  RWB.BillAudit='1' THEN '已审核' ELSE '' END AS BillAudit,P.PTypeName,SUM(Task.PlanBaseQty) PlanBaseQty,
                                                CASE WHEN RWB.WagePricingWay='ByThePiece' THEN '计件'  WHEN  RWB.WagePricingWay='ByTime' THEN '计时' ELSE '' END AS WagePricingWay,
                                                CAST(SUM(RWB.WorkHour) as varchar)+'小时'+ CAST(SUM(RWB.WorkMinute ) AS varchar)+'分钟' as workhduration,
						 dbo.FN_Aps_NumberClearZero(SUM(RWB.GoodBaseQty)) as GoodBaseQty ,
						 dbo.FN_Aps_NumberClearZero(SUM(RWB.DefectsBaseQty)) as DefectsBaseQty,

                                                dbo.FN_Aps_NumberClearZero(SUM(RWB.WagesPrice)) as WagesPrice,dbo.FN_Aps_NumberClearZero(SUM(RWB.WagesTotal)) as WagesTotal
                                                FROM   Aps_Bill_ReportWorkBillData RWB
                                                INNER JOIN Aps_Bas_Process PS ON PS.ProcessID=RWB.TaskProcessID
                                                INNER JOIN Aps_Sys_User PU ON PU.LoginID=RWB.ProductionUserID
                                                LEFT JOIN Aps_Sys_User AU ON AU.LoginID=RWB.AuditLoginID   --未审核数据也要查出来
                                                INNER JOIN Aps_Bas_PType P ON P.PTypeID=RWB.ProductPTypeID
                                                INNER JOIN Aps_Bill_TaskIndex Task ON Task.BillID=RWB.TaskBillID AND Task.Deleted='0'
                                                INNER JOIN Aps_Bill_WorkOrderIndex WOI ON WOI.BillID =RWB.WorkOrderBillID  --工单筛选
                                                WHERE 1=1 AND RWB.Deleted='0'  " + whereSql + "   GROUP BY PS.ProcessName,RWB.CreateTime,PU.UserName,AU.UserName,RWB.BillAudit, RWB.WagePricingWay,P.PTypeName";

                // A CTE covers only the one statement after it, so it is declared again for the
                // page query. The count comes first so that it is the first result table and the
                // page is the second. The bounds are computed in C# and inlined: Page 3 with
                // PageSize 20 gives RowIndex 41 to 60. A Page of 0 or less gives bounds that
                // select nothing.
                string sql = string.Format(@"with WebProductionSum AS
                                            (
                                                {0}
                                            )
                                            SELECT COUNT(1) as total FROM WebProductionSum;
                                            with WebProductionSum AS
                                            (
                                                {1}
                                            )
                                            SELECT * FROM WebProductionSum  WHERE 1=1  AND  RowIndex  BETWEEN {2} AND {3};", selectCount, selectCount, (input.Page - 1) * input.PageSize + 1, input.Page * input.PageSize);

                        // A context is opened for the database named in the request and disposed
                        // by the using block, including on the success return from inside it.
                        using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateDbContext(input.ZTDBName))
                        {
                            // The batch has two SELECT statements, so the returned array is read
                            // as the count table followed by the page table.
                            tables = db.ExecuteProcedureEx(sql, param);
                            // Any() only checks that some table came back; the code then reads the
                            // first row of table 0 and expects table 1 to be present.
                            if (tables.Any())
                            {
                                count = tables[0].Rows[0]["total"].ToString();
                                table = tables[1];
                            }
                            // Count is returned as a string and Data as a DataTable; with no
                            // result tables, the response is Count "0" and an empty table.
                            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { Count = count, Data = table });
                        }
            }
            catch (Exception e)
            {
                // The full exception text goes to the log, while the caller gets only ERROR with
                // an empty object and no count or data.
                Logger.Error(e.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }
    }
}
