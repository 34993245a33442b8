/*
 * Builds a paged salary-summary query over report-work records and returns the matching group
 * count plus one page of grouped rows. The request JSON in Param becomes a model. Its optional
 * user list and paired date bounds are turned into extra WHERE conditions. DimSumVal picks how the
 * records are grouped: by user alone, or with product, process or both added. The SQL batch fills
 * a temporary table and reads a count and one page from it. Any exception is logged and turned
 * into an ERROR result with an empty payload.
 */
using Carpa.Dependency;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Basic;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Dto.Output.System;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.DbConnection;
using System;
using System.Data;
using System.Web;
using System.Web.UI.HtmlControls;
using Carpa;
using Newtonsoft.Json;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// web端管理系统接口处理器
    /// </summary>
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        #region 工资汇总

        /// <summary>
        /// 10 获取工资汇总（下面的表格--分页）
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebSalarySumList()
        {
            // Everything, including deserialising the request, sits inside this try, so malformed
            // JSON or a null ProductionUserID list ends in the catch below rather than reaching
            // the caller.
            try
            {
                // Param is turned back into its JSON text and read into the request model, which
                // carries the filters, the grouping choice, the paging values and the database
                // name used below.
                WebSalarySumListModel Model = JsonConvert.DeserializeObject<WebSalarySumListModel>(Param.ToString());

                // Placeholder only; it is replaced by the array the batch query returns.
                DataTable[] dt = new DataTable[2];
                // Returned as Datas if the query yields no result sets, so the caller then gets an
                // empty table rather than null.
                DataTable dtSum = new DataTable();
                // Kept as a string because it is copied from a DataRow with ToString; it stays "0"
                // when no result sets come back.
                string total = "0";

                // Collects zero or more " AND ..." fragments that are dropped in after
                // RWB.Deleted='0', so an empty string leaves only that base condition.
                string whereSql = string.Empty;
                // Stays empty if DimSumVal is none of "1" to "4", since only those four branches
                // assign it.
                string sql = string.Empty;

                // Accumulates the selected user IDs as one comma-joined string before it is
                // rewritten into a quoted SQL IN list.
                string ProductionUserID = string.Empty;

                // An empty list adds no user condition, so every user's records are summed.
                if (Model.ProductionUserID.Count > 0)
                {
                    // Appends each ID followed by a comma, so ["a","b"] builds "a,b,".
                    for (int i = 0; i < Model.ProductionUserID.Count; i++)
                    {
                        ProductionUserID = ProductionUserID + Model.ProductionUserID[i] + ",";
                    }
                    // Removes the trailing comma left by the loop: "a,b," becomes "a,b".
                    ProductionUserID = ProductionUserID.TrimEnd(',');
                    // Doubles any single quote inside the IDs so each stays within its quoted SQL
                    // literal. This must run before the comma step, which inserts quotes that must
                    // not be doubled.
                    ProductionUserID = ProductionUserID.Replace("'", "''");

                    // Turns each separator into a closing quote, comma and opening quote, so "a,b"
                    // becomes "a','b". An ID that itself contains a comma would therefore be split
                    // into two values.
                    ProductionUserID = ProductionUserID.Replace(",", "','");
                    // Wrapping the rewritten string in (' and ') gives IN ('a','b') for the
                    // example above.
                    whereSql = whereSql + " AND RWB.ProductionUserID IN ('" + ProductionUserID + "')";
                }

                // Each date bound is optional and is added only when it is non-empty. Begin and
                // end bounds work independently, so either side of a range can be left open.
                if (!string.IsNullOrEmpty(Model.ReportWorkBeginTimeBegin))
                {
                    // CONVERT(date, ...) drops the time of day, so the bound compares whole days.
                    // A record started at any time on the begin day is included.
                    whereSql = whereSql + " AND CONVERT(date, RWB.ReportWorkBeginTime)>='" + Model.ReportWorkBeginTimeBegin.Replace("'", "''") + "' ";
                }
                // Upper bound on the start day, also compared by date only. A record started late
                // on the end day still passes the <= test.
                if (!string.IsNullOrEmpty(Model.ReportWorkBeginTimeEnd))
                {
                    // Same quote doubling as the other bounds. The value is pasted into the SQL
                    // text as a literal.
                    whereSql = whereSql + " AND CONVERT(date, RWB.ReportWorkBeginTime) <='" + Model.ReportWorkBeginTimeEnd.Replace("'", "''") + "' ";
                }

                // Filters on when the reported work ended, compared by date only.
                if (!string.IsNullOrEmpty(Model.ReportWorkEndTimeBegin))
                {
                    // Inclusive lower bound on the end date.
                    whereSql = whereSql + " AND CONVERT(date, RWB.ReportWorkEndTime) >= '" + Model.ReportWorkEndTimeBegin.Replace("'", "''") + "' ";
                }
                // Upper bound on the end date. Together with the lower bound it can limit the
                // range to one day when both values are equal.
                if (!string.IsNullOrEmpty(Model.ReportWorkEndTimeEnd))
                {
                    // Inclusive upper bound on the end date.
                    whereSql = whereSql + " AND CONVERT(date, RWB.ReportWorkEndTime) <= '" + Model.ReportWorkEndTimeEnd.Replace("'", "''") + "' ";
                }

                // Filters on the record's CreateTime rather than on the work times.
                if (!string.IsNullOrEmpty(Model.ReportWorkCreateTimeBegin))
                {
                    // Inclusive lower bound on the creation date.
                    whereSql = whereSql + " AND CONVERT(date, RWB.CreateTime) >= '" + Model.ReportWorkCreateTimeBegin.Replace("'", "''") + "' ";
                }
                // Upper bound on the creation date.
                if (!string.IsNullOrEmpty(Model.ReportWorkCreateTimeEnd))
                {
                    // Inclusive upper bound on the creation date.
                    whereSql = whereSql + " AND CONVERT(date, RWB.CreateTime) <= '" + Model.ReportWorkCreateTimeEnd.Replace("'", "''") + "' ";
                }


                // Filters on AuditTime, compared by date.
                if (!string.IsNullOrEmpty(Model.AuditTimeBegin))
                {
                    // Inclusive lower bound on the audit date.
                    whereSql = whereSql + " AND CONVERT(date, RWB.AuditTime) >= '" + Model.AuditTimeBegin.Replace("'", "''") + "' ";
                }
                // Upper bound on the audit date.
                if (!string.IsNullOrEmpty(Model.AuditTimeEnd))
                {
                    // Inclusive upper bound on the audit date.
                    whereSql = whereSql + " AND CONVERT(date, RWB.AuditTime) <= '" + Model.AuditTimeEnd.Replace("'", "''") + "' ";
                }

                // The context is created for the database named in the request, and the using
                // block disposes it on both the success and the exception paths.
                using (IDbContext conn = Manger.Resolve<IDbContextFactory>().CreateDbContext(Model.ZTDBName))
                {
                    // Each of the four branches fills the same set of summed columns and only
                    // changes the grouping keys and the joined detail columns. A column added in
                    // one branch usually belongs in all four.
                    if (Model.DimSumVal == "1") //汇总方式：按报工人
                    {
                        // The inner query splits each record's quantity (good plus defect) and
                        // WagesTotal into columns by BillAudit '0' or '1' and by WagePricingWay
                        // 'ByThePiece' or 'ByTime'. The outer query sums these per user. Results
                        // go into #WebDefectSum so that the count and the page read the same
                        // grouped rows. RowIndex follows RealName, then UserName. With Page 2 and
                        // PageSize 20 the page is BETWEEN 21 AND 40. The INNER JOIN drops records
                        // whose ProductionUserID has no matching LoginID.
                        sql = string.Format(@"SELECT  ROW_NUMBER() OVER(ORDER BY U.RealName,U.UserName) AS RowIndex,Dt.ProductionUserID,U.UserName,U.RealName,dbo.FN_Aps_NumberClearZero(SUM(NoAuditReportQty)) as SumNoAuditReportQty,dbo.FN_Aps_NumberClearZero(SUM(NoAuditWagesBTP)) as SumNoAuditWagesBTP,dbo.FN_Aps_NumberClearZero(SUM(NoAuditWagesBT)) as SumNoAuditWagesBT,
                                                dbo.FN_Aps_NumberClearZero(SUM(AuditReportQty)) as SumAuditReportQty,dbo.FN_Aps_NumberClearZero(SUM(AuditWagesBTP)) as SumAuditWagesBTP,dbo.FN_Aps_NumberClearZero(SUM(AuditWagesBT)) as SumAuditWagesBT,dbo.FN_Aps_NumberClearZero(SUM(ReportQty)) as SumReportQty,dbo.FN_Aps_NumberClearZero(SUM(WagesTotal)) as SumWagesTotal
                                                INTO #WebDefectSum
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
                                                WHERE  RWB.Deleted='0'  {0}
                                                )DT
                                                INNER JOIN Aps_Sys_User U ON U.LoginID=DT.ProductionUserID
                                                GROUP BY DT.ProductionUserID,U.UserName,U.RealName ;
                                                SELECT COUNT(1) as total FROM #WebDefectSum;
                                                SELECT * FROM #WebDefectSum  WHERE 1=1  AND  RowIndex  BETWEEN {1} AND {2};
                                                DROP TABLE #WebDefectSum    ;", whereSql, (Model.Page - 1) * Model.PageSize + 1, Model.Page * Model.PageSize);
                    }
                    else if (Model.DimSumVal == "2") //汇总方式：按报工人+产品
                    {
                        // Also groups by ProductPtypeID and adds the product columns from
                        // Aps_Bas_Ptype, giving one row per user and product. RowIndex still
                        // orders only by the user names, so rows that share a user have no fixed
                        // order among themselves. Records without a matching product are dropped
                        // by the INNER JOIN.
                        sql = string.Format(@"SELECT  ROW_NUMBER() OVER(ORDER BY U.RealName,U.UserName) AS RowIndex,Dt.ProductionUserID,U.UserName,U.RealName,dbo.FN_Aps_NumberClearZero(SUM(NoAuditReportQty)) as SumNoAuditReportQty,dbo.FN_Aps_NumberClearZero(SUM(NoAuditWagesBTP)) as SumNoAuditWagesBTP,dbo.FN_Aps_NumberClearZero(SUM(NoAuditWagesBT)) as SumNoAuditWagesBT,
                                                dbo.FN_Aps_NumberClearZero(SUM(AuditReportQty)) as SumAuditReportQty,dbo.FN_Aps_NumberClearZero(SUM(AuditWagesBTP)) as SumAuditWagesBTP,dbo.FN_Aps_NumberClearZero(SUM(AuditWagesBT)) as SumAuditWagesBT,dbo.FN_Aps_NumberClearZero(SUM(ReportQty)) as SumReportQty,dbo.FN_Aps_NumberClearZero(SUM(WagesTotal)) as SumWagesTotal,P.PTypeCode,P.PTypeName,P.Standard,P.Type,P.Area
                                                INTO #WebDefectSum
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
                                                WHERE  RWB.Deleted='0'  {0}
                                                )DT
                                                INNER JOIN Aps_Sys_User U ON U.LoginID=DT.ProductionUserID
                                                INNER JOIN Aps_Bas_Ptype P ON P.PTypeID=DT.ProductPtypeID   
                                                GROUP BY DT.ProductionUserID,U.UserName,U.RealName,DT.ProductPtypeID,P.PTypeCode,P.PTypeName,P.Standard,P.Type,P.Area;
                                                SELECT COUNT(1) as total FROM #WebDefectSum;
                                                SELECT * FROM #WebDefectSum  WHERE 1=1  AND  RowIndex  BETWEEN {1} AND {2};
                                                DROP TABLE #WebDefectSum    ;", whereSql, (Model.Page - 1) * Model.PageSize + 1, Model.Page * Model.PageSize);
                    }
                    else if (Model.DimSumVal == "3") //汇总方式：按报工人+工序
                    {
                        // Groups by user and TaskProcessID and adds ProcessCode and ProcessName
                        // from Aps_Bas_Process, giving one row per user and process. A record
                        // whose process has no match is excluded.
                        sql = string.Format(@"SELECT  ROW_NUMBER() OVER(ORDER BY U.RealName,U.UserName) AS RowIndex,Dt.ProductionUserID,U.UserName,U.RealName,dbo.FN_Aps_NumberClearZero(SUM(NoAuditReportQty)) as SumNoAuditReportQty,dbo.FN_Aps_NumberClearZero(SUM(NoAuditWagesBTP)) as SumNoAuditWagesBTP,dbo.FN_Aps_NumberClearZero(SUM(NoAuditWagesBT)) as SumNoAuditWagesBT,
                                                dbo.FN_Aps_NumberClearZero(SUM(AuditReportQty)) as SumAuditReportQty,dbo.FN_Aps_NumberClearZero(SUM(AuditWagesBTP)) as SumAuditWagesBTP,dbo.FN_Aps_NumberClearZero(SUM(AuditWagesBT)) as SumAuditWagesBT,dbo.FN_Aps_NumberClearZero(SUM(ReportQty)) as SumReportQty,dbo.FN_Aps_NumberClearZero(SUM(WagesTotal)) as SumWagesTotal,Pro.ProcessCode,Pro.ProcessName 
                                                INTO #WebDefectSum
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
                                                WHERE  RWB.Deleted='0'  {0}
                                                )DT
                                                INNER JOIN Aps_Sys_User U ON U.LoginID=DT.ProductionUserID
                                                INNER JOIN Aps_Bas_Process Pro ON Pro.ProcessID=DT.TaskProcessID       
                                                GROUP BY DT.ProductionUserID,U.UserName,U.RealName,DT.TaskProcessID,Pro.ProcessCode,Pro.ProcessName ;
                                                SELECT COUNT(1) as total FROM #WebDefectSum;
                                                SELECT * FROM #WebDefectSum  WHERE 1=1  AND  RowIndex  BETWEEN {1} AND {2};
                                                DROP TABLE #WebDefectSum    ;", whereSql, (Model.Page - 1) * Model.PageSize + 1, Model.Page * Model.PageSize);
                    }
                    else if (Model.DimSumVal == "4") //汇总方式：按报工人+产品+工序
                    {
                        // Combines both joins and groups by user, product and process, so a record
                        // needs a matching user, product and process to be counted. The paging and
                        // temporary table work as in the other branches.
                        sql = string.Format(@"SELECT  ROW_NUMBER() OVER(ORDER BY U.RealName,U.UserName) AS RowIndex,Dt.ProductionUserID,U.UserName,U.RealName,dbo.FN_Aps_NumberClearZero(SUM(NoAuditReportQty)) as SumNoAuditReportQty,dbo.FN_Aps_NumberClearZero(SUM(NoAuditWagesBTP)) as SumNoAuditWagesBTP,dbo.FN_Aps_NumberClearZero(SUM(NoAuditWagesBT)) as SumNoAuditWagesBT,
                                                dbo.FN_Aps_NumberClearZero(SUM(AuditReportQty)) as SumAuditReportQty,dbo.FN_Aps_NumberClearZero(SUM(AuditWagesBTP)) as SumAuditWagesBTP,dbo.FN_Aps_NumberClearZero(SUM(AuditWagesBT)) as SumAuditWagesBT,dbo.FN_Aps_NumberClearZero(SUM(ReportQty)) as SumReportQty,dbo.FN_Aps_NumberClearZero(SUM(WagesTotal)) as SumWagesTotal,P.PTypeCode,P.PTypeName,P.Standard,P.Type,P.Area,Pro.ProcessCode,Pro.ProcessName 
                                                INTO #WebDefectSum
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
                                                WHERE  RWB.Deleted='0'  {0}
                                                )DT
                                                INNER JOIN Aps_Sys_User U ON U.LoginID=DT.ProductionUserID
                                                INNER JOIN Aps_Bas_Ptype P ON P.PTypeID=DT.ProductPtypeID   
                                                INNER JOIN Aps_Bas_Process Pro ON Pro.ProcessID=DT.TaskProcessID   
                                                GROUP BY DT.ProductionUserID,U.UserName,U.RealName,DT.ProductPtypeID,P.PTypeCode,P.PTypeName,P.Standard,P.Type,P.Area,DT.TaskProcessID,Pro.ProcessCode,Pro.ProcessName;
                                                SELECT COUNT(1) as total FROM #WebDefectSum;
                                                SELECT * FROM #WebDefectSum  WHERE 1=1  AND  RowIndex  BETWEEN {1} AND {2};
                                                DROP TABLE #WebDefectSum    ;", whereSql, (Model.Page - 1) * Model.PageSize + 1, Model.Page * Model.PageSize);
                    }

                    // The batch's SELECT INTO yields no result set. The count query therefore
                    // comes first and the page query second, which is why index 0 holds the total
                    // and index 1 holds the rows.
                    dt = conn.ExecuteProcedureEx(sql, null, null, null, CommandType.Text);// 同时返回多个结果
                    // The check covers only an empty array. If at least one table came back, the
                    // code goes on to read index 1 as well.
                    if (dt.Length > 0)
                    {
                        // COUNT(1) always yields exactly one row, so Rows[0] holds the number of
                        // groups before paging, not the number of rows on this page.
                        total = dt[0].Rows[0]["total"].ToString();
                        // Holds only the rows whose RowIndex falls in the requested page,
                        // including the RowIndex column itself.
                        dtSum = dt[1];
                    }
                    // Total and Datas are returned together, so a client can work out the page
                    // count from Total and PageSize.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { Total = total, Datas = dtSum });
                }

            }
            catch (Exception e)
            {
                // The full exception text, including the stack trace, goes to the log, because the
                // response below carries no message.
                Logger.Error(e.ToString());
                // Errors reach the caller only as the ERROR code with an empty object, with no
                // Total and no Datas.
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }

        }
        #endregion
    }
}
