/*
 * Serves three report-work bill endpoints. Each one reads its request model from Param as JSON,
 * opens a database context for the database named by dbname, and wraps the outcome in an
 * ExecuteResult. GetReportWorkSummaryData and GetReportWorkBillList both build a string of
 * optional AND clauses whose values travel as named parameters, then run one SQL batch. The first
 * returns a single aggregate row; the second returns one ROW_NUMBER page of joined bill rows and
 * then fills in ERP item names. SubmitReportWorkAuditOperate sets or clears the audit flag on a
 * list of bills in one transaction and, after commit, calls Utils.CheckTaskWorkOrder for each
 * bill.
 */
using Carpa;
using Carpa.Dependency;
using Newtonsoft.Json;
using TelriDor.DbConnection;
using System;
using System.Data;
using System.Text;
using System.Linq;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using System.Collections.Generic;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Output.Bill;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    public partial class BillApiInvoker: BasicInvoker,IBasicInvoker
    {
        /// <summary>
        /// 获取报工单据统计查询数据
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetReportWorkSummaryData()
        {
            // Deserialization runs before the try block, so malformed JSON in Param throws out of
            // the method instead of becoming an ERROR result.
            GetReportWorkSummaryDataReqModel param = JsonConvert.DeserializeObject<GetReportWorkSummaryDataReqModel>(Param.ToString());
            GetReportWorkSummaryDataResModel result = new GetReportWorkSummaryDataResModel();
            try
            {               
                // Each filter below appends only SQL text that names a parameter, and the request
                // values are bound through dynamicParameters. That is why the same clause string
                // can be spliced into all three SELECTs of the batch and bind to the same values.
                string sqlwhere = string.Empty;
                //生产人
                if (!string.IsNullOrEmpty(param.createloginid))
                {
                    // Null and empty createloginid both skip the creator filter, so a request with
                    // no filters summarises every non-deleted bill.
                    sqlwhere += " AND CreateLoginID=@createloginid ";
                }
                //@创建时间
                if (!string.IsNullOrEmpty(param.createtime_begin) && !string.IsNullOrEmpty(param.createtime_end))
                {
                    // The creation-time range is applied only when both bounds are present; a
                    // single bound alone is ignored. BETWEEN includes both end values.
                    sqlwhere += " and CreateTime BETWEEN @createtime_begin AND @createtime_end ";
                }
                //@更新时间
                if (!string.IsNullOrEmpty(param.updatetime_begin) && !string.IsNullOrEmpty(param.updatetime_end))
                {
                    // The same rule applies to the update-time range: both bounds are needed, or
                    // the filter is dropped.
                    sqlwhere += " AND UpdateTime BETWEEN @updatetime_begin AND @updatetime_end ";
                }
                //报工人列表
                if (param.reportworkusers.Count > 0)
                {
                    // The worker list is bound as one parameter, and the clause is added only when
                    // the list has at least one element. The Count test has no null check, so a
                    // request without reportworkusers throws inside the try and comes back as an
                    // ERROR result.
                    sqlwhere += " AND ProductionUserID IN @reportworkusers ";
                }

                // The three filtered SELECTs only assign variables, so the batch's sole result set
                // is the final one-row SELECT. The counts split bills by BillAudit, while the
                // quantity and wage sums cover audited bills only. ISNULL turns the NULL that SUM
                // gives over no rows into 0, and CASE guards both ratios against a zero total.
                // Example: good 75 and defects 25 give allbaseqty 100, goodratio 75.00 and
                // defectsratio 25.00 before FN_Aps_NumberClearZero is applied. With no audited
                // bills, both ratios are '0'.
                string sql = @" DECLARE @wagestotal NUMERIC(24,6) --工资总金额（默认值：0）
                                        DECLARE @auditedbillcount INT --已审核的报工单据笔数
                                        DECLARE @unauditedbillcount INT --未审核报工单据笔数
                                        DECLARE @goodbaseqty NUMERIC(24,6)--良品完成总数
                                        DECLARE @defectsbaseqty NUMERIC(24,6)--不良品完成总数
                                        DECLARE @allbaseqty NUMERIC(24,6)--所有生产总数

                                        SELECT @auditedbillcount=COUNT(1) FROM Aps_Bill_ReportWorkBillData WHERE  BillAudit='1' and Deleted='0' " + sqlwhere + @"
                                        SELECT @unauditedbillcount=COUNT(1) FROM Aps_Bill_ReportWorkBillData WHERE  BillAudit='0' and Deleted='0' " + sqlwhere + @"
                                        SELECT @goodbaseqty=SUM(GoodBaseQty),@defectsbaseqty=SUM(DefectsBaseQty),@wagestotal=SUM(WagesTotal) FROM Aps_Bill_ReportWorkBillData WHERE 1=1  and BillAudit='1' and Deleted='0' " + sqlwhere + @"

                                        SELECT @allbaseqty=ISNULL(@goodbaseqty,0)+ISNULL(@defectsbaseqty,0) 

                                        SELECT  dbo.FN_Aps_NumberClearZero(ISNULL(@wagestotal,0)) AS wagestotal,ISNULL(@auditedbillcount,0) AS auditedbillcount,
                                        ISNULL(@unauditedbillcount,0) AS unauditedbillcount,ISNULL(@auditedbillcount,0)+ISNULL(@unauditedbillcount,0) AS allbillcount,
                                        dbo.FN_Aps_NumberClearZero(ISNULL(@goodbaseqty,0)) AS goodbaseqty,dbo.FN_Aps_NumberClearZero(ISNULL(@defectsbaseqty,0)) AS defectsbaseqty,
                                        dbo.FN_Aps_NumberClearZero(@allbaseqty) AS allbaseqty,
                                        CASE WHEN @allbaseqty=0 THEN '0' ELSE dbo.FN_Aps_NumberClearZero(CAST(CAST((ISNULL(@goodbaseqty,0)/@allbaseqty)*100 AS NUMERIC(5,2)) AS VARCHAR(100))) END  AS goodratio,
                                        CASE WHEN @allbaseqty=0 THEN '0' ELSE dbo.FN_Aps_NumberClearZero(CAST(CAST((ISNULL(@defectsbaseqty,0)/@allbaseqty)*100 AS NUMERIC(5,2)) AS VARCHAR(100))) END AS defectsratio";

                //参数
                var dynamicParameters = new
                {
                    createloginid = param.createloginid,
                    createtime_begin = param.createtime_begin,
                    createtime_end = param.createtime_end,
                    updatetime_begin = param.updatetime_begin,
                    updatetime_end = param.updatetime_end,
                    reportworkusers = param.reportworkusers
                };

                // The factory is resolved from the container on every call and the connection
                // string is picked by dbname. The using block disposes the context before the
                // result is returned.
                using (var context = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(param.dbname)))
                {
                    // Because the batch always ends with one unconditional SELECT, this gets
                    // exactly one row even when no bill matches, with every count and sum at 0.
                    result.summarydata = context.QueryFirstOrDefault<SummaryData>(sql, dynamicParameters) ;
                }
                 // Success carries empty message fields and the summary model as data.
                 return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", result);
            }
            catch (Exception ex)
            {
                // Any database or parameter error is reported with the exception message and an
                // empty data field.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", "");
            }
        }

        /// <summary>
        /// 获取报工单据列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetReportWorkBillList()
        {
            // Deserialization sits outside the try block, so invalid JSON throws to the caller
            // rather than returning ERROR.
            GetReportWorkBillListReqModel param = JsonConvert.DeserializeObject<GetReportWorkBillListReqModel>(Param.ToString());
            GetReportWorkBillListResModel result = new GetReportWorkBillListResModel();
            try
            {
                string sqlwhere = string.Empty;
                // Page bounds are 1-based and inclusive, matching ROW_NUMBER. Example: pagenum 3
                // and pagesize 20 give beginid 41 and endid 60. A missing or non-numeric pagenum
                // or pagesize makes int.Parse throw, and the method returns ERROR. A pagenum of 0
                // yields a range ending at 0, so no rows come back.
                int beginid = (int.Parse(param.pagenum) - 1) * int.Parse(param.pagesize) + 1;
                int endid = int.Parse(param.pagenum) * int.Parse(param.pagesize);

                //单据审核状态
                if (param.billauditstate == "Audited")
                {
                    // Audited and Unaudited are the only audit filters recognised; any other
                    // value, null included, lists bills in both states.
                    sqlwhere += " and bill.BillAudit='1'";
                }
                else if (param.billauditstate == "Unaudited")
                {
                    sqlwhere += " and bill.BillAudit='0'";
                }
                //生产人
                if (!string.IsNullOrEmpty(param.createloginid))
                {
                    // Filters here qualify columns with the bill alias because the query joins
                    // several tables that share column names such as BillID and CreateTime.
                    sqlwhere += " AND bill.CreateLoginID=@createloginid ";
                }
                //@创建时间
                if (!string.IsNullOrEmpty(param.createtime_begin) && !string.IsNullOrEmpty(param.createtime_end))
                {
                    sqlwhere += " and bill.CreateTime BETWEEN @createtime_begin AND @createtime_end ";
                }
                //@更新时间
                if (!string.IsNullOrEmpty(param.updatetime_begin) && !string.IsNullOrEmpty(param.updatetime_end))
                {
                    sqlwhere += " AND bill.UpdateTime BETWEEN @updatetime_begin AND @updatetime_end ";
                }
                //@任务单
                if (!string.IsNullOrEmpty(param.taskbillid))
                {
                    // The task and work-order filters compare against the joined index tables.
                    // Because those joins are inner joins on the bill's own foreign keys, the rows
                    // selected are the same as filtering the bill columns directly.
                    sqlwhere += " AND abTask.BillID=@taskbillid ";
                }
                //@工单单
                if (!string.IsNullOrEmpty(param.workorderbillid))
                {
                    sqlwhere += " AND abWorkOrder.BillID=@workorderbillid ";
                }
                //报工人列表
                if (param.reportworkusers!=null &&param.reportworkusers.Count > 0)
                {
                    // Unlike the summary query, a null reportworkusers is tolerated here and
                    // simply adds no filter.
                    sqlwhere += " AND ProductionUserID IN @reportworkusers ";
                }
                //排序字段
                string sortparamlist = string.Empty;
                // The known client sort keys are mapped to fully qualified columns of the joined
                // tables.
                if (new string[] { "WorkOrderBillCode", "ProductCode", "ProcessName", "ReportWorkUser", "ReportWorkBaseQty" }.Contains(param.sortparam))
                {
                    if (param.sortparam == "WorkOrderBillCode")
                    {
                        sortparamlist = "abWorkOrder.BillCode";
                    }
                    if (param.sortparam == "ProductCode")
                    {
                        sortparamlist = "abPType.PTypeCode";
                    }
                    if (param.sortparam == "ProcessName")
                    {
                        sortparamlist = "abProcess.ProcessName";
                    }
                    if (param.sortparam == "ReportWorkUser")
                    {
                        sortparamlist = "bill.ProductionUserID";
                    }
                    if (param.sortparam == "ReportWorkBaseQty")
                    {
                        // ReportWorkBaseQty sorts by the good base quantity only, not good plus
                        // defects.
                        sortparamlist = "bill.GoodBaseQty";
                    }
                }
                else if (string.IsNullOrEmpty(param.sortparam))
                {
                    // With no sort key, the page is ordered by bill date.
                    sortparamlist = "bill.BillDate";
                }
                else
                {
                    // Any other key is taken as a column of the bill table. It is wrapped in
                    // square brackets and each ']' is doubled, so the text stays one bracketed
                    // identifier. Example: Comment becomes bill.[Comment]. A name that is not a
                    // column makes the query fail, and the method returns ERROR.
                    sortparamlist = "bill.[" + (param.sortparam ?? string.Empty).Replace("]", "]]") + "]";
                }
                // A sorttype of "0" sorts descending; every other value, null included, sorts
                // ascending.
                string sortparamsql = " order by  " + sortparamlist + (param.sorttype == "0" ? " desc " : " asc");

                // The inner SELECT numbers the filtered rows in the chosen order, and the outer
                // WHERE keeps only the requested page. All joins except the updater join are inner
                // joins. A bill whose work order, task, process, production user, product, unit or
                // creator row is missing never appears; the updater name falls back to '' through
                // ISNULL. Quantities are cast to VARCHAR before FN_Aps_NumberClearZero, and times
                // are formatted as strings with CONVERT style 120.
                string sql = @" SELECT * FROM (
                                        SELECT ROW_NUMBER() OVER (" + sortparamsql + @" ) AS id, bill.BillID,bill.BillCode,bill.BillDate,abWorkOrder.BillID AS workorderbillid,abWorkOrder.BillCode AS workorderbillcode,abTask.BillID AS taskbillid,abTask.BillCode AS taskbillcode,
                                        abTask.TaskProcessID AS taskprocessid,abProcess.ProcessCode AS taskprocesscode,abProcess.ProcessName AS taskprocessname,bill.ProductionUserID AS productionuserid,asUser.UserName AS productionusername,
                                        abTask.ProductPTypeID AS productptypeid,abPType.PTypeCode AS productptypecode,abPType.PTypeName AS productptypename,abPType.Standard,abPType.Type,abPType.Area,abPType.ItemTypeID,bill.GoodsNumber AS goodsnumber,bill.ProduceDate AS producedate,
                                        bill.ValidDate AS validdate,CONVERT(VARCHAR(16),bill.ReportWorkBeginTime,120) AS reportworkbegintime,CONVERT(VARCHAR(16),bill.ReportWorkEndTime,120)  AS reportworkendtime,bill.WorkHour AS workhour,bill.WorkMinute AS workminute,
                                        bill.PTypeUnitID AS PTypeUnitID,abUnit.UnitName AS ptypeunitname,
                                        dbo.FN_Aps_NumberClearZero(CAST(bill.GoodUnitQty AS VARCHAR(100))) AS goodunitqty,
                                        dbo.FN_Aps_NumberClearZero(CAST(bill.GoodBaseQty AS VARCHAR(100))) AS goodbaseqty,dbo.FN_Aps_NumberClearZero(CAST(bill.DefectsUnitQty AS VARCHAR(100))) AS defectsunitqty, 
                                        dbo.FN_Aps_NumberClearZero(CAST(bill.DefectsBaseQty AS VARCHAR(100)))  AS defectsbaseqty,
                                        abWorkOrder.erpitemid,--bpl.FullName AS erpitemname,
                                        bill.WagePricingWay AS wagepricingway, 
                                        dbo.FN_Aps_NumberClearZero(CAST(bill.WagesPrice AS VARCHAR(100)))  AS wagesprice,
                                        dbo.FN_Aps_NumberClearZero(CAST(bill.WagesTotal AS VARCHAR(100)))  AS wagestotal,
                                        cast(bill.BillAudit as varchar(10)) AS billaudit,bill.CreateLoginID AS createloginid,
                                        asusercreate.UserName AS createloginname,CONVERT(VARCHAR(20),bill.CreateTime,120) AS createtime,bill.UpdateLoginID AS updateloginid,ISNULL(asuserupdate.UserName,'') AS updateloginname,CONVERT(VARCHAR(20),bill.UpdateTime,120) AS updatetime,bill.Comment
                                        FROM Aps_Bill_ReportWorkBillData bill
                                        inner JOIN dbo.Aps_Bill_WorkOrderIndex abWorkOrder ON abWorkOrder.BillID = bill.WorkOrderBillID
                                        INNER JOIN dbo.Aps_Bill_TaskIndex abTask ON abTask.BillID=bill.TaskBillID
                                        INNER JOIN dbo.Aps_Bas_Process abProcess ON abProcess.ProcessID=bill.TaskProcessID
                                        INNER JOIN dbo.Aps_Sys_User asUser ON asUser.LoginID=bill.ProductionUserID 
                                        INNER JOIN dbo.Aps_Bas_PType abPType ON abTask.ProductPTypeID=abPType.PTypeID
                                        INNER JOIN dbo.Aps_Bas_Unit abUnit ON abUnit.UnitID=bill.PTypeUnitID
                                        INNER JOIN dbo.Aps_Sys_User asusercreate ON asusercreate.LoginID = bill.CreateLoginID
                                        left JOIN dbo.Aps_Sys_User asuserupdate ON asuserupdate.LoginID = bill.UpdateLoginID
                                        where 1=1 and bill.Deleted='0' " + sqlwhere + @"
                                        ) a WHERE a.id BETWEEN @pageBegin AND @pageEnd";

                //参数
                var dynamicParameters = new
                {
                    createloginid = param.createloginid,
                    createtime_begin = param.createtime_begin,
                    createtime_end = param.createtime_end,
                    updatetime_begin = param.updatetime_begin,
                    updatetime_end = param.updatetime_end,
                    reportworkusers = param.reportworkusers,
                    pageBegin = (int)beginid,
                    pageEnd = (int)endid,
                    taskbillid= param.taskbillid,
                    workorderbillid= param.workorderbillid,
                };

                // One context stays open for both the page query and the per-row item-name lookups
                // that follow.
                using (var context = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(param.dbname)))
                {
                    // Rows are materialised with ToList so that each item can be filled in place
                    // below.
                    result.billdatalist = context.Query<GetReportWorkBillListBillDataList>(sql, dynamicParameters, null, true).ToList();
                    // The query does not select erpitemname. It is filled by one
                    // Utils.GetErpItemName call per row, so a page of 20 rows makes 20 extra calls
                    // on this context.
                    for (int i = 0; i < result.billdatalist.Count; i++)
                    {
                        result.billdatalist[i].erpitemname = Utils.GetErpItemName(context, result.billdatalist[i].erpitemid);
                    }
                }
                // The page is returned as data; an empty page is still a success.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", result);
            }
            catch (Exception ex)
            {
                // Parse errors from the paging values and database errors both end here with the
                // exception message.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", "");
            }
        }

        /// <summary>
        /// 提交报工审核处理操作
        /// </summary>
        /// <returns></returns>
        public ExecuteResult SubmitReportWorkAuditOperate()
        {
            // Here the try also covers deserialization and context creation, so every failure
            // becomes an ERROR result.
            try
            {
                SubmitReportWorkAuditOperateReqModel param = JsonConvert.DeserializeObject<SubmitReportWorkAuditOperateReqModel>(Param.ToString());

                using (var context = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(param.dbname)))
                {
                    try
                    {
                        // All bill statements go into one SQL text that is executed in a single
                        // call, with values passed through the sqlparams dictionary.
                        StringBuilder reportworkbillbuilder = new StringBuilder();
                        Dictionary<string, object> sqlparams = new Dictionary<string, object>();
                        // A null loginid is bound as an empty string, so bills audited in that
                        // request carry an empty AuditLoginID.
                        sqlparams.Add("loginid", (object)param.loginid ?? string.Empty);
                        // The transaction starts before the loop, so every statement of the batch
                        // commits or rolls back together.
                        IDbTransaction tran = context.BeginTransaction();
                        for (int i = 0; i < param.reportworkbillids.Count; i++)
                        {
                            // Each bill gets its own parameter name (reportworkbillid0,
                            // reportworkbillid1 and so on) because all statements share one
                            // parameter set.
                            string billidparam = "reportworkbillid" + i;
                            sqlparams.Add(billidparam, param.reportworkbillids[i].reportworkbillid);
                            // Only "Audited" audits. Any other batchoperate value, null included,
                            // takes the unaudit branch.
                            if (param.batchoperate == "Audited")
                            {
                                // The bill UPDATE must come before the work-order UPDATE appended
                                // next, since that statement reads the AuditTime just written. The
                                // work-order statement moves a work order still in BillState '0'
                                // to '1'. It sets RealityBeginTime to that audit time only when
                                // RealityBeginTime is still null, so later audits never move an
                                // existing start time.
                                string strsql = @"UPDATE Aps_Bill_ReportWorkBillData SET 
                                BillAudit='1' ,AuditLoginID=@loginid ,AuditTime=GETDATE() WHERE BillID=@" + billidparam + ";\n";

                                //任务开始时间默认为审核时间
                                strsql += @"UPDATE dbo.Aps_Bill_WorkOrderIndex SET BillState='1',RealityBeginTime=ISNULL(RealityBeginTime,rwbd.AuditTime) from (SELECT WorkOrderBillID,AuditTime FROM Aps_Bill_ReportWorkBillData where BillID=@" + billidparam + " ) rwbd where BillID=rwbd.WorkOrderBillID  AND BillState='0';\n";

                                reportworkbillbuilder.AppendLine(strsql);
                            }
                            else
                            {
                                // Unauditing clears AuditLoginID and AuditTime on the bill only; a
                                // work order already moved to state '1' stays there.
                                string strsql = @"UPDATE Aps_Bill_ReportWorkBillData SET 
                                BillAudit='0' ,AuditLoginID='' ,AuditTime=NULL WHERE BillID=@" + billidparam + ";\n";

                                reportworkbillbuilder.AppendLine(strsql);
                            }
                        }

                        // One round trip executes the whole batch inside the transaction.
                        context.Execute(reportworkbillbuilder.ToString(), sqlparams, tran);
                        // Commit happens before the per-bill checks, so Utils.CheckTaskWorkOrder
                        // runs outside the transaction and sees the committed audit state. If one
                        // of those calls throws, the audit changes stay committed, yet the catch
                        // below still returns ERROR.
                        context.Commit();
                        for (int i = 0; i < param.reportworkbillids.Count; i++)
                        {
                            // Each entry passes its work-order, task and bill ids, and the calls
                            // run in list order.
                            Utils.CheckTaskWorkOrder(context, param.reportworkbillids[i].workorderbillid, param.reportworkbillids[i].taskbillid, param.reportworkbillids[i].reportworkbillid);
                        }
                    }
                    catch (Exception)
                    {
                        // Rollback runs only while a transaction is open, which keeps the catch
                        // from calling Rollback after Commit.
                        if (context.HasBeginTransaction())
                        {
                            context.Rollback();
                        }
                        // The returned message is a fixed text and the exception detail is
                        // dropped.
                        return new ExecuteResult(ResCodeEnum.ERROR, "提交提交报工审核处理操作", "", "");
                    }
                }
                // Success returns an empty data field, so callers get no per-bill outcome.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "");
            }
            catch (Exception ex)
            {
                // Reached for failures before the inner try, such as bad JSON or a connection name
                // that cannot be resolved.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", "");
            }
        }
    }
}
