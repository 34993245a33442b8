/*
 * Exports a per-worker salary summary to an Excel file and returns a link to it. It also declares
 * plain data-holder classes for permission lists and production-board results, which carry no
 * logic. ExportSalarySumExcel parses the JSON request and turns each supplied filter into a
 * parameterized clause. It then picks one of four grouping queries by DimSumVal and runs it
 * against the database named by ZTDBName. It reads a server URL prefix from the same connection
 * and reshapes each result row into an object keyed by the requested columns. Finally it hands the
 * header names and rows to NpoiHelper and returns the prefix joined to the generated file path.
 */
using Carpa;
using Carpa.Web;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 导出工资汇总
        /// </summary>
        /// <returns></returns>
        public ExecuteResult ExportSalarySumExcel()
        {
            // Every step sits inside this try, including parsing, building the query, database
            // access and file generation. Any exception therefore becomes a logged ERROR result
            // instead of propagating to the caller.
            try
            {
                // Param.ToString() is parsed as JSON into the export model, which holds the
                // filters, the grouping mode, the database name and the ordered column list.
                // Malformed JSON throws here and lands in the catch branch.
                WebSalarySumListExportModel Input = JsonConvert.DeserializeObject<WebSalarySumListExportModel>(Param.ToString());

                // This two-slot array is only a placeholder; it is replaced wholesale by the table
                // array that ExecuteProcedureEx returns further down.
                DataTable[] ex = new DataTable[2];
                // Starts as an empty table so that, if the query returns no tables, the row loop
                // below simply runs zero times and an export with only headers is produced.
                DataTable dt = new DataTable();

                // Collects extra filter clauses, each beginning with " AND ", so they can be
                // appended directly after the fixed RWB.Deleted='0' condition in whichever query
                // is chosen.
                string _where = string.Empty;
                // Stays empty until one of the DimSumVal branches assigns a query.
                string sql = string.Empty;
                // Accumulates the comma-separated placeholder list for the worker IN filter.
                string _PUS = string.Empty;
                Dictionary<string, object> _params = new Dictionary<string, object>();

                //如果人员不为空
                if (Input.ProductionUserID.Count > 0)
                {
                    // A null ProductionUserID list throws on the Count check above and ends in the
                    // catch branch; an empty list adds no worker filter, so all workers are
                    // included.
                    for (int i = 0; i < Input.ProductionUserID.Count; i++)
                    {
                        // The loop index makes every placeholder name unique, so any number of
                        // workers can be bound without name clashes.
                        _PUS += "@ProductionUserID" + i + ",";
                        // The dictionary key is the placeholder name without its @ prefix; every
                        // filter below follows the same convention.
                        _params.Add("ProductionUserID" + i, Input.ProductionUserID[i]);
                    }
                    // Removes the trailing comma left by the loop. For three workers the text goes
                    // from "@ProductionUserID0,@ProductionUserID1,@ProductionUserID2," to the same
                    // list without the final comma.
                    _PUS = _PUS.TrimEnd(',');
                    // With the three-worker example the clause becomes " AND RWB.ProductionUserID
                    // IN (@ProductionUserID0,@ProductionUserID1,@ProductionUserID2)", so values
                    // travel only as parameters.
                    _where += " AND RWB.ProductionUserID IN (" + _PUS + ")";
                }

                //开始时间1
                if (!string.IsNullOrEmpty(Input.ReportWorkBeginTimeBegin))
                {
                    // CONVERT(date, ...) drops the time of day, so the comparison works on whole
                    // days. A record stamped late on the boundary day still passes the inclusive
                    // >= and <= bounds.
                    _where += " AND CONVERT(date, RWB.ReportWorkBeginTime)>=@ReportWorkBeginTimeBegin ";
                    // The request string is bound as-is; turning it into a date is left to the
                    // database comparison.
                    _params.Add("ReportWorkBeginTimeBegin", Input.ReportWorkBeginTimeBegin);
                }
                //开始时间2
                if (!string.IsNullOrEmpty(Input.ReportWorkBeginTimeEnd))
                {
                    // The lower and upper bounds are independent: either can be supplied alone,
                    // giving an open-ended range, and supplying both gives an inclusive range.
                    _where += " AND CONVERT(date, RWB.ReportWorkBeginTime) <=@ReportWorkBeginTimeEnd ";
                    _params.Add("ReportWorkBeginTimeEnd", Input.ReportWorkBeginTimeEnd);
                }
                //结束时间1
                if (!string.IsNullOrEmpty(Input.ReportWorkEndTimeBegin))
                {
                    // Filters on the report end time with the same whole-day, inclusive semantics
                    // as the begin-time pair.
                    _where += " AND CONVERT(date, RWB.ReportWorkEndTime) >= @ReportWorkEndTimeBegin ";
                    // Bound under its own name, so it cannot collide with the begin-time
                    // parameters even when all four time bounds are supplied.
                    _params.Add("ReportWorkEndTimeBegin", Input.ReportWorkEndTimeBegin);
                }
                //结束时间2
                if (!string.IsNullOrEmpty(Input.ReportWorkEndTimeEnd))
                {
                    // Inclusive upper bound on the report end day.
                    _where += " AND CONVERT(date, RWB.ReportWorkEndTime) <= @ReportWorkEndTimeEnd ";
                    _params.Add("ReportWorkEndTimeEnd", Input.ReportWorkEndTimeEnd);
                }

                //创建时间1
                if (!string.IsNullOrEmpty(Input.ReportWorkCreateTimeBegin))
                {
                    // Filters by the record's creation day. A NULL CreateTime never satisfies the
                    // comparison in SQL, so such records drop out whenever this bound is set.
                    _where += " AND CONVERT(date, RWB.CreateTime) >= @ReportWorkCreateTimeBegin ";
                    _params.Add("ReportWorkCreateTimeBegin", Input.ReportWorkCreateTimeBegin);
                }
                //创建时间2
                if (!string.IsNullOrEmpty(Input.ReportWorkCreateTimeEnd))
                {
                    // Inclusive upper bound on the creation day.
                    _where += " AND CONVERT(date, RWB.CreateTime) <= @ReportWorkCreateTimeEnd ";
                    _params.Add("ReportWorkCreateTimeEnd", Input.ReportWorkCreateTimeEnd);
                }

                //审核时间1
                if (!string.IsNullOrEmpty(Input.AuditTimeBegin))
                {
                    // Rows with a NULL AuditTime fail this comparison in SQL, so setting either
                    // audit-time bound in effect limits the export to records that carry an audit
                    // time.
                    _where += " AND CONVERT(date, RWB.AuditTime) >= @AuditTimeBegin ";
                    _params.Add("AuditTimeBegin", Input.AuditTimeBegin);
                }
                //审核时间2
                if (!string.IsNullOrEmpty(Input.AuditTimeEnd))
                {
                    // Inclusive upper bound on the audit day, with the same NULL behaviour as the
                    // lower bound.
                    _where += " AND CONVERT(date, RWB.AuditTime) <= @AuditTimeEnd ";
                    _params.Add("AuditTimeEnd", Input.AuditTimeEnd);
                }

                // Declared outside the using block because it is read only after the database
                // context has been disposed.
                string _serverIp = string.Empty;

                //创建数据访问上下文
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(Input.ZTDBName))//创建上下文
                {

                    // DimSumVal is compared as a string. "1" groups by worker only, "2" by worker
                    // and product type, "3" by worker and process, and "4" by worker, product type
                    // and process.
                    if (Input.DimSumVal == "1")
                    {
                        // The inner query splits each record's quantity
                        // (GoodBaseQty+DefectsBaseQty) and WagesTotal into unaudited (BillAudit
                        // '0') and audited (BillAudit '1') columns, and splits wages further into
                        // piece-rate and time-rate columns. The outer query sums these per worker.
                        // For example, one unaudited ByThePiece record (qty 10, wages 50) plus one
                        // audited ByTime record (qty 4, wages 30) give SumNoAuditReportQty 10,
                        // SumNoAuditWagesBTP 50, SumAuditReportQty 4, SumAuditWagesBT 30,
                        // SumReportQty 14 and SumWagesTotal 80. Records under any other pricing
                        // way count only in the totals.
                        sql = @"SELECT  ROW_NUMBER() OVER(ORDER BY U.RealName,U.UserName) AS RowIndex,Dt.ProductionUserID,U.UserName,U.RealName,dbo.FN_Aps_NumberClearZero(SUM(NoAuditReportQty)) as SumNoAuditReportQty,dbo.FN_Aps_NumberClearZero(SUM(NoAuditWagesBTP)) as SumNoAuditWagesBTP,dbo.FN_Aps_NumberClearZero(SUM(NoAuditWagesBT)) as SumNoAuditWagesBT,
                                                dbo.FN_Aps_NumberClearZero(SUM(AuditReportQty)) as SumAuditReportQty,dbo.FN_Aps_NumberClearZero(SUM(AuditWagesBTP)) as SumAuditWagesBTP,dbo.FN_Aps_NumberClearZero(SUM(AuditWagesBT)) as SumAuditWagesBT,dbo.FN_Aps_NumberClearZero(SUM(ReportQty)) as SumReportQty,dbo.FN_Aps_NumberClearZero(SUM(WagesTotal)) as SumWagesTotal
                                                FROM
                                                (SELECT RWB.ProductionUserID,
                                                CASE WHEN RWB.BillAudit='0'THEN (RWB.GoodBaseQty+RWB.DefectsBaseQty) ELSE 0 END AS NoAuditReportQty, --未审核报工数
                                                CASE WHEN RWB.BillAudit='0' AND WagePricingWay='ByThePiece' THEN WagesTotal ELSE 0 END AS NoAuditWagesBTP, --未审核计件工资
                                                CASE WHEN RWB.BillAudit='0' AND WagePricingWay='ByTime'  THEN WagesTotal ELSE 0 END AS NoAuditWagesBT, --未审核计时工资
                                                CASE WHEN RWB.BillAudit='1'THEN (RWB.GoodBaseQty+RWB.DefectsBaseQty) ELSE 0 END AS AuditReportQty, --审核报工数
                                                CASE WHEN RWB.BillAudit='1' AND WagePricingWay='ByThePiece' THEN WagesTotal ELSE 0 END AS AuditWagesBTP, --已审核计件工资
                                                CASE WHEN RWB.BillAudit='1' AND WagePricingWay='ByTime' THEN WagesTotal ELSE 0 END AS AuditWagesBT, --已审核计时工资
                                                (RWB.GoodBaseQty+RWB.DefectsBaseQty) as ReportQty,	--报工总数
                                                WagesTotal      --工资小计
                                                FROM  Aps_Bill_ReportWorkBillData RWB
                                                WHERE  RWB.Deleted='0'  " + _where + @"
                                                )DT
                                                INNER JOIN Aps_Sys_User U ON U.LoginID=DT.ProductionUserID
                                                GROUP BY DT.ProductionUserID,U.UserName,U.RealName ;";

                    }
                    else if (Input.DimSumVal == "2")
                    {
                        // Same aggregation as mode 1, but the inner query also carries
                        // ProductPtypeID, so each worker gets one row per product type. The INNER
                        // JOIN to Aps_Bas_Ptype drops records whose product type has no matching
                        // row, so their quantities and wages are missing from these sums.
                        sql = @"SELECT  ROW_NUMBER() OVER(ORDER BY U.RealName,U.UserName) AS RowIndex,Dt.ProductionUserID,U.UserName,U.RealName,dbo.FN_Aps_NumberClearZero(SUM(NoAuditReportQty)) as SumNoAuditReportQty,dbo.FN_Aps_NumberClearZero(SUM(NoAuditWagesBTP)) as SumNoAuditWagesBTP,dbo.FN_Aps_NumberClearZero(SUM(NoAuditWagesBT)) as SumNoAuditWagesBT,
                                                dbo.FN_Aps_NumberClearZero(SUM(AuditReportQty)) as SumAuditReportQty,dbo.FN_Aps_NumberClearZero(SUM(AuditWagesBTP)) as SumAuditWagesBTP,dbo.FN_Aps_NumberClearZero(SUM(AuditWagesBT)) as SumAuditWagesBT,dbo.FN_Aps_NumberClearZero(SUM(ReportQty)) as SumReportQty,dbo.FN_Aps_NumberClearZero(SUM(WagesTotal)) as SumWagesTotal,P.PTypeCode,P.PTypeName,P.Standard,P.Type,P.Area
                                                FROM
                                                (SELECT RWB.ProductionUserID,RWB.ProductPtypeID,
                                                CASE WHEN RWB.BillAudit='0'THEN (RWB.GoodBaseQty+RWB.DefectsBaseQty) ELSE 0 END AS NoAuditReportQty, --未审核报工数
                                                CASE WHEN RWB.BillAudit='0' AND WagePricingWay='ByThePiece' THEN WagesTotal ELSE 0 END AS NoAuditWagesBTP, --未审核计件工资
                                                CASE WHEN RWB.BillAudit='0' AND WagePricingWay='ByTime'  THEN WagesTotal ELSE 0 END AS NoAuditWagesBT, --未审核计时工资
                                                CASE WHEN RWB.BillAudit='1'THEN (RWB.GoodBaseQty+RWB.DefectsBaseQty) ELSE 0 END AS AuditReportQty, --审核报工数
                                                CASE WHEN RWB.BillAudit='1' AND WagePricingWay='ByThePiece' THEN WagesTotal ELSE 0 END AS AuditWagesBTP, --已审核计件工资
                                                CASE WHEN RWB.BillAudit='1' AND WagePricingWay='ByTime' THEN WagesTotal ELSE 0 END AS AuditWagesBT, --已审核计时工资
                                                (RWB.GoodBaseQty+RWB.DefectsBaseQty) as ReportQty,	--报工总数
                                                WagesTotal      --工资小计
                                                FROM  Aps_Bill_ReportWorkBillData RWB
                                                WHERE  RWB.Deleted='0'  " + _where + @"
                                                )DT
                                                INNER JOIN Aps_Sys_User U ON U.LoginID=DT.ProductionUserID
                                                INNER JOIN Aps_Bas_Ptype P ON P.PTypeID=DT.ProductPtypeID   
                                                GROUP BY DT.ProductionUserID,U.UserName,U.RealName,DT.ProductPtypeID,P.PTypeCode,P.PTypeName,P.Standard,P.Type,P.Area;";
                    }
                    else if (Input.DimSumVal == "3")
                    {
                        // Same aggregation as mode 1, split per process through TaskProcessID. The
                        // INNER JOIN to Aps_Bas_Process drops records without a matching process
                        // row.
                        sql = @"SELECT  ROW_NUMBER() OVER(ORDER BY U.RealName,U.UserName) AS RowIndex,Dt.ProductionUserID,U.UserName,U.RealName,dbo.FN_Aps_NumberClearZero(SUM(NoAuditReportQty)) as SumNoAuditReportQty,dbo.FN_Aps_NumberClearZero(SUM(NoAuditWagesBTP)) as SumNoAuditWagesBTP,dbo.FN_Aps_NumberClearZero(SUM(NoAuditWagesBT)) as SumNoAuditWagesBT,
                                                dbo.FN_Aps_NumberClearZero(SUM(AuditReportQty)) as SumAuditReportQty,dbo.FN_Aps_NumberClearZero(SUM(AuditWagesBTP)) as SumAuditWagesBTP,dbo.FN_Aps_NumberClearZero(SUM(AuditWagesBT)) as SumAuditWagesBT,dbo.FN_Aps_NumberClearZero(SUM(ReportQty)) as SumReportQty,dbo.FN_Aps_NumberClearZero(SUM(WagesTotal)) as SumWagesTotal,Pro.ProcessCode,Pro.ProcessName 
                                                FROM
                                                (SELECT RWB.ProductionUserID,RWB.TaskProcessID,
                                                CASE WHEN RWB.BillAudit='0'THEN (RWB.GoodBaseQty+RWB.DefectsBaseQty) ELSE 0 END AS NoAuditReportQty, --未审核报工数
                                                CASE WHEN RWB.BillAudit='0' AND WagePricingWay='ByThePiece' THEN WagesTotal ELSE 0 END AS NoAuditWagesBTP, --未审核计件工资
                                                CASE WHEN RWB.BillAudit='0' AND WagePricingWay='ByTime'  THEN WagesTotal ELSE 0 END AS NoAuditWagesBT, --未审核计时工资
                                                CASE WHEN RWB.BillAudit='1'THEN (RWB.GoodBaseQty+RWB.DefectsBaseQty) ELSE 0 END AS AuditReportQty, --审核报工数
                                                CASE WHEN RWB.BillAudit='1' AND WagePricingWay='ByThePiece' THEN WagesTotal ELSE 0 END AS AuditWagesBTP, --已审核计件工资
                                                CASE WHEN RWB.BillAudit='1' AND WagePricingWay='ByTime' THEN WagesTotal ELSE 0 END AS AuditWagesBT, --已审核计时工资
                                                (RWB.GoodBaseQty+RWB.DefectsBaseQty) as ReportQty,	--报工总数
                                                WagesTotal      --工资小计
                                                FROM  Aps_Bill_ReportWorkBillData RWB
                                                WHERE  RWB.Deleted='0'  " + _where + @"
                                                )DT
                                                INNER JOIN Aps_Sys_User U ON U.LoginID=DT.ProductionUserID
                                                INNER JOIN Aps_Bas_Process Pro ON Pro.ProcessID=DT.TaskProcessID       
                                                GROUP BY DT.ProductionUserID,U.UserName,U.RealName,DT.TaskProcessID,Pro.ProcessCode,Pro.ProcessName ;";
                    }
                    else if (Input.DimSumVal == "4")
                    {
                        // Combines modes 2 and 3: one row per worker, product type and process. A
                        // record must match a user, a product type and a process to be counted at
                        // all. RowIndex still orders only by RealName then UserName, so rows for
                        // the same person are numbered in no set order.
                        sql = @"SELECT  ROW_NUMBER() OVER(ORDER BY U.RealName,U.UserName) AS RowIndex,Dt.ProductionUserID,U.UserName,U.RealName,dbo.FN_Aps_NumberClearZero(SUM(NoAuditReportQty)) as SumNoAuditReportQty,dbo.FN_Aps_NumberClearZero(SUM(NoAuditWagesBTP)) as SumNoAuditWagesBTP,dbo.FN_Aps_NumberClearZero(SUM(NoAuditWagesBT)) as SumNoAuditWagesBT,
                                                dbo.FN_Aps_NumberClearZero(SUM(AuditReportQty)) as SumAuditReportQty,dbo.FN_Aps_NumberClearZero(SUM(AuditWagesBTP)) as SumAuditWagesBTP,dbo.FN_Aps_NumberClearZero(SUM(AuditWagesBT)) as SumAuditWagesBT,dbo.FN_Aps_NumberClearZero(SUM(ReportQty)) as SumReportQty,dbo.FN_Aps_NumberClearZero(SUM(WagesTotal)) as SumWagesTotal,P.PTypeCode,P.PTypeName,P.Standard,P.Type,P.Area,Pro.ProcessCode,Pro.ProcessName 
                                                FROM
                                                (SELECT RWB.ProductionUserID,RWB.ProductPtypeID,RWB.TaskProcessID,
                                                CASE WHEN RWB.BillAudit='0'THEN (RWB.GoodBaseQty+RWB.DefectsBaseQty) ELSE 0 END AS NoAuditReportQty, --未审核报工数
                                                CASE WHEN RWB.BillAudit='0' AND WagePricingWay='ByThePiece' THEN WagesTotal ELSE 0 END AS NoAuditWagesBTP, --未审核计件工资
                                                CASE WHEN RWB.BillAudit='0' AND WagePricingWay='ByTime'  THEN WagesTotal ELSE 0 END AS NoAuditWagesBT, --未审核计时工资
                                                CASE WHEN RWB.BillAudit='1'THEN (RWB.GoodBaseQty+RWB.DefectsBaseQty) ELSE 0 END AS AuditReportQty, --审核报工数
                                                CASE WHEN RWB.BillAudit='1' AND WagePricingWay='ByThePiece' THEN WagesTotal ELSE 0 END AS AuditWagesBTP, --已审核计件工资
                                                CASE WHEN RWB.BillAudit='1' AND WagePricingWay='ByTime' THEN WagesTotal ELSE 0 END AS AuditWagesBT, --已审核计时工资
                                                (RWB.GoodBaseQty+RWB.DefectsBaseQty) as ReportQty,	--报工总数
                                                WagesTotal      --工资小计
                                                FROM  Aps_Bill_ReportWorkBillData RWB
                                                WHERE  RWB.Deleted='0'  " + _where + @"
                                                )DT
                                                INNER JOIN Aps_Sys_User U ON U.LoginID=DT.ProductionUserID
                                                INNER JOIN Aps_Bas_Ptype P ON P.PTypeID=DT.ProductPtypeID   
                                                INNER JOIN Aps_Bas_Process Pro ON Pro.ProcessID=DT.TaskProcessID   
                                                GROUP BY DT.ProductionUserID,U.UserName,U.RealName,DT.ProductPtypeID,P.PTypeCode,P.PTypeName,P.Standard,P.Type,P.Area,DT.TaskProcessID,Pro.ProcessCode,Pro.ProcessName;";
                    }
                    
                    // Runs the chosen query with the parameters collected above and returns an
                    // array of result tables; only the first table is used.
                    ex = dbContext.ExecuteProcedureEx(sql, _params);
                    // Guards against an empty result array, in which case dt keeps the empty table
                    // created at the start.
                    if (ex.Length > 0)
                    {
                        // The first table holds the grouped rows, whose columns are the ones named
                        // in the chosen SELECT list.
                        dt = ex[0];
                    }
                    // Reads the server URL prefix while the context is still open; it is later
                    // prepended to the file path returned to the caller.
                    _serverIp = dbContext.QuerySingle<string>("select TOP 1 ServerUrl from Aps_Sys_ServerConfig ");//查询前缀
                }
                    //表头
                    List<string> ha = Input.TableColumns.Select(item => item.ColumnName).ToList();

                //记录集
                List<object> data = new List<object>();
                // Each grouped row becomes one export record; the row count equals the number of
                // groups the query produced.
                foreach (DataRow dr in dt.Rows)
                {
                    //字详
                    dynamic tail = new ExpandoObject();
                    // Treating the ExpandoObject as a dictionary lets the property names come from
                    // the request at run time instead of being fixed in code.
                    var keyValuePairs = (IDictionary<string, object>)tail;
                    // Columns are walked in the same order as the header list built from
                    // Input.TableColumns, so each value lines up under its header.
                    foreach (WebSalarySumListExportModel_TableColumns hors in Input.TableColumns)
                    {
                        // The DataRow indexer throws if Property does not name a column of the
                        // chosen query, and ExpandoObject's Add throws on a repeated Property.
                        // Either case aborts the export through the catch branch. DBNull values
                        // turn into empty strings via ToString.
                        keyValuePairs.Add(hors.Property, dr[hors.Property].ToString());
                    }
                    // Records are collected in table order, which is the order the database
                    // returned the grouped rows.
                    data.Add(tail);
                }

                //导出excel路径
                string Url = NpoiHelper.ExportExcel(ha, data.ToList(), DateTime.Now.ToString("yyyyMMddHHmmss") + "工资汇总导出.xlsx");

                // The client receives the server prefix read earlier joined directly to the path
                // produced by NpoiHelper, with no separator added here.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", _serverIp + Url);//转换返回
            }
            catch (Exception ex)
            {
                // Logs the full exception text, stack trace included, since the caller gets no
                // details.
                Logger.Error(ex.ToString());
                // Failures return an ERROR code with an empty object as data, so callers must
                // check the result code before using the data as a link.
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }

        /// <summary>
        /// 接收列表
        /// </summary>
        public class WebGetUserLimitTreeBack
        {
            /// <summary>
            /// 菜单ID
            /// </summary>
            public string LimitID { get; set; }
            /// <summary>
            /// 菜单名称
            /// </summary>
            public string LimitName { get; set; }
        }
        /// <summary>
        /// 接收列表
        /// </summary>
        public class WebGetUserLimitListBack
        {
            /// <summary>
            /// 菜单ID
            /// </summary>
            public string LimitID { get; set; }
            /// <summary>
            /// 菜单名称
            /// </summary>
            public string LimitName { get; set; }
            /// <summary>
            /// 菜单级别
            /// </summary>
            public bool LimitVal { get; set; }

            /// <summary>
            /// 查询列表
            /// </summary>
            public List<ReadListBack> ReadList { get; set; }
            /// <summary>
            /// 增加列表
            /// </summary>
            public List<ADDListBack> ADDList { get; set; }
            /// <summary>
            /// 修改列表
            /// </summary>
            public List<EditListBack> EditList { get; set; }
            /// <summary>
            /// 删除列表
            /// </summary>
            public List<DelListBack> DelList { get; set; }
            /// <summary>
            /// 其他列表
            /// </summary>
            public List<OtherListBack> OtherList { get; set; }

        }

        /// <summary>
        /// 查询列表
        /// </summary>
        public class ReadListBack
        {
            /// <summary>
            /// 菜单ID
            /// </summary>
            public string LimitID { get; set; }
            /// <summary>
            /// 菜单名称
            /// </summary>
            public string LimitName { get; set; }
            /// <summary>
            /// 菜单级别
            /// </summary>
            public bool LimitVal { get; set; }
        }
        /// <summary>
        /// 增加列表
        /// </summary>
        public class ADDListBack
        {
            /// <summary>
            /// 菜单ID
            /// </summary>
            public string LimitID { get; set; }
            /// <summary>
            /// 菜单名称
            /// </summary>
            public string LimitName { get; set; }
            /// <summary>
            /// 菜单级别
            /// </summary>
            public bool LimitVal { get; set; }
        }
        /// <summary>
        /// 修改列表
        /// </summary>
        public class EditListBack
        {
            /// <summary>
            /// 菜单ID
            /// </summary>
            public string LimitID { get; set; }
            /// <summary>
            /// 菜单名称
            /// </summary>
            public string LimitName { get; set; }
            /// <summary>
            /// 菜单级别
            /// </summary>
            public bool LimitVal { get; set; }
        }
        /// <summary>
        /// 删除列表
        /// </summary>
        public class DelListBack
        {
            /// <summary>
            /// 菜单ID
            /// </summary>
            public string LimitID { get; set; }
            /// <summary>
            /// 菜单名称
            /// </summary>
            public string LimitName { get; set; }
            /// <summary>
            /// 菜单级别
            /// </summary>
            public bool LimitVal { get; set; }
        }
        /// <summary>
        /// 其他列表
        /// </summary>
        public class OtherListBack
        {
            /// <summary>
            /// 菜单ID
            /// </summary>
            public string LimitID { get; set; }
            /// <summary>
            /// 菜单名称
            /// </summary>
            public string LimitName { get; set; }
            /// <summary>
            /// 菜单级别
            /// </summary>
            public bool LimitVal { get; set; }
        }

        /// <summary>
        /// 授予权限模型
        /// </summary>
        public class WebBackUserLimitModel
        {
            /// <summary>
            /// 用户ID
            /// </summary>
            public string LoginID { get; set; }
            /// <summary>
            /// 权限ID
            /// </summary>
            public string LimitID { get; set; }
            /// <summary>
            /// 父菜单ID
            /// </summary>
            public string ParID { get; set; }
            /// <summary>
            /// 菜单值
            /// </summary>
            public string LimitValue { get; set; }
        }

        #region 生产看板
        /// <summary>
        /// Holds one report-work record for the production board. It flattens work-order,
        /// process-task, worker, wage and audit fields into strings and nests a DefectData list of
        /// BackDefectDataInfo entries, each giving a defect name, its quantity and its rate.
        /// </summary>
        public class BackDefectDetailListModel
        {
            /// <summary>
            /// 序号
            /// </summary>
            public string RowIndex { get; set; }
            /// <summary>
            /// 报工单Id
            /// </summary>
            public string BillID { get; set; }
            /// <summary>
            /// 报工数量
            /// </summary>
            public string ReportCount { get; set; }
            /// <summary>
            /// 合格数量
            /// </summary>
            public string GoodBaseQty { get; set; }
            /// <summary>
            /// 不合格数量
            /// </summary>
            public string DefectsBaseQty { get; set; }
            /// <summary>
            /// 不合格率
            /// </summary>
            public string DefectsRate { get; set; }
            /// <summary>
            /// 产品编码
            /// </summary>
            public string PTypeCode { get; set; }
            /// <summary>
            /// 产品名称
            /// </summary>
            public string PTypeName { get; set; }
            /// <summary>
            /// 产品规格
            /// </summary>
            public string Standard { get; set; }
            /// <summary>
            /// 生产工单编码
            /// </summary>
            public string WorkBillCode { get; set; }
            /// <summary>
            /// 生产工单合格数量
            /// </summary>
            public string WorkPlanBaseQty { get; set; }
            /// <summary>
            /// 生产工单状态
            /// </summary>
            public string WorkBillState { get; set; }
            /// <summary>
            /// 计划开始时间
            /// </summary>
            public string WorkPlanBeginTime { get; set; }
            /// <summary>
            /// 计划结束时间
            /// </summary>
            public string WorkPlanEndTime { get; set; }
            /// <summary>
            /// 实际开始时间
            /// </summary>
            public string WorkRealityBeginTime { get; set; }
            /// <summary>
            /// 实际结束时间
            /// </summary>
            public string WorkRealityEndTime { get; set; }
            /// <summary>
            /// 备注
            /// </summary>
            public string WorkComment { get; set; }
            /// <summary>
            /// 工序名称
            /// </summary>
            public string ProcessName { get; set; }
            /// <summary>
            /// 工序编码
            /// </summary>
            public string ProcessCode { get; set; }
            /// <summary>
            /// 完工比例
            /// </summary>
            public string ReportWorkQtyRatio { get; set; }
            /// <summary>
            /// 工序状态
            /// </summary>
            public string TaskBillState { get; set; }
            /// <summary>
            /// 计划开始时间
            /// </summary>
            public string TaskPlanBeginTime { get; set; }
            /// <summary>
            /// 计划结束时间
            /// </summary>
            public string TaskPlanEndTime { get; set; }
            /// <summary>
            /// 实际开始时间
            /// </summary>
            public string TaskRealityBeginTime { get; set; }
            /// <summary>
            /// 实际结束时间
            /// </summary>
            public string TaskRealityEndTime { get; set; }
            /// <summary>
            /// 计划合格数量
            /// </summary>
            public string TaskPlanBaseQty { get; set; }
            /// <summary>
            /// 工人
            /// </summary>
            public string ProductionUser { get; set; }
            /// <summary>
            /// 单位
            /// </summary>
            public string UnitName { get; set; }
            /// <summary>
            /// 开始报工时间
            /// </summary>
            public string ReportWorkBeginTime { get; set; }
            /// <summary>
            /// 结束报工时间
            /// </summary>
            public string ReportWorkEndTime { get; set; }
            /// <summary>
            /// 创建时间
            /// </summary>
            public string CreateTime { get; set; }
            /// <summary>
            /// 工时
            /// </summary>
            public string WorkHour { get; set; }
            /// <summary>
            /// 工分
            /// </summary>
            public string WorkMinute { get; set; }
            /// <summary>
            /// 工资方式
            /// </summary>
            public string WagePricingWay { get; set; }
            /// <summary>
            /// 工价
            /// </summary>
            public string WagesPrice { get; set; }
            /// <summary>
            /// 工资小计
            /// </summary>
            public string WagesTotal { get; set; }
            /// <summary>
            /// 是否审核状态
            /// </summary>
            public string BillAudit { get; set; }
            /// <summary>
            /// 审核时间
            /// </summary>
            public string AuditTime { get; set; }
            /// <summary>
            /// 审核人
            /// </summary>
            public string AuUserName { get; set; }
           
            /// <summary>
            /// 不良
            /// </summary>
            public List<BackDefectDataInfo> DefectData { get; set; }
        }
        /// <summary>
        /// 不良参数 
        /// </summary>
        public class BackDefectDataInfo
        {
            /// <summary>
            /// 不良项目名称
            /// </summary>
            public string DefectsName { get; set; }
            /// <summary>
            /// 不良数量
            /// </summary>
            public string GoodDefectsQty { get; set; }
            /// <summary>
            /// 比例
            /// </summary>
            public string DefectsRate { get; set; }
        }
        /// <summary>
        /// 返回数量
        /// </summary>
        public class DataTarget
        {
            /// <summary>
            /// 工单数量
            /// </summary>
            public string WorkNum { get; set; }
            /// <summary>
            /// 工单计划产量
            /// </summary>
            public string WorkPlanQty { get; set; }
            /// <summary>
            /// 工单延期
            /// </summary>
            public string WorkDelayNum { get; set; }
            /// <summary>
            /// 工单完成
            /// </summary>
            public string WorkCompleteNum { get; set; }
            /// <summary>
            /// 工单产量
            /// </summary>
            public string WorkProduceNum { get; set; }
            /// <summary>
            /// 工序数量
            /// </summary>
            public string TaskNum { get; set; }
            /// <summary>
            /// 工序计划产量
            /// </summary>
            public string TaskPlanQty { get; set; }
            /// <summary>
            /// 工序延期
            /// </summary>
            public string TaskDelayNum { get; set; }
            /// <summary>
            /// 工序完成
            /// </summary>
            public string TaskCompleteNum { get; set; }
            /// <summary>
            /// 工序产量
            /// </summary>
            public string TaskProduceNum { get; set; }
        }

        /// <summary>
        /// 接收工单完成情况返回参数
        /// </summary>
        public class BackWorkSurveyScreen
        {
            /// <summary>
            /// 生产工单号
            /// </summary>
            public string BillCode { get; set; }
            /// <summary>
            /// 工单状态
            /// </summary>
            public string BillState { get; set; }
            /// <summary>
            /// 工单优先级
            /// </summary>
            public string BillPriority { get; set; }
            /// <summary>
            /// 产品编码
            /// </summary>
            public string PTypeCode { get; set; }
            /// <summary>
            /// 产品名称
            /// </summary>
            public string PTypeName { get; set; }
            /// <summary>
            /// 规格
            /// </summary>
            public string Standard { get; set; }
            /// <summary>
            /// 类型
            /// </summary>
            public string Type { get; set; }
            /// <summary>
            /// 计划数量
            /// </summary>
            public string PlanBaseQty { get; set; }
            /// <summary>
            /// 完成数量
            /// </summary>
            public string GoodBaseQty { get; set; }
            /// <summary>
            /// 是否超期 0超期 1未超期
            /// </summary>
            public string WorkTimeState { get; set; }
            /// <summary>
            /// 进度
            /// </summary>
            public string ProcessSpeed { get; set; }
            /// <summary>
            /// 工序列表
            /// </summary>
            public List<BackWorkSurveyScreenTaskSpeed> TaskSpeedList { get; set; }
        }

        /// <summary>
        /// 工序参数
        /// </summary>
        public class BackWorkSurveyScreenTaskSpeed
        {
            /// <summary>
            /// 生产工单ID
            /// </summary>
            public string WorkOrderBillID { get; set; }
            /// <summary>
            /// DetailID
            /// </summary>
            public string DetailID { get; set; }
            /// <summary>
            /// 工序ID
            /// </summary>
            public string TaskProcessID { get; set; }
            /// <summary>
            /// 工序编码
            /// </summary>
            public string ProcessCode { get; set; }
            /// <summary>
            /// 工序名称
            /// </summary>
            public string ProcessName { get; set; }
            /// <summary>
            /// 工序进度
            /// </summary>
            public string CompleteRatio { get; set; }
        }
        #endregion
    }
}
