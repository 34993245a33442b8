/*
 * Serves five read-only production reports from a SQL Server database chosen per request: a
 * dashboard with up to five sections, and four paged lists for product completion, per-worker
 * output, defect distribution and process progress. Invoke dispatches on the method name held by
 * the base class. Each report method parses Param as its own request model, builds SQL text, runs
 * it through a context from the factory resolved via Manger, and copies each DataTable row into
 * string fields of a response model. The paged reports share one pattern: optional filters
 * appended to a WHERE fragment, a sort expression picked from fixed literals, a ROW_NUMBER window
 * over that sort, and a BETWEEN on the row number for the page. Each report method catches any
 * exception, logs its message and returns an ERROR result carrying the response model as far as it
 * was built.
 */
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Report;
using TelriDor.MiniAppService.Dto.Output.Report;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;


namespace TelriDor.MiniAppService.Invoker.Report
{
    /// <summary>
    /// 报表接口
    /// </summary>
    public class ReportApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Passes the service type, method name and request payload to the base constructor; Invoke
        /// later reads MethodName, and each report method reads Param and parses it as JSON.
        /// </summary>
        public ReportApiInvoker(Type serviceType, string methodName, object param) : base(serviceType, methodName, param)
        {
        }

        /// <summary>
        /// Chooses a report by method name without regard to case, because the name is lowered
        /// before the switch: "GetPTypeCompleteReport" and "getptypecompletereport" both reach the
        /// same method.
        /// </summary>
        public ExecuteResult Invoke()
        {
            // Result for names that match no case: the switch has no default branch, so an unknown
            // method name returns this ERROR result and never opens a database connection.
            ExecuteResult result = new ExecuteResult(ResCodeEnum.ERROR);
            // A null MethodName throws here, outside any try block, so that exception reaches the
            // caller instead of becoming an ERROR result as report failures do.
            switch (MethodName.ToLower())
            {
                case "getdatareportmainreport":
                    result = GetDataReportMainReport();
                    break;
                case "getptypecompletereport":
                    result = GetPTypeCompleteReport();
                    break;
                case "getreportworkranking":
                    result = GetReportWorkRanking();
                    break;
                case "getdefectsdistributionreport":
                    result = GetDefectsDistributionReport();
                    break;
                case "getprocessschedulereport":
                    result = GetProcessScheduleReport();
                    break;
            }
            return result;
        }

        /// <summary>
        /// 首页报表数据
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetDataReportMainReport()
        {
            // Created before the try so the catch can return it; sections that completed before a
            // failure stay filled, and later sections stay unset.
            GetDataReportMainReportResModel data = new GetDataReportMainReportResModel();
            try
            {
                // Param is turned into text and parsed as JSON. Malformed JSON, or a null
                // hasmainreporttypelist reached by the Any calls below, throws into the catch and
                // yields an ERROR result.
                GetDataReportMainReportReqModel input = JsonConvert.DeserializeObject<GetDataReportMainReportReqModel>(Param.ToString());
                // Only the two time bounds are bound as SQL parameters for the dashboard. The
                // queries compare them as strings with CONVERT(..., 120) output, which has the
                // layout yyyy-mm-dd hh:mi:ss, so the bounds must use that same layout for text
                // order to match time order.
                var startandendtime = new {
                    reportworkbegintime = input.reportworkbegintime, reportworkendtime = input.reportworkendtime
                };
                // One connection serves every requested section. dbname selects the connection
                // string, and the using block disposes the context after the last section and
                // before the SUCCESS result is built.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(input.dbname)))
                {
                    //根据参数类型返回不同报表数据
                    if (input.hasmainreporttypelist.Any(x => x.mainreporttype == "MainSummaryData"))
                    {
                        #region 计划数、完成数

                        // One batch of four statements. It counts work orders and totals their
                        // planned quantity where the planned span meets the window. It totals good
                        // quantity from audited, undeleted report rows on last-process steps only.
                        // It totals good and defective quantity over all steps for the ratio.
                        // Finally it returns one row. The first filter keeps an order when it
                        // starts no later than the end bound and ends no earlier than the begin
                        // bound. For bounds B ≤ E, an order planned to start before B and end
                        // after E is counted.
                        var sqlsummarydata = @"DECLARE @WorkNum BIGINT,@PlanNum NUMERIC(28,6),@GoodNumLast NUMERIC(28,6),@GoodNumAll NUMERIC(28,6),@DefectsNum NUMERIC(28,6)
                                                        -- 工单数量WorkNum 计划数PlanNum  完成数GoodNumLast  不良品数 @DefectsNum
                                                        SELECT @WorkNum = COUNT(1) ,@PlanNum = ISNULL(SUM(PlanBaseQty),0) FROM Aps_Bill_WorkOrderIndex   
                                                        WHERE 1=1 AND ( (CONVERT(NVARCHAR(50),PlanBeginTime,120) <= @reportworkbegintime OR  CONVERT(NVARCHAR(50),PlanBeginTime,120) <= @reportworkendtime) AND CONVERT(NVARCHAR(50),PlanEndTime,120) >= @reportworkbegintime)  AND Deleted ='0'

                                                        SELECT @GoodNumLast = ISNULL(SUM(rwb.GoodBaseQty),0) FROM Aps_Bill_ReportWorkBillData rwb
                                                        INNER JOIN  Aps_Bill_WorkOrderIndex woi ON rwb.WorkOrderBillID=woi.BillID AND woi.Deleted='0'
                                                        INNER JOIN Aps_Bill_TaskIndex task ON rwb.TaskBillID=task.BillID AND task.Deleted='0'
                                                        INNER JOIN Aps_Bill_WorkOrderProcessBody woid ON task.WorkOrderBillID=woid.BillID AND task.WorkOrderDetailID=woid.DetailID AND  woid.LastProcess='1'
                                                        where  1=1 AND rwb.Deleted='0' AND rwb.BillAudit='1' AND  (CONVERT(NVARCHAR(50),rwb.CreateTime,120) >= @reportworkbegintime  AND CONVERT(NVARCHAR(50),rwb.CreateTime,120) <= @reportworkendtime) 

                                                        SELECT @GoodNumAll = ISNULL(SUM(rwb.GoodBaseQty),0),@DefectsNum = ISNULL(SUM(rwb.DefectsBaseQty),0) FROM Aps_Bill_ReportWorkBillData rwb
                                                        INNER JOIN  Aps_Bill_WorkOrderIndex woi ON rwb.WorkOrderBillID=woi.BillID AND woi.Deleted='0'
                                                        INNER JOIN Aps_Bill_TaskIndex task ON rwb.TaskBillID=task.BillID AND task.Deleted='0'
                                                        INNER JOIN Aps_Bill_WorkOrderProcessBody woid ON task.WorkOrderBillID=woid.BillID AND task.WorkOrderDetailID=woid.DetailID 
                                                        where  1=1 AND rwb.Deleted='0' AND rwb.BillAudit='1' AND  (CONVERT(NVARCHAR(50),rwb.CreateTime,120) >= @reportworkbegintime  AND CONVERT(NVARCHAR(50),rwb.CreateTime,120) <= @reportworkendtime) 
   
                                                        SELECT @WorkNum AS workbillcount,dbo.FN_Aps_NumberClearZero(@PlanNum) AS sumplanbaseqty,dbo.FN_Aps_NumberClearZero(@GoodNumLast) AS sumgoodbaseqty,dbo.FN_Aps_NumberClearZero(   ROUND(CAST(  @DefectsNum / CASE WHEN (@GoodNumAll + @DefectsNum) = 0 THEN 1 ELSE (@GoodNumAll + @DefectsNum) END  AS NUMERIC(28,4)),4)    )   AS defectsratio
                                                        ";
                        // Maps the single row of the last SELECT onto the summary model by alias.
                        // For the ratio, 90 good and 10 defective give 10/(90+10) = 0.1000,
                        // rounded to four places. When both totals are zero the divisor falls back
                        // to 1, so the ratio is 0 instead of a division error.
                        data.mainsummarydata = db.QueryFirstOrDefault<GetDataReportMainReport_mainsummarydata>(sqlsummarydata, startandendtime);
                        #endregion
                    }
                    // Each section runs only when its exact, case-sensitive type name appears in
                    // hasmainreporttypelist. Repeating a name changes nothing, and an empty list
                    // yields SUCCESS with every section unset.
                    if (input.hasmainreporttypelist.Any(x => x.mainreporttype == "PTypeComplete"))
                    {
                        #region 产品型号完成情况
                        // The inner query sums good quantity per product and task and keeps the
                        // task's planned quantity once per group. A task with plan 100 and report
                        // rows of 30 and 20 therefore contributes plan 100 and good 50, not plan
                        // 200. The outer query totals per product and computes good*100/plan,
                        // using 1 as divisor when plan is 0. Only audited, undeleted last-process
                        // report rows inside the window count, and at most five rows return.
                        var sqlptype = @"select TOP 5 row_number() over(ORDER BY SUM(report.sumgoodbaseqty) DESC ) as rownumber, report.ptypeid,p.TypeID as typeid,p.PTypeCode ptypecode,p.PTypeName ptypename,p.Standard as standard,p.Type as type,p.Area as area,
                                                    dbo.FN_Aps_NumberClearZero(CAST(SUM(report.sumgoodbaseqty) AS VARCHAR(100))) as sumgoodbaseqty,dbo.FN_Aps_NumberClearZero(CAST(SUM(report.planbaseqty) AS VARCHAR(100))) as sumplanbaseqty,
                                                    dbo.FN_Aps_NumberClearZero(CAST(ROUND(SUM(report.sumgoodbaseqty)*100/ISNULL(NULLIF(SUM(report.planbaseqty),0),1),2)  AS VARCHAR(100))) as completeratio 
                                                    from 
                                                    (
	                                                    select rwb.ProductPTypeID as ptypeid,ti.PlanBaseQty as planbaseqty,SUM(rwb.GoodBaseQty) as sumgoodbaseqty
	                                                    from Aps_Bill_ReportWorkBillData rwb
	                                                    INNER JOIN Aps_Bill_TaskIndex ti ON rwb.TaskBillID=ti.BillID
	                                                    INNER JOIN Aps_Bill_WorkOrderProcessBody wopb ON ti.WorkOrderDetailID =wopb.DetailID
	                                                    where rwb.Deleted='0' AND wopb.LastProcess='1' AND rwb.BillAudit='1'
	                                                    AND  CONVERT(varchar(19), rwb.CreateTime,120)>=@reportworkbegintime 
                                                        AND  CONVERT(varchar(19), rwb.CreateTime,120)<=@reportworkendtime
	                                                    GROUP BY rwb.ProductPTypeID,ti.BillID,ti.PlanBaseQty
                                                    )report 
                                                    INNER JOIN Aps_Bas_PType p ON report.ptypeid=p.PTypeID
                                                    GROUP BY report.ptypeid,p.TypeID ,p.PTypeCode,p.PTypeName ,p.Standard,p.Type,p.Area ";
                        // The row is read into a DataTable and copied by column name, so each
                        // alias in the SQL must match the string used in the loop below, or the
                        // indexer throws.
                        DataTable dt = db.QueryDataTable(sqlptype, startandendtime);
                        // With no rows, the list stays unset instead of becoming an empty list;
                        // every section and paged report below behaves the same way.
                        if (dt.Rows.Count > 0)
                        {
                            List<GetDataReportMainReport_ptypecomplete> ptypecompletelist = new List<GetDataReportMainReport_ptypecomplete>();
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                GetDataReportMainReport_ptypecomplete go = new GetDataReportMainReport_ptypecomplete();
                                go.ptypeid = dt.Rows[i]["ptypeid"].ToString();
                                go.ptypecode = dt.Rows[i]["ptypecode"].ToString();
                                go.ptypename = dt.Rows[i]["ptypename"].ToString();
                                go.standard = dt.Rows[i]["standard"].ToString();
                                go.type = dt.Rows[i]["type"].ToString();
                                go.area = dt.Rows[i]["area"].ToString();
                                go.sumplanbaseqty = dt.Rows[i]["sumplanbaseqty"].ToString();
                                go.sumgoodbaseqty = dt.Rows[i]["sumgoodbaseqty"].ToString();
                                go.completeratio = dt.Rows[i]["completeratio"].ToString();
                                ptypecompletelist.Add(go);
                            }
                            data.ptypecompletelist = ptypecompletelist;
                        }
                        #endregion
                    }
                    if (input.hasmainreporttypelist.Any(x => x.mainreporttype == "ReportWorkRanking"))
                    {
                        #region 报工工作量排名

                        // Sums audited, undeleted good quantity per producing user inside the
                        // window, with both bounds included by BETWEEN. The join on LoginID drops
                        // reports by users who are deleted or stopped. The five largest totals
                        // come first, in descending order.
                        var sqlreportworkranking = @"SELECT TOP 5 ABRW.ProductionUserID AS userid,US.UserName AS username,US.RealName AS realname,dbo.FN_Aps_NumberClearZero(SUM(ABRW.GoodBaseQty)) sumgoodbaseqty FROM Aps_Bill_ReportWorkBillData ABRW 
                                            INNER JOIN dbo.Aps_Sys_User US ON ABRW.ProductionUserID = US.LoginID
                                            WHERE US.Deleted='0' AND US.IsStop='0' AND ABRW.BillAudit ='1' AND ABRW.Deleted='0' 
                                            AND CONVERT(varchar(19), ABRW.CreateTime,120) BETWEEN @reportworkbegintime  AND @reportworkendtime 
                                            GROUP BY ABRW.ProductionUserID,US.UserName,US.RealName
                                            ORDER BY  SUM(ABRW.GoodBaseQty) DESC";
                        // Values arrive already formatted by the SQL function, so each model field
                        // is filled with the string form of its column.
                        DataTable dt = db.QueryDataTable(sqlreportworkranking, startandendtime);
                        if (dt.Rows.Count > 0)
                        {
                            List<GetDataReportMainReport_reportworkranking> reportworkrankinglist = new List<GetDataReportMainReport_reportworkranking>();
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                GetDataReportMainReport_reportworkranking go = new GetDataReportMainReport_reportworkranking();
                                go.userid = dt.Rows[i]["userid"].ToString();
                                go.username = dt.Rows[i]["username"].ToString();
                                go.realname = dt.Rows[i]["realname"].ToString();
                                go.sumgoodbaseqty = dt.Rows[i]["sumgoodbaseqty"].ToString();
                                reportworkrankinglist.Add(go);
                            }
                            data.reportworkrankinglist = reportworkrankinglist;
                        }
                        #endregion
                    }
                    if (input.hasmainreporttypelist.Any(x => x.mainreporttype == "DefectsDistribution"))
                    {
                        #region 不良品项分布
                        // Groups defect quantities by defect item. It counts only defect rows
                        // whose report bill is audited and undeleted and whose defect item is
                        // active and undeleted. The window filters on the defect row's own
                        // CreateTime, not the report bill's. The five largest totals come first.
                        var sqldefectsdistribution = @"SELECT TOP 5 De.DefectsID as defectsid,De.DefectsCode as defectscode,De.DefectsName AS defectsname,dbo.FN_Aps_NumberClearZero(SUM(ABRD.DefectsBaseQty)) sumdefectsitembaseqty FROM Aps_Bill_ReportWorkBillDefects ABRD 
                                                            INNER JOIN dbo.Aps_Bas_Defects De ON ABRD.DefectsID = De.DefectsID
                                                            INNER JOIN  Aps_Bill_ReportWorkBillData rwb ON rwb.BillID=ABRD.BillID AND  rwb.Deleted='0' AND rwb.BillAudit='1' --过滤报工未审核和已删除的数据
															                LEFT JOIN Aps_Sys_User US ON   ABRD.ProductionUserID=US.LoginID
                                                            WHERE De.IsStop ='0' AND De.Deleted='0'  AND CONVERT(NVARCHAR(19),ABRD.CreateTime,120)  BETWEEN  @reportworkbegintime AND  @reportworkendtime
                                                            GROUP BY De.DefectsID,De.DefectsName,De.DefectsCode
                                                            ORDER BY SUM(ABRD.DefectsBaseQty) DESC";
                        DataTable dt = db.QueryDataTable(sqldefectsdistribution, startandendtime);
                        if (dt.Rows.Count > 0)
                        {
                            List<GetDataReportMainReport_defectsdistribution> defectsitemdistributionlist = new List<GetDataReportMainReport_defectsdistribution>();
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                // Each row becomes one defect-item entry; the list keeps the
                                // descending order the SQL produced.
                                GetDataReportMainReport_defectsdistribution go = new GetDataReportMainReport_defectsdistribution();
                                go.defectsid = dt.Rows[i]["defectsid"].ToString();
                                go.defectscode = dt.Rows[i]["defectscode"].ToString();
                                go.defectsname = dt.Rows[i]["defectsname"].ToString();
                                go.sumdefectsitembaseqty = dt.Rows[i]["sumdefectsitembaseqty"].ToString();
                                defectsitemdistributionlist.Add(go);
                            }
                            data.defectsitemdistributionlist = defectsitemdistributionlist;
                        }
                        #endregion
                    }
                    if (input.hasmainreporttypelist.Any(x => x.mainreporttype == "ProcessSchedule"))
                    {
                        #region 工序进度
                        // Unlike the other sections, this query has no time condition. It totals
                        // planned and good quantity and counts tasks per process over every
                        // undeleted task whose BillState is not '9'. The LEFT JOIN keeps processes
                        // missing from Aps_Bas_Process, which then return empty code and name.
                        var sqlprocessschedule = @"select TOP 5 task.TaskProcessID as processid,pro.ProcessCode as processcode,pro.ProcessName as processname,dbo.FN_Aps_NumberClearZero(CAST(SUM(task.PlanBaseQty) AS VARCHAR(100))) as sumplanbaseqty,dbo.FN_Aps_NumberClearZero(CAST(SUM(GoodBaseQty) AS VARCHAR(100))) as sumgoodbaseqty,COUNT(1) as sumtaskbillcount 
                                    from Aps_Bill_TaskIndex task
                                    LEFT JOIN Aps_Bas_Process pro ON task.TaskProcessID=pro.ProcessID 
                                    where task.Deleted='0' and task.BillState!='9'
                                    GROUP BY task.TaskProcessID,pro.ProcessCode ,pro.ProcessName
                                    ORDER BY SUM(task.PlanBaseQty) desc";
                        // The same two-bound parameter object is supplied as for the other
                        // sections, though this SQL names neither bound.
                        DataTable dt = db.QueryDataTable(sqlprocessschedule, startandendtime);
                        if (dt.Rows.Count > 0)
                        {
                            List<GetDataReportMainReport_processschedule> processschedulelist = new List<GetDataReportMainReport_processschedule>();
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                GetDataReportMainReport_processschedule go = new GetDataReportMainReport_processschedule();
                                go.processid = dt.Rows[i]["processid"].ToString();
                                go.processcode = dt.Rows[i]["processcode"].ToString();
                                go.processname = dt.Rows[i]["processname"].ToString();
                                go.sumplanbaseqty = dt.Rows[i]["sumplanbaseqty"].ToString();
                                go.sumgoodbaseqty = dt.Rows[i]["sumgoodbaseqty"].ToString();
                                go.sumtaskbillcount = dt.Rows[i]["sumtaskbillcount"].ToString();
                                processschedulelist.Add(go);
                            }
                            data.processschedulelist = processschedulelist;
                        }
                        #endregion
                    }

                }
                // SUCCESS is returned even when some or all requested sections found no rows; the
                // caller tells them apart by which lists are set.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", data);
            }
            catch (Exception e)
            {
                // Only the exception message is logged, and the same message goes back as the
                // ERROR text together with the partially filled model.
                Logger.Error("指尖工厂接口：GetDataReportMainReport ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, e.Message, "", data);
            }
        }

        /// <summary>
        /// 产品完成情况列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetPTypeCompleteReport()
        {
            // Created outside the try so the catch can still return it alongside the ERROR code.
            GetPTypeCompleteReportResModel data = new GetPTypeCompleteReportResModel();
            try
            {
                // A missing or non-numeric pagenum or pagesize in this model makes the int.Parse
                // calls below throw into the catch.
                GetPTypeCompleteReportReqModel input = JsonConvert.DeserializeObject<GetPTypeCompleteReportReqModel>(Param.ToString());
                #region 条件构建
                // sb collects conditions on the product master row, which go into the outer WHERE
                // after the join with Aps_Bas_PType. wherestr holds conditions on report rows,
                // which go inside the grouped subquery so rows are filtered before per-task
                // grouping.
                StringBuilder sb = new StringBuilder();
                string wherestr = string.Empty;
                string orderbystr = string.Empty;
                // Each bound is added only when supplied, so leaving out the begin or end opens
                // that side of the range. Here CreateTime is compared with the string parameter
                // directly, without the CONVERT used on the dashboard.
                if (!string.IsNullOrEmpty(input.reportworkbegintime))
                {
                    wherestr += " AND (@reportworkbegintime='' OR rwb.CreateTime>=@reportworkbegintime) ";
                }
                if (!string.IsNullOrEmpty(input.reportworkendtime))
                {
                    wherestr += " AND (@reportworkendtime='' OR rwb.CreateTime<=@reportworkendtime) ";
                }
                // A product filter narrows the report rows to one ProductPTypeID before grouping,
                // so the result holds at most that product.
                if (!string.IsNullOrEmpty(input.productptypeid))
                {
                    wherestr += " AND rwb.ProductPTypeID=@productptypeid ";
                }
                // Search is applied only when searchtype is "Default" or empty; any other
                // searchtype leaves search out even when searchvalue is set. parm wraps the value
                // in % on both sides, so it matches anywhere inside code, name or standard.
                if (!string.IsNullOrEmpty(input.searchvalue))
                {
                    switch (input.searchtype)
                    {
                        case "Default":
                        case "":
                            sb.Append(" AND ( p.PTypeCode LIKE @searchvalue or p.PTypeName LIKE @searchvalue or p.Standard LIKE @searchvalue ) ");
                            break;
                    }
                }

                // The ORDER BY text is always one of these literals; the request string only picks
                // among them and is never copied into the SQL. Each choice is a grouping column or
                // an aggregate, as ORDER BY over a GROUP BY requires.
                if (!string.IsNullOrEmpty(input.sortparam))
                {
                    switch (input.sortparam)
                    {
                        case "Default":
                            orderbystr = @" SUM(report.sumgoodbaseqty) ";
                            break;
                        case "ProductCode":
                            orderbystr = "p.PTypeCode";
                            break;
                        case "ProductName":
                            orderbystr = "p.PTypeName";
                            break;
                        case "Standard":
                            orderbystr = "p.Standard";
                            break;
                    }
                }
                else
                {
                    // With no sortparam the order falls back to total good quantity, the same as
                    // "Default".
                    orderbystr = @" SUM(report.sumgoodbaseqty) ";
                }
                // sorttype "0" sorts descending; any other value, including null, sorts ascending.
                // The clause goes inside ROW_NUMBER, so it decides which products fall on which
                // page.
                string strorderby = " order by  " + orderbystr + (input.sorttype == "0" ? " desc " : " asc");
                //分页查询
                int pageBegin = (int.Parse(input.pagenum) - 1) * int.Parse(input.pagesize) + 1;
                // Rows are numbered from 1, so page n of size s spans (n-1)*s+1 to n*s. For
                // example, pagenum 3 with pagesize 10 gives rows 21 to 30, and pagenum 1 gives
                // rows 1 to 10.
                int pageEnd = int.Parse(input.pagenum) * int.Parse(input.pagesize);
                // Carries every parameter the SQL may name, even those whose condition was not
                // appended. searchvalue becomes "%%" when no search text was given, which has no
                // effect because its condition is then absent.
                var parm = new
                {
                    reportworkbegintime = input.reportworkbegintime,
                    reportworkendtime = input.reportworkendtime,
                    productptypeid = input.productptypeid,
                    searchvalue = "%" + input.searchvalue + "%",
                    pageBegin = pageBegin,
                    pageEnd = pageEnd
                };
                #endregion
                // The connection is opened only after all parameters are built, so parse errors
                // above fail before any database work.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(input.dbname)))
                {
                    #region 产品完成情况
                    // Uses the same per-task grouping as the dashboard product section, adds
                    // defect totals and a task count per product (workbillcount), and suffixes
                    // completeratio with '%'. ROW_NUMBER runs over the whole filtered and grouped
                    // set before the outer WHERE picks the page. A page is therefore a slice of
                    // one global ordering, not a separate sort of the page rows.
                    var sqlptypecompletereport = @"SELECT rt.*  from (
		                                select row_number() over(" + strorderby + @") as rownumber,report.ptypeid,p.TypeID as typeid,p.PTypeCode ptypecode,p.PTypeName ptypename,p.Standard as standard,p.Type as type,p.Area as area,
                                        dbo.FN_Aps_NumberClearZero(CAST(SUM(report.PlanBaseQty) AS VARCHAR(100))) as sumplanbaseqty,
                                        dbo.FN_Aps_NumberClearZero(CAST(SUM(report.sumgoodbaseqty) AS VARCHAR(100))) as sumgoodbaseqty,
                                        dbo.FN_Aps_NumberClearZero(CAST(SUM(report.sumdefectsbaseqty) AS VARCHAR(100))) as sumdefectsbaseqty,
                                        dbo.FN_Aps_NumberClearZero(CAST(ROUND(SUM(report.sumgoodbaseqty)*100/ISNULL(NULLIF(SUM(report.PlanBaseQty),0),1),2)  AS VARCHAR(100)))+'%' as completeratio,
                                        COUNT(report.BillID) as workbillcount
                                        from 
                                        (
	                                        select  rwb.ProductPTypeID as ptypeid,SUM(rwb.GoodBaseQty)  as sumgoodbaseqty,SUM(rwb.DefectsBaseQty)  as sumdefectsbaseqty,ti.PlanBaseQty,ti.BillID
	                                        from Aps_Bill_ReportWorkBillData rwb
	                                        INNER JOIN Aps_Bill_TaskIndex ti ON rwb.TaskBillID=ti.BillID
	                                        INNER JOIN Aps_Bill_WorkOrderProcessBody wopb ON ti.WorkOrderDetailID =wopb.DetailID
	                                        where rwb.Deleted='0' AND wopb.LastProcess='1' AND rwb.BillAudit='1'
	                                        " + wherestr + @"
	                                        GROUP BY rwb.ProductPTypeID,ti.BillID,ti.PlanBaseQty
                                        )report
                                        INNER JOIN Aps_Bas_PType p ON report.ptypeid=p.PTypeID
                                        WHERE 1=1 " + sb + @"     
                                        GROUP BY report.ptypeid,p.TypeID ,p.PTypeCode ,p.PTypeName ,p.Standard ,p.Type,p.Area
	                                ) rt
                                where rt.rownumber  BETWEEN @pageBegin AND @pageEnd 
                                    ";
                    // parm supplies the bounds, product id, search pattern and page range named in
                    // the SQL; the sort and filter text are already part of the string.
                    DataTable dt = db.QueryDataTable(sqlptypecompletereport, parm);
                    if (dt.Rows.Count > 0)
                    {
                        List<GetPTypeCompleteReport_ptypecomplete> ptypecompletelist = new List<GetPTypeCompleteReport_ptypecomplete>();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Column names read here, including workbillcount and typeid, must
                            // match the aliases in the query above.
                            GetPTypeCompleteReport_ptypecomplete go = new GetPTypeCompleteReport_ptypecomplete();
                            go.ptypeid = dt.Rows[i]["ptypeid"].ToString();
                            go.typeid = dt.Rows[i]["typeid"].ToString();
                            go.ptypecode = dt.Rows[i]["ptypecode"].ToString();
                            go.ptypename = dt.Rows[i]["ptypename"].ToString();
                            go.standard = dt.Rows[i]["standard"].ToString();
                            go.type = dt.Rows[i]["type"].ToString();
                            go.area = dt.Rows[i]["area"].ToString();
                            go.sumplanbaseqty = dt.Rows[i]["sumplanbaseqty"].ToString();
                            go.sumgoodbaseqty = dt.Rows[i]["sumgoodbaseqty"].ToString();
                            go.sumdefectsbaseqty = dt.Rows[i]["sumdefectsbaseqty"].ToString();
                            go.completeratio = dt.Rows[i]["completeratio"].ToString();
                            go.workbillcount = dt.Rows[i]["workbillcount"].ToString();
                            ptypecompletelist.Add(go);
                        }
                        data.ptypecompletelist = ptypecompletelist;
                    }
                    #endregion
                }
                // SUCCESS with no list means the page range held no rows, for example a pagenum
                // past the last page.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", data);
            }
            catch (Exception e)
            {
                // Logs the message under this method's name and returns the empty or partly built
                // model with the ERROR code.
                Logger.Error("指尖工厂接口：GetPTypeCompleteReport ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, e.Message, "", data);
            }
        }
        
        /// <summary>
        /// 报工工作量日报表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetReportWorkRanking()
        {
            // Created outside the try so the catch can return it.
            GetReportWorkRankingResModel data = new GetReportWorkRankingResModel();
            try
            {
                // Parsed as this report's own request model, which also carries user and process
                // filters.
                GetReportWorkRankingReqModel input = JsonConvert.DeserializeObject<GetReportWorkRankingReqModel>(Param.ToString());
                #region 条件构建
                // All filters here, search included, go into one WHERE fragment inside the grouped
                // query, because the user, process and product tables are all joined there.
                string wherestr = string.Empty;
                string orderbystr = string.Empty;
                if (!string.IsNullOrEmpty(input.reportworkbegintime))
                {
                    wherestr += " AND (@reportworkbegintime='' OR rwb.CreateTime>=@reportworkbegintime) ";
                }
                if (!string.IsNullOrEmpty(input.reportworkendtime))
                {
                    wherestr += " AND (@reportworkendtime='' OR rwb.CreateTime<=@reportworkendtime) ";
                }
                // The product, user and process filters each compare one report column for
                // equality and stack with AND, so any combination narrows the result further.
                if (!string.IsNullOrEmpty(input.productptypeid))
                {
                    wherestr += " AND rwb.ProductPTypeID=@productptypeid ";
                }
                if (!string.IsNullOrEmpty(input.productionuserid))
                {
                    wherestr += " AND rwb.ProductionUserID=@productionuserid ";
                }
                if (!string.IsNullOrEmpty(input.processid))
                {
                    wherestr += " AND rwb.TaskProcessID=@processid ";
                }
                // Search matches the user's real name, user name or mobile, and applies only for
                // searchtype "Default" or empty.
                if (!string.IsNullOrEmpty(input.searchvalue))
                {
                    switch (input.searchtype)
                    {
                        case "Default":
                        case "":
                            wherestr += " AND( us.realname LIKE @searchvalue or us.username LIKE @searchvalue or us.mobile LIKE @searchvalue )  ";
                            break;
                    }
                }

                // Options include user, process and product columns. All are grouping columns of
                // the query below, so each can order the windowed numbering.
                if (!string.IsNullOrEmpty(input.sortparam))
                {
                    switch (input.sortparam)
                    {
                        case "Default":
                            orderbystr = "SUM(rwb.GoodBaseQty) ";
                            break;
                        case "ProductionUserName":
                            orderbystr = "us.username ";
                            break;
                        case "ProcessName":
                            orderbystr = "pro.processname ";
                            break;
                        case "ProductCode":
                            orderbystr = "p.PTypeCode";
                            break;
                        case "ProductName":
                            orderbystr = "p.PTypeName";
                            break;
                        case "Standard":
                            orderbystr = "p.Standard";
                            break;
                    }
                }
                else
                {
                    // Without sortparam the rows are numbered by total good quantity, as with
                    // "Default".
                    orderbystr = @" SUM(rwb.GoodBaseQty) ";
                }
                // "0" gives descending order and anything else ascending; this clause fixes the
                // row numbers used for paging.
                string strorderby = " order by  " + orderbystr + (input.sorttype == "0" ? " desc " : " asc");
                //分页查询
                int pageBegin = (int.Parse(input.pagenum) - 1) * int.Parse(input.pagesize) + 1;
                // Page n of size s covers rows (n-1)*s+1 to n*s; pagenum 2 with pagesize 20 gives
                // rows 21 to 40.
                int pageEnd = int.Parse(input.pagenum) * int.Parse(input.pagesize);
                // Includes the user and process ids so their conditions, when appended, have
                // matching parameters.
                var parm = new
                {
                    reportworkbegintime = input.reportworkbegintime,
                    reportworkendtime = input.reportworkendtime,
                    productptypeid = input.productptypeid,
                    productionuserid = input.productionuserid,
                    processid = input.processid,
                    searchvalue = "%" + input.searchvalue + "%",
                    pageBegin = pageBegin,
                    pageEnd = pageEnd
                };
                #endregion
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(input.dbname)))
                {
                    #region 生产员工工作量日报表
                    // The inner query groups audited, undeleted report rows by user, process and
                    // product, so a user appears once per process-product pair, and sumbaseqty is
                    // good plus defective. The outer query gives both as percentages of that
                    // total: 80 good and 20 defective give 80.00 and 20.00 before
                    // FN_Aps_NumberClearZero and the '%' suffix, and a zero total uses 1 as
                    // divisor. Inner joins to task, process body, product, undeleted user and
                    // process drop report rows lacking any of them.
                    var sqlreportwork = @"SELECT rownumber,userid,username,realname,processid,processcode,processname,productptypeid,typeid, productptypecode,productptypename,standard,type,area,
	                                dbo.FN_Aps_NumberClearZero(CAST(ROUND(sumgoodbaseqty*100/ISNULL(NULLIF(sumbaseqty,0),1),2)  AS VARCHAR(100)))+'%' as goodratio ,
	                                dbo.FN_Aps_NumberClearZero(CAST(ROUND(sumdefectsbaseqty*100/ISNULL(NULLIF(sumbaseqty,0),1),2)  AS VARCHAR(100)))+'%' as defectsratio,
									dbo.FN_Aps_NumberClearZero(sumgoodbaseqty) as sumgoodbaseqty,
									dbo.FN_Aps_NumberClearZero(sumdefectsbaseqty) as sumdefectsbaseqty,
		                            dbo.FN_Aps_NumberClearZero(sumbaseqty) as sumbaseqty 
	                                from (
		                                select  row_number() over(" + strorderby + @") as rownumber,rwb.ProductionUserID as userid,us.username,us.realname,
		                                rwb.TaskProcessID as processid,pro.processcode,pro.processname,
		                                rwb.ProductPTypeID as productptypeid,p.TypeID as typeid,p.PTypeCode productptypecode,p.PTypeName productptypename,p.Standard as standard,p.Type as type,p.Area as area,
		                                SUM(rwb.GoodBaseQty)  as sumgoodbaseqty,SUM(rwb.DefectsBaseQty)  as sumdefectsbaseqty,
		                                (SUM(rwb.GoodBaseQty)+SUM(rwb.DefectsBaseQty))  as sumbaseqty
		                                from Aps_Bill_ReportWorkBillData rwb
		                                INNER JOIN Aps_Bill_TaskIndex ti ON rwb.TaskBillID=ti.BillID
		                                INNER JOIN Aps_Bill_WorkOrderProcessBody wopb ON ti.WorkOrderDetailID =wopb.DetailID
		                                INNER JOIN Aps_Bas_PType p ON rwb.ProductPTypeID=p.PTypeID
		                                INNER JOIN Aps_Sys_User us ON rwb.ProductionUserID=us.LoginID AND us.Deleted='0'
		                                INNER JOIN Aps_Bas_Process pro ON rwb.TaskProcessID=pro.ProcessID
		                                where rwb.Deleted='0'  AND rwb.BillAudit='1'
		                                " + wherestr + @"
		                                GROUP BY rwb.ProductionUserID,rwb.TaskProcessID,rwb.ProductPTypeID,us.username,us.realname,pro.processcode,pro.processname,p.TypeID ,p.PTypeCode ,p.PTypeName ,p.Standard ,p.Type,p.Area
                                ) report
                                where report.rownumber  BETWEEN @pageBegin AND @pageEnd
                                    ";
                    // The filters and sort are already in the SQL text; parm binds only the values
                    // those fragments name.
                    DataTable dt = db.QueryDataTable(sqlreportwork, parm);
                    if (dt.Rows.Count > 0)
                    {
                        List<GetReportWorkRanking_reportworkranking> reportworkrankinglist = new List<GetReportWorkRanking_reportworkranking>();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Each row is one user-process-product combination with its totals and
                            // two ratios, copied as strings.
                            GetReportWorkRanking_reportworkranking go = new GetReportWorkRanking_reportworkranking();
                            go.userid = dt.Rows[i]["userid"].ToString();
                            go.username = dt.Rows[i]["username"].ToString();
                            go.realname = dt.Rows[i]["realname"].ToString();
                            go.processid = dt.Rows[i]["processid"].ToString();
                            go.processcode = dt.Rows[i]["processcode"].ToString();
                            go.processname = dt.Rows[i]["processname"].ToString();
                            go.productptypeid = dt.Rows[i]["productptypeid"].ToString();
                            go.productptypecode = dt.Rows[i]["productptypecode"].ToString();
                            go.productptypename = dt.Rows[i]["productptypename"].ToString();
                            go.standard = dt.Rows[i]["standard"].ToString();
                            go.type = dt.Rows[i]["type"].ToString();
                            go.area = dt.Rows[i]["area"].ToString();
                            go.sumgoodbaseqty = dt.Rows[i]["sumgoodbaseqty"].ToString();
                            go.sumdefectsbaseqty = dt.Rows[i]["sumdefectsbaseqty"].ToString();
                            go.sumbaseqty = dt.Rows[i]["sumbaseqty"].ToString();
                            go.goodratio = dt.Rows[i]["goodratio"].ToString();
                            go.defectsratio = dt.Rows[i]["defectsratio"].ToString();                            
                            reportworkrankinglist.Add(go);
                        }
                        data.reportworkrankinglist = reportworkrankinglist;
                    }
                    #endregion
                }
                // SUCCESS is returned whether or not the page held rows; an unset list means no
                // rows.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", data);
            }
            catch (Exception e)
            {
                // Only the message is logged; the same text becomes the ERROR result's message.
                Logger.Error("指尖工厂接口：GetReportWorkRanking ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, e.Message, "", data);
            }
        }
        /// <summary>
        /// 不良品项分布
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetDefectsDistributionReport()
        {
            // Created before the try so the catch can return it.
            GetDefectsDistributionReportResModel data = new GetDefectsDistributionReportResModel();
            try
            {
                // Parsed as this report's model, which holds the defect and process id lists used
                // for IN filters.
                GetDefectsDistributionReportReqModel input = JsonConvert.DeserializeObject<GetDefectsDistributionReportReqModel>(Param.ToString());
                #region 条件构建
                string wherestr = string.Empty;
                string orderbystr = string.Empty;
                // Time bounds filter the report bill's CreateTime and are added only when
                // supplied, leaving that side open otherwise.
                if (!string.IsNullOrEmpty(input.reportworkbegintime))
                {
                    wherestr += " AND (@reportworkbegintime='' OR rwb.CreateTime>=@reportworkbegintime) ";
                }
                if (!string.IsNullOrEmpty(input.reportworkendtime))
                {
                    wherestr += " AND (@reportworkendtime='' OR rwb.CreateTime<=@reportworkendtime) ";
                }
                // Each list filter applies only when the list is non-null and non-empty; the list
                // object itself is passed as the @defectsids parameter of the IN clause.
                if (input.defectsids != null && input.defectsids.Count > 0)
                {
                    wherestr += " AND rwbd.DefectsID IN (@defectsids)";
                }
                if (input.processids != null && input.processids.Count > 0)
                {
                    wherestr += " AND rwb.TaskProcessID IN (@processids)";
                }
                // Search matches defect code or name and process code or name, and only for
                // searchtype "Default" or empty.
                if (!string.IsNullOrEmpty(input.searchvalue))
                {
                    switch (input.searchtype)
                    {
                        case "Default":
                        case "":
                            wherestr += " AND( df.defectscode LIKE @searchvalue or df.defectsname LIKE @searchvalue or pro.processcode LIKE @searchvalue or pro.processname LIKE @searchvalue) ";
                            break;
                    }
                }

                // "Default" orders by the report bills' good quantity, not by defect quantity; the
                // other options order by defect name or process name.
                if (!string.IsNullOrEmpty(input.sortparam))
                {
                    switch (input.sortparam)
                    {
                        case "Default":
                            orderbystr = "SUM(rwb.GoodBaseQty) ";
                            break;
                        case "DefectsName":
                            orderbystr = "df.defectsname ";
                            break;
                        case "ProcessName":
                            orderbystr = "pro.processname ";
                            break;
                    }
                }
                else
                {
                    orderbystr = @" SUM(rwb.GoodBaseQty) ";
                }
                // Descending only for sorttype "0"; the clause numbers the defect-process groups
                // for paging.
                string strorderby = " order by  " + orderbystr + (input.sorttype == "0" ? " desc " : " asc");
                //分页查询
                int pageBegin = (int.Parse(input.pagenum) - 1) * int.Parse(input.pagesize) + 1;
                // Page n of size s spans rows (n-1)*s+1 to n*s.
                int pageEnd = int.Parse(input.pagenum) * int.Parse(input.pagesize);
                // Both id lists are bound whether or not their conditions were appended.
                var parm = new
                {
                    reportworkbegintime = input.reportworkbegintime,
                    reportworkendtime = input.reportworkendtime,
                    processids = input.processids,
                    defectsids = input.defectsids,
                    searchvalue = "%" + input.searchvalue + "%",
                    pageBegin = pageBegin,
                    pageEnd = pageEnd
                };
                #endregion
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(input.dbname)))
                {
                    #region 不良品项分布
                    // The inner query starts from defect rows and joins each row's report bill, so
                    // a bill's good and defect quantities enter a group once per matching defect
                    // row. sumdefectsitembaseqty sums the defect rows' own quantities, and groups
                    // are per defect item and process. The outer query shows each total as a share
                    // of sumbaseqty (good plus defects): good 95, defects 5 and item 3 give 95.00,
                    // 5.00 and 3.00, with divisor 1 when the total is zero.
                    var sqldefectsdistribution = @"SELECT rownumber, defectsid,defectscode,defectsname,processid,processcode,processname,
		                                dbo.FN_Aps_NumberClearZero(CAST(sumgoodbaseqty AS VARCHAR(100))) as sumgoodbaseqty,
		                                dbo.FN_Aps_NumberClearZero(CAST(sumdefectsbaseqty AS VARCHAR(100))) as sumdefectsbaseqty,
		                                dbo.FN_Aps_NumberClearZero(CAST(sumdefectsitembaseqty AS VARCHAR(100))) as sumdefectsitembaseqty,
		                                dbo.FN_Aps_NumberClearZero(CAST(sumbaseqty AS VARCHAR(100))) as sumbaseqty,
	                                    dbo.FN_Aps_NumberClearZero(CAST(ROUND(report.sumgoodbaseqty*100/ISNULL(NULLIF(report.sumbaseqty,0),1),2)  AS VARCHAR(100)))+'%' as goodratio ,
	                                    dbo.FN_Aps_NumberClearZero(CAST(ROUND(report.sumdefectsbaseqty*100/ISNULL(NULLIF(report.sumbaseqty,0),1),2)  AS VARCHAR(100)))+'%' as defectsratio, 
	                                    dbo.FN_Aps_NumberClearZero(CAST(ROUND(report.sumdefectsitembaseqty*100/ISNULL(NULLIF(report.sumbaseqty,0),1),2)  AS VARCHAR(100)))+'%' as defectsitemratio  
	                                    from (
		                                    select  row_number() over( " + strorderby + @") as rownumber,rwbd.DefectsID as	defectsid,df.defectscode,df.defectsname,
		                                            rwb.TaskProcessID as processid,pro.processcode,pro.processname,
		                                            SUM(rwb.GoodBaseQty)  as sumgoodbaseqty,
			                                        SUM(rwb.DefectsBaseQty) as sumdefectsbaseqty,
			                                        SUM(rwbd.DefectsBaseQty)  as sumdefectsitembaseqty,
		                                            (SUM(rwb.GoodBaseQty)+SUM(rwb.DefectsBaseQty))  as sumbaseqty
		                                            from Aps_Bill_ReportWorkBillDefects rwbd
		                                            INNER JOIN  Aps_Bill_ReportWorkBillData rwb ON rwb.BillID=rwbd.BillID
		                                            INNER JOIN Aps_Bas_Defects df ON rwbd.DefectsID=df.DefectsID

		                                            INNER JOIN Aps_Bill_TaskIndex ti ON rwb.TaskBillID=ti.BillID
		                                            INNER JOIN Aps_Bill_WorkOrderProcessBody wopb ON ti.WorkOrderDetailID =wopb.DetailID
		                                            INNER JOIN Aps_Bas_Process pro ON rwb.TaskProcessID=pro.ProcessID
		                                            where rwb.Deleted='0' AND rwb.BillAudit='1' " + wherestr + @"
		                                    GROUP BY rwbd.DefectsID,df.defectscode,df.defectsname,rwb.TaskProcessID,pro.processcode,pro.processname
                                        ) report
                                        where report.rownumber  BETWEEN @pageBegin AND @pageEnd  ";
                    // Executed with the built parameters; any SQL or conversion error goes to the
                    // catch below.
                    DataTable dt = db.QueryDataTable(sqldefectsdistribution, parm);
                    if (dt.Rows.Count > 0)
                    {
                        List<GetDefectsDistributionReport_defectsdistribution> defectsdistributionlist = new List<GetDefectsDistributionReport_defectsdistribution>();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Each row is one defect item within one process, with three
                            // quantities, their total and three percentage strings.
                            GetDefectsDistributionReport_defectsdistribution go = new GetDefectsDistributionReport_defectsdistribution();
                            go.defectsid = dt.Rows[i]["defectsid"].ToString();
                            go.defectscode = dt.Rows[i]["defectscode"].ToString();
                            go.defectsname = dt.Rows[i]["defectsname"].ToString();
                            go.processid = dt.Rows[i]["processid"].ToString();
                            go.processcode = dt.Rows[i]["processcode"].ToString();
                            go.processname = dt.Rows[i]["processname"].ToString();
                            go.sumbaseqty = dt.Rows[i]["sumbaseqty"].ToString();
                            go.sumgoodbaseqty = dt.Rows[i]["sumgoodbaseqty"].ToString();
                            go.sumdefectsbaseqty = dt.Rows[i]["sumdefectsbaseqty"].ToString();
                            go.sumdefectsitembaseqty = dt.Rows[i]["sumdefectsitembaseqty"].ToString();
                            go.goodratio = dt.Rows[i]["goodratio"].ToString();
                            go.defectsratio = dt.Rows[i]["defectsratio"].ToString();
                            go.defectsitemratio = dt.Rows[i]["defectsitemratio"].ToString();                            
                            defectsdistributionlist.Add(go);
                        }
                        data.defectsdistributionlist = defectsdistributionlist;
                    }
                    #endregion
                }
                // SUCCESS even for an empty page; the list is then left unset.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", data);
            }
            catch (Exception e)
            {
                // Logs and returns the ERROR code with the message and the model built so far.
                Logger.Error("指尖工厂接口：GetDefectsDistributionReport ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, e.Message, "", data);
            }
        }
        /// <summary>
        /// 工序进度
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetProcessScheduleReport()
        {
            // Created outside the try so the catch can return it.
            GetProcessScheduleReportResModel data = new GetProcessScheduleReportResModel();
            try
            {
                // Parsed as this report's model; it carries a process id and a task state name but
                // no time bounds.
                GetProcessScheduleReportReqModel input = JsonConvert.DeserializeObject<GetProcessScheduleReportReqModel>(Param.ToString());
                #region 条件构建
                string wherestr = string.Empty;
                string orderbystr = string.Empty;
                // This report reads Aps_Bill_TaskIndex only, so the process filter applies to the
                // task row itself, and there are no report-bill or time conditions.
                if (!string.IsNullOrEmpty(input.processid))
                {
                    wherestr += " AND task.TaskProcessID=@processid ";
                }
                // Maps the state name to its stored code, and binds that code as @billstate
                // instead of writing it into the SQL text.
                string billstate = string.Empty;
                if (!string.IsNullOrEmpty(input.billstate))
                {
                    switch (input.billstate)
                    {
                        case "NotStarted":
                            billstate = "0";
                            break;
                        case "Running":
                            billstate = "1";
                            break;
                        case "Finished":
                            billstate = "9";
                            break;
                        case "Canceled":
                            billstate = "10";
                            break;
                    }
                    // "All" excludes state '9' (Finished) instead of matching one state. Any other
                    // non-empty value filters on @billstate, which stays empty for names not
                    // listed above. When billstate is omitted, no state condition is added, so
                    // finished tasks are included.
                    if (input.billstate != "All")
                    {
                        wherestr += " AND task.BillState=@billstate";
                    }
                    else
                    {
                        wherestr += " AND task.BillState !='9'";
                    }
                }
                // Search matches process code or name, and only for searchtype "Default" or empty.
                if (!string.IsNullOrEmpty(input.searchvalue))
                {
                    switch (input.searchtype)
                    {
                        case "Default":
                        case "":
                            wherestr += " AND(  pro.processcode LIKE @searchvalue or pro.processname LIKE @searchvalue) ";
                            break;
                    }
                }
                // "Default" and "SumplanBaseQty" both order by total planned quantity; the others
                // order by process code, process name or task count.
                if (!string.IsNullOrEmpty(input.sortparam))
                {
                    switch (input.sortparam)
                    {
                        case "Default":
                            orderbystr = @" SUM(task.PlanBaseQty) ";
                            break;
                        case "ProcessCode":
                            orderbystr = "pro.processcode ";
                            break;
                        case "ProcessName":
                            orderbystr = "pro.processname ";
                            break;
                        case "SumplanBaseQty":
                            orderbystr = "SUM(task.PlanBaseQty) ";
                            break;
                        case "SumTaskBillCount":
                            // COUNT(task.SysID) is the same expression as the sumtaskbillcount
                            // column, so this orders processes by how many tasks they have.
                            orderbystr = "COUNT(task.SysID) ";
                            break;
                    }
                }
                else
                {
                    // Without sortparam, processes are numbered by total planned quantity.
                    orderbystr = @" SUM(task.PlanBaseQty) ";
                }
                // Descending only for sorttype "0"; the clause sets the row numbers that paging
                // selects on.
                string strorderby = " order by  " + orderbystr + (input.sorttype == "0" ? " desc " : " asc");
                //分页查询
                int pageBegin = (int.Parse(input.pagenum) - 1) * int.Parse(input.pagesize) + 1;
                // Page n of size s spans rows (n-1)*s+1 to n*s; pagenum 1 with pagesize 15 gives
                // rows 1 to 15.
                int pageEnd = int.Parse(input.pagenum) * int.Parse(input.pagesize);
                // Binds the mapped state code, not the name sent in the request.
                var parm = new
                {
                    processid = input.processid,
                    billstate = billstate,
                    searchvalue = "%" + input.searchvalue + "%",
                    pageBegin = pageBegin,
                    pageEnd = pageEnd
                };
                #endregion
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(input.dbname)))
                {
                    #region 工序进度
                    // Groups undeleted tasks by process, sums planned, good and defective quantity
                    // straight from the task rows, and counts tasks. The inner join drops tasks
                    // whose process is missing from Aps_Bas_Process. The outer SELECT returns
                    // every inner column, rownumber included, for the requested page.
                    var sqlprocessschedule = @"SELECT report.* from
								(
									select  row_number() over(" + strorderby + @") as rownumber,task.TaskProcessID as processid,pro.processcode,pro.processname,
									dbo.FN_Aps_NumberClearZero(CAST(SUM(task.PlanBaseQty) AS VARCHAR(100))) as sumplanbaseqty,dbo.FN_Aps_NumberClearZero(CAST(SUM(task.GoodBaseQty) AS VARCHAR(100))) as sumgoodbaseqty,dbo.FN_Aps_NumberClearZero(CAST(SUM(task.DefectsBaseQty) AS VARCHAR(100))) as sumdefectsbaseqty,count(task.SysID) as sumtaskbillcount
									from Aps_Bill_TaskIndex task 
									INNER JOIN Aps_Bas_Process pro ON task.TaskProcessID=pro.ProcessID
									where task.Deleted='0' 
									" + wherestr + @"
									GROUP BY task.TaskProcessID,pro.processcode,pro.processname
								)report
								 where report.rownumber  BETWEEN @pageBegin AND @pageEnd  ";
                    // The state, process and search filters, when present, are already in the SQL
                    // text; parm binds their values and the page range.
                    DataTable dt = db.QueryDataTable(sqlprocessschedule, parm);
                    if (dt.Rows.Count > 0)
                    {
                        List<GetProcessScheduleReport_processschedule> processschedulelist = new List<GetProcessScheduleReport_processschedule>();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Each row is one process with formatted quantity totals and its task
                            // count.
                            GetProcessScheduleReport_processschedule go = new GetProcessScheduleReport_processschedule();
                            go.processid = dt.Rows[i]["processid"].ToString();
                            go.processcode = dt.Rows[i]["processcode"].ToString();
                            go.processname = dt.Rows[i]["processname"].ToString();
                            go.sumplanbaseqty = dt.Rows[i]["sumplanbaseqty"].ToString();
                            go.sumgoodbaseqty = dt.Rows[i]["sumgoodbaseqty"].ToString();
                            go.sumdefectsbaseqty = dt.Rows[i]["sumdefectsbaseqty"].ToString();
                            go.sumtaskbillcount = dt.Rows[i]["sumtaskbillcount"].ToString();
                            processschedulelist.Add(go);
                        }
                        data.processschedulelist = processschedulelist;
                    }                    
                    #endregion
                }
                // SUCCESS even when no process falls on the page; the list is then left unset.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", data);
            }
            catch (Exception e)
            {
                Logger.Error("指尖工厂接口：GetProcessScheduleReport ,错误内容:" + e.Message);
                // Returns the model with the ERROR code; the list is unset unless the failure came
                // after the copy loop finished.
                return new ExecuteResult(ResCodeEnum.ERROR, e.Message, "", data);
            }
        }
    }
}
