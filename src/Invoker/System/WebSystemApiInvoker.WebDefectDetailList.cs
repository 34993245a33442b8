/*
 * Builds the web defect-statistics detail report as one page of rows. It reads the JSON request,
 * appends optional filter clauses, and picks which columns to group by from DimSumVal. It then
 * runs one SQL batch that returns three tables: the defect names used as header columns, the
 * requested page of grouped rows, and the total row count. For each row on the page it runs a
 * second query for that bill's quantity and rate per defect, lined up with the header names. It
 * returns the count, the header table and the row list in an ExecuteResult, and any exception
 * becomes a logged ERROR result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Carpa.Dependency;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using Newtonsoft.Json;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.Web.Core;
using System.Data;
using TelriDor.DbConnection;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// Web端平台报表输出
    /// </summary>
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Web端--缺陷统计(详细)列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebDefectDetailList()
        {
            // Every failure in the body goes to the catch below and ends as an ERROR result. This
            // includes malformed Param JSON, a missing config row or a database error.
            try
            {
                //参数
                var param = JsonConvert.DeserializeObject<WebDefectDetailList>(Param.ToString());

                #region 响应参数
                // Gets one model per row of the requested page, in the order of the page table.
                List<BackDefectDetailListModel> dataResult = new List<BackDefectDetailListModel>();
                // Kept as text because it is read straight from the count table without parsing;
                // it stays "0" only if the query fails before the count is read.
                string total = "0";
                // Three slots, matching the three result sets of the batch below: header names,
                // page rows and count. The array is replaced by the batch result.
                DataTable[] arrDatas = new DataTable[3];
                // Reused for each page row: holds that bill's per-defect quantities from the
                // second query.
                DataTable defectsDatas = new DataTable() { };
                #endregion

                // Each filter is appended only when the request supplies it, and each begins with
                // " AND" because both queries already open with "WHERE 1=1". The same string goes
                // into the header query and the list query, so the header defect names come from
                // the same set of bills as the list.
                string whereStr = string.Empty;
                //工序
                if (param.ProcessID.Count > 0)
                {
                    // The ProcessID list is bound as the @ProcessID parameter for the IN clause;
                    // the clause is added only when the list has items, since SQL does not accept
                    // an empty IN list.
                    whereStr += " AND Pr.ProcessID IN @ProcessID";
                }
                //作业计划单
                if (!string.IsNullOrEmpty(param.WorkBillCode))
                {
                    // The LIKE patterns get % on both sides in the parameter object below, so they
                    // match anywhere in the text: "WO12" matches "AWO123".
                    whereStr += " AND WOI.BillCode LIKE @WorkBillCode";
                }
                //产物类型编码
                if (!string.IsNullOrEmpty(param.PtypeCode))
                {
                    whereStr += " AND P.PTypeCode LIKE @PtypeCode";
                }
                //产物类型名称
                if (!string.IsNullOrEmpty(param.PtypeName))
                {
                    whereStr += " AND P.PtypeName LIKE @PtypeName";
                }
                //产物规格
                if (!string.IsNullOrEmpty(param.Standard))
                {
                    whereStr += " AND P.Standard LIKE @Standard";
                }
                //工序
                if (!string.IsNullOrEmpty(param.ProcessCode))
                {
                    whereStr += " AND Pr.ProcessCode LIKE @ProcessCode";
                }
                //报工人
                if (!string.IsNullOrEmpty(param.ProductionUserID))
                {
                    // Report user is an exact match, not a LIKE pattern.
                    whereStr += " AND RWB.ProductionUserID =@ProductionUserID";
                }
                //报工开工时间
                if (!string.IsNullOrEmpty(param.ReportWorkBeginTimeBegin) || (!string.IsNullOrEmpty(param.ReportWorkBeginTimeEnd)))
                {
                    // Either bound may be given alone. The "@X = ''" test lets an empty bound pass
                    // every row, and the parameter object turns null into "" for this. The times
                    // are compared as text after CONVERT style 120 (year first, fixed width), so
                    // text order follows time order.
                    whereStr += " AND (@ReportWorkBeginTimeBegin = '' OR CONVERT(NVARCHAR(50),RWB.ReportWorkBeginTime,120) >= @ReportWorkBeginTimeBegin) AND (@ReportWorkBeginTimeEnd = '' OR CONVERT(NVARCHAR(50),RWB.ReportWorkBeginTime,120) <= @ReportWorkBeginTimeEnd) ";
                }
                //报工完工时间
                if (!string.IsNullOrEmpty(param.ReportWorkEndTimeBegin) || (!string.IsNullOrEmpty(param.ReportWorkEndTimeEnd)))
                {
                    // Same pattern as the start-time range, applied to the report end time.
                    whereStr += " AND (@ReportWorkEndTimeBegin = '' OR CONVERT(NVARCHAR(50),RWB.ReportWorkEndTime,120) >= @ReportWorkEndTimeBegin) AND (@ReportWorkEndTimeEnd = '' OR CONVERT(NVARCHAR(50),RWB.ReportWorkEndTime,120) <= @ReportWorkEndTimeEnd) ";
                }
                //报工时间
                if (!string.IsNullOrEmpty(param.ReportWorkCreateTimeBegin) || (!string.IsNullOrEmpty(param.ReportWorkCreateTimeEnd)))
                {
                    // Same pattern again, applied to the row's creation time.
                    whereStr += " AND (@ReportWorkCreateTimeBegin = '' OR CONVERT(NVARCHAR(50),RWB.CreateTime,120) >= @ReportWorkCreateTimeBegin) AND (@ReportWorkCreateTimeEnd = '' OR CONVERT(NVARCHAR(50),RWB.CreateTime,120) <= @ReportWorkCreateTimeEnd) ";
                }
                #region 表头维度
                // field is the SELECT list and fieldRemoveLast is the matching GROUP BY list. They
                // must stay in step: any column in field that is not aggregated must also appear
                // in fieldRemoveLast, or SQL Server rejects the statement.
                string field = string.Empty;
                string fieldRemoveLast = string.Empty;
                // The starting 8 is overwritten at once by ConfigValue from the second row of
                // GetSysPoint. That number is the scale of NUMERIC(28,n) in every defect-rate
                // column.
                int ConfigValue = 8;

                //小数精度
                ConfigValue = GetSysPoint(param.ZTDBName).Rows[1]["ConfigValue"].ParseToInt(0);

                #region 获取字段名称
                //报工数量,合格数量,不合格数量,不合格率
                field += $" ROW_NUMBER() OVER(ORDER BY RWB.BillID) AS RowIndex,RWB.BillID";
                // RowIndex numbers the grouped rows by BillID and drives the paging filter on the
                // temp table. BillID is always grouped, so each bill stays a separate row whatever
                // dimensions are picked. Every GROUP BY fragment ends in a comma; the last one is
                // trimmed further down.
                fieldRemoveLast += "RWB.BillID,";
                // ReportCount is good plus defect quantity. DefectsRate is defects / ReportCount *
                // 100, and the divisor becomes 1 when ReportCount is 0, which gives 0 instead of a
                // divide error. Example: good 90, defects 10 gives 10 / 100 * 100 = 10 at
                // ConfigValue decimals.
                field += string.Format(",dbo.FN_Aps_NumberClearZero(SUM(RWB.GoodBaseQty) + SUM(RWB.DefectsBaseQty)) AS ReportCount,dbo.FN_Aps_NumberClearZero(SUM(RWB.GoodBaseQty)) GoodBaseQty," +
                    "dbo.FN_Aps_NumberClearZero(SUM(RWB.DefectsBaseQty)) AS DefectsBaseQty, dbo.FN_Aps_NumberClearZero(cast((SUM(RWB.DefectsBaseQty) / CASE WHEN (SUM(RWB.GoodBaseQty) + SUM(RWB.DefectsBaseQty)) = 0 THEN 1 ELSE (SUM(RWB.GoodBaseQty) + SUM(RWB.DefectsBaseQty)) END ) * 100 as NUMERIC(28,{0}))) DefectsRate", ConfigValue);
                //产物编码、产物名称、产物规格
                if (param.DimSumVal == "1" || param.DimSumVal == "3" || param.DimSumVal == "4" || param.DimSumVal == "6" || param.DimSumVal == "7" || param.DimSumVal == "8")
                {
                    // How DimSumVal picks column groups: product for 1,3,4,6,7,8; work order for
                    // 1,3,6; process for 1,2,6,7,9; task for 1,6; user for 1,5,8,9; report details
                    // only for 1. For example, 7 gives product plus process, and a value outside
                    // 1–9 leaves only BillID and the totals.
                    field += string.Format(",P.PTypeCode,P.PTypeName,P.Standard");
                    // Leading spaces in these fragments do no harm, because the pieces are only
                    // joined into the GROUP BY list.
                    fieldRemoveLast += string.Format(" P.PTypeCode,P.PTypeName,P.Standard,");
                }
                //作业计划单、作业计划状态、计划开工时间、计划完工时间、实际开工时间
                if (param.DimSumVal == "1" || param.DimSumVal == "3" || param.DimSumVal == "6")
                {
                    // WorkPlanBaseQty is selected through FN_Aps_NumberClearZero but grouped on
                    // the raw WOI.PlanBaseQty. This is allowed because the expression depends only
                    // on a grouped column.
                    field += @"," +
                    string.Format(
                        @"WOI.BillCode AS WorkBillCode,dbo.FN_Aps_NumberClearZero(WOI.PlanBaseQty) AS WorkPlanBaseQty," +
                        @"WOI.BillState AS WorkBillState,CONVERT(NVARCHAR(16),WOI.PlanBeginTime,120) AS WorkPlanBeginTime," +
                        @"CONVERT(NVARCHAR(16),WOI.PlanEndTime,120) AS WorkPlanEndTime,CONVERT(NVARCHAR(16),WOI.RealityBeginTime,120) AS WorkRealityBeginTime," +
                        @"CONVERT(NVARCHAR(16),WOI.RealityEndTime,120) AS WorkRealityEndTime,
WOI.Comment AS WorkComment");
                    // The times are grouped on the same CONVERT(NVARCHAR(16),...) text the SELECT
                    // returns, so both lists use the same expressions.
                    fieldRemoveLast += string.Format(@" WOI.BillCode,WOI.BillState,CONVERT(NVARCHAR(16),WOI.PlanBeginTime,120),CONVERT(NVARCHAR(16),WOI.PlanEndTime,120),CONVERT(NVARCHAR(16),WOI.RealityBeginTime,120),CONVERT(NVARCHAR(16),WOI.RealityEndTime,120),WOI.Comment,WOI.PlanBaseQty,");
                }
                //工序名称、工序编码、实际工序
                if (param.DimSumVal == "1" || param.DimSumVal == "2" || param.DimSumVal == "6" || param.DimSumVal == "7" || param.DimSumVal == "9")
                {
                    // The process ratio is grouped on the raw Pr.ReportWorkQtyRatio and shown
                    // through FN_Aps_NumberClearZero.
                    field += string.Format(@",Pr.ProcessName,Pr.ProcessCode,dbo.FN_Aps_NumberClearZero(Pr.ReportWorkQtyRatio) as ReportWorkQtyRatio ");
                    fieldRemoveLast += string.Format(@"Pr.ProcessName,Pr.ProcessCode,Pr.ReportWorkQtyRatio,");
                }
                //所属工序生产任务单、任务状态、计划开工时间、计划完工、实际开工、实际完工、产品数量
                if (param.DimSumVal == "1" || param.DimSumVal == "6")
                {
                    // Task columns are only meaningful when work-order detail is also shown;
                    // values 1 and 6 select both groups.
                    field += string.Format(@",Task.BillState AS TaskBillState,CONVERT(NVARCHAR(16),Task.PlanBeginTime,120) AS TaskPlanBeginTime,CONVERT(NVARCHAR(16),Task.PlanEndTime,120) AS TaskPlanEndTime,CONVERT(NVARCHAR(16),Task.RealityBeginTime,120) AS TaskRealityBeginTime,CONVERT(NVARCHAR(16),Task.RealityEndTime,120) AS TaskRealityEndTime,dbo.FN_Aps_NumberClearZero(Task.PlanBaseQty) TaskPlanBaseQty");
                    fieldRemoveLast += string.Format(@"Task.BillState,CONVERT(NVARCHAR(16),Task.PlanBeginTime,120),CONVERT(NVARCHAR(16),Task.PlanEndTime,120),CONVERT(NVARCHAR(16),Task.RealityBeginTime,120),CONVERT(NVARCHAR(16),Task.RealityEndTime,120),Task.PlanBaseQty,");
                }
                //生产人
                if (param.DimSumVal == "1" || param.DimSumVal == "5" || param.DimSumVal == "8" || param.DimSumVal == "9")
                {
                    // The user name comes from the INNER JOIN on ProductionUserID, so report rows
                    // without a matching user never show up in any dimension.
                    field += string.Format(@",U.UserName AS ProductionUser");
                    fieldRemoveLast += string.Format(@"U.UserName,");
                }
                // Value 1 is the most detailed view, adding unit, report times, wages and audit
                // columns for each bill.
                if (param.DimSumVal == "1")
                {
                    // WorkHour and WorkMinute are summed, while the wage and audit columns are
                    // grouped as they are. Au comes from a LEFT JOIN, so AuUserName can be NULL
                    // when no auditor matches.
                    field += string.Format(@",Unit.UnitName,CONVERT(NVARCHAR(16),RWB.ReportWorkBeginTime,120) AS ReportWorkBeginTime,CONVERT(NVARCHAR(16),RWB.ReportWorkEndTime,120) AS ReportWorkEndTime,CONVERT(NVARCHAR(16),RWB.CreateTime,120) AS CreateTime,SUM(RWB.WorkHour) WorkHour, SUM(RWB.WorkMinute) WorkMinute,RWB.WagePricingWay,dbo.FN_Aps_NumberClearZero(RWB.WagesPrice) as WagesPrice,dbo.FN_Aps_NumberClearZero(RWB.WagesTotal) as WagesTotal,RWB.BillAudit,
RWB.AuditTime,Au.UserName AS AuUserName");
                    // Must list every non-aggregated column added above, with the same CONVERT
                    // expressions.
                    fieldRemoveLast += string.Format(@"Unit.UnitName,CONVERT(NVARCHAR(16),RWB.ReportWorkBeginTime,120),CONVERT(NVARCHAR(16),RWB.ReportWorkEndTime,120),CONVERT(NVARCHAR(16),RWB.CreateTime,120),RWB.WagePricingWay,RWB.WagesPrice,RWB.WagesTotal,RWB.BillAudit,RWB.AuditTime,Au.UserName,");

                }
                // Removes the trailing comma left by the last fragment; with no dimension matched
                // the GROUP BY is just RWB.BillID.
                fieldRemoveLast = fieldRemoveLast.TrimEnd(',');

                #endregion
                #endregion
                #region 所有程序

                //获取报表数据
                string sql = $@"--表头动态列
                                    SELECT BD.DefectsName  FROM Aps_Bill_ReportWorkBillData RWB 
                                    INNER JOIN  Aps_Bill_ReportWorkBillDefects D ON RWB.BillID = D.BillID
                                    INNER JOIN dbo.Aps_Bas_Defects BD ON BD.DefectsID = D.DefectsID
                                    INNER JOIN dbo.Aps_Bas_PType P ON P.PTypeID = RWB.ProductPTypeID
                                    INNER JOIN Aps_Bill_WorkOrderIndex WOI ON WOI.BillID = RWB.WorkOrderBillID 
                                    INNER JOIN dbo.Aps_Bas_Process Pr ON Pr.ProcessID = RWB.TaskProcessID
                                    INNER JOIN dbo.Aps_Bill_TaskIndex Task ON Task.BillID = RWB.TaskBillID AND Task.Deleted='0'
                                    INNER JOIN dbo.Aps_Sys_User U ON U.LoginID = RWB.ProductionUserID
                                    INNER JOIN dbo.Aps_Bas_Unit Unit ON Unit.UnitID = RWB.PTypeUnitID
                                    LEFT JOIN  Aps_Sys_User Au ON AU.LoginID = RWB.AuditLoginID
                                    WHERE 1=1 AND RWB.Deleted='0' AND RWB.BillAudit = 1 " + whereStr + $@"
                                    GROUP BY BD.DefectsName

--列表数据
SELECT " + field + $@"  into #WebDefectDetailTab  FROM Aps_Bill_ReportWorkBillData  RWB
INNER JOIN dbo.Aps_Bas_PType P ON P.PTypeID = RWB.ProductPTypeID
INNER JOIN Aps_Bill_WorkOrderIndex WOI ON WOI.BillID = RWB.WorkOrderBillID 
INNER JOIN dbo.Aps_Bas_Process Pr ON Pr.ProcessID = RWB.TaskProcessID
INNER JOIN dbo.Aps_Bill_TaskIndex Task ON Task.BillID = RWB.TaskBillID AND Task.Deleted='0'
INNER JOIN dbo.Aps_Sys_User U ON U.LoginID = RWB.ProductionUserID
INNER JOIN dbo.Aps_Bas_Unit Unit ON Unit.UnitID = RWB.PTypeUnitID
LEFT JOIN  Aps_Sys_User Au ON AU.LoginID = RWB.AuditLoginID
WHERE 1=1 AND RWB.Deleted='0' AND RWB.BillAudit = 1 " + whereStr + @"
GROUP BY  " + fieldRemoveLast + @"
SELECT * FROM #WebDefectDetailTab WHERE 1=1 " + $@" AND  RowIndex  BETWEEN " + ((param.Page - 1) * param.PageSize + 1).ToString() + @" AND " + (param.Page * param.PageSize).ToString() + $@";
SELECT COUNT(*) as total FROM #WebDefectDetailTab;
DROP TABLE #WebDefectDetailTab
";

                #endregion
                // Every named parameter is always supplied, even when its clause was not appended.
                // Null time bounds become "" to match the "= ''" tests in the range clauses. A
                // null text filter becomes "%%", but only when its LIKE clause is unused.
                var dynameter = new
                {
                    WorkBillCode = "%" + param.WorkBillCode + "%",   //作业计划单
                    PtypeCode = "%" + param.PtypeCode + "%",  //产物编码
                    PtypeName = "%" + param.PtypeName + "%",  //产物名称
                    Standard = "%" + param.Standard + "%",    //产物规格
                    ProcessCode = "%" + param.ProcessCode + "%",  //工序编码
                    ProductionUserID = param.ProductionUserID, //报工人
                    ProcessID = param.ProcessID, //工序
                    ReportWorkBeginTimeBegin = param.ReportWorkBeginTimeBegin ?? "",
                    ReportWorkBeginTimeEnd = param.ReportWorkBeginTimeEnd ?? "",
                    ReportWorkEndTimeBegin = param.ReportWorkEndTimeBegin ?? "",
                    ReportWorkEndTimeEnd = param.ReportWorkEndTimeEnd ?? "",
                    ReportWorkCreateTimeBegin = param.ReportWorkCreateTimeBegin ?? "",
                    ReportWorkCreateTimeEnd = param.ReportWorkCreateTimeEnd ?? "",
                };
                // Opens a context on the database named by ZTDBName. The using block covers both
                // the batch and every per-row query below, which share this context.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(param.ZTDBName))
                {
                    // The batch yields, in order, the grouped defect names, the page rows and the
                    // count; SELECT INTO returns no result set. The page is RowIndex from
                    // (Page-1)*PageSize+1 to Page*PageSize: Page 3, PageSize 20 gives rows 41 to
                    // 60. The temp table is dropped at the end of the batch.
                    arrDatas = db.ExecuteProcedureEx(sql, dynameter);

                    //总条数
                    total = arrDatas[2].Rows[0]["total"].ToString();

                    // An empty page leaves dataResult empty, but the total and the header table
                    // are still returned.
                    if (arrDatas[1].Rows.Count > 0)
                    {
                        foreach (DataRow dr in arrDatas[1].Rows)
                        {
                            // Which columns exist depends on DimSumVal, so every optional column
                            // is read only when present; otherwise it is returned as "".
                            BackDefectDetailListModel backDefectDetailList = new BackDefectDetailListModel();
                            // RowIndex and BillID are always selected, so they are read without a
                            // column check.
                            backDefectDetailList.RowIndex = dr["RowIndex"].ToString();
                            backDefectDetailList.BillID = dr["BillID"].ToString();
                            //报工数量
                            backDefectDetailList.ReportCount = dr["ReportCount"].ToString();
                            //合格数量 
                            backDefectDetailList.GoodBaseQty = dr["GoodBaseQty"].ToString();
                            //不良品数量
                            backDefectDetailList.DefectsBaseQty = dr["DefectsBaseQty"].ToString();
                            //不良品率
                            backDefectDetailList.DefectsRate = dr["DefectsRate"].ToString();
                            //判断返回表里是否有这个值
                            backDefectDetailList.PTypeCode = arrDatas[1].Columns.Contains("PTypeCode") ? dr["PTypeCode"].ToString() : "";
                            backDefectDetailList.PTypeName = arrDatas[1].Columns.Contains("PTypeName") ? dr["PTypeName"].ToString() : "";
                            backDefectDetailList.Standard = arrDatas[1].Columns.Contains("Standard") ? dr["Standard"].ToString() : "";
                            backDefectDetailList.WorkBillCode = arrDatas[1].Columns.Contains("WorkBillCode") ? dr["WorkBillCode"].ToString() : "";
                            backDefectDetailList.WorkPlanBaseQty = arrDatas[1].Columns.Contains("WorkPlanBaseQty") ? dr["WorkPlanBaseQty"].ToString() : "";
                            backDefectDetailList.WorkBillState = arrDatas[1].Columns.Contains("WorkBillState") ? dr["WorkBillState"].ToString() : "";
                            backDefectDetailList.WorkPlanBeginTime = arrDatas[1].Columns.Contains("WorkPlanBeginTime") ? dr["WorkPlanBeginTime"].ToString() : "";
                            backDefectDetailList.WorkPlanEndTime = arrDatas[1].Columns.Contains("WorkPlanEndTime") ? dr["WorkPlanEndTime"].ToString() : "";
                            backDefectDetailList.WorkRealityBeginTime = arrDatas[1].Columns.Contains("WorkRealityBeginTime") ? dr["WorkRealityBeginTime"].ToString() : "";
                            backDefectDetailList.WorkRealityEndTime = arrDatas[1].Columns.Contains("WorkRealityEndTime") ? dr["WorkRealityEndTime"].ToString() : "";
                            backDefectDetailList.WorkComment = arrDatas[1].Columns.Contains("WorkComment") ? dr["WorkComment"].ToString() : "";
                            backDefectDetailList.ProcessName = arrDatas[1].Columns.Contains("ProcessName") ? dr["ProcessName"].ToString() : "";
                            backDefectDetailList.ProcessCode = arrDatas[1].Columns.Contains("ProcessCode") ? dr["ProcessCode"].ToString() : "";
                            backDefectDetailList.ReportWorkQtyRatio = arrDatas[1].Columns.Contains("ReportWorkQtyRatio") ? dr["ReportWorkQtyRatio"].ToString() : "";
                            backDefectDetailList.TaskBillState = arrDatas[1].Columns.Contains("TaskBillState") ? dr["TaskBillState"].ToString() : "";
                            backDefectDetailList.TaskPlanBeginTime = arrDatas[1].Columns.Contains("TaskPlanBeginTime") ? dr["TaskPlanBeginTime"].ToString() : "";
                            backDefectDetailList.TaskPlanEndTime = arrDatas[1].Columns.Contains("TaskPlanEndTime") ? dr["TaskPlanEndTime"].ToString() : "";
                            backDefectDetailList.TaskRealityBeginTime = arrDatas[1].Columns.Contains("TaskRealityBeginTime") ? dr["TaskRealityBeginTime"].ToString() : "";
                            backDefectDetailList.TaskRealityEndTime = arrDatas[1].Columns.Contains("TaskRealityEndTime") ? dr["TaskRealityEndTime"].ToString() : "";
                            backDefectDetailList.TaskPlanBaseQty = arrDatas[1].Columns.Contains("TaskPlanBaseQty") ? dr["TaskPlanBaseQty"].ToString() : "";
                            backDefectDetailList.ProductionUser = arrDatas[1].Columns.Contains("ProductionUser") ? dr["ProductionUser"].ToString() : "";
                            backDefectDetailList.UnitName = arrDatas[1].Columns.Contains("UnitName") ? dr["UnitName"].ToString() : "";
                            backDefectDetailList.ReportWorkBeginTime = arrDatas[1].Columns.Contains("ReportWorkBeginTime") ? dr["ReportWorkBeginTime"].ToString() : "";
                            backDefectDetailList.ReportWorkEndTime = arrDatas[1].Columns.Contains("ReportWorkEndTime") ? dr["ReportWorkEndTime"].ToString() : "";
                            backDefectDetailList.CreateTime = arrDatas[1].Columns.Contains("CreateTime") ? dr["CreateTime"].ToString() : "";
                            backDefectDetailList.WorkHour = arrDatas[1].Columns.Contains("WorkHour") ? dr["WorkHour"].ToString() : "";
                            backDefectDetailList.WorkMinute = arrDatas[1].Columns.Contains("WorkMinute") ? dr["WorkMinute"].ToString() : "";
                            backDefectDetailList.WagePricingWay = arrDatas[1].Columns.Contains("WagePricingWay") ? dr["WagePricingWay"].ToString() : "";
                            backDefectDetailList.WagesPrice = arrDatas[1].Columns.Contains("WagesPrice") ? dr["WagesPrice"].ToString() : "";
                            backDefectDetailList.WagesTotal = arrDatas[1].Columns.Contains("WagesTotal") ? dr["WagesTotal"].ToString() : "";
                            // When BillAudit comes back as a boolean, ToString gives
                            // "True"/"False", and lowering gives "true"/"false".
                            backDefectDetailList.BillAudit = arrDatas[1].Columns.Contains("BillAudit") ? dr["BillAudit"].ToString().ToLower() : "";
                            backDefectDetailList.AuditTime = arrDatas[1].Columns.Contains("AuditTime") ? dr["AuditTime"].ToString() : "";
                            backDefectDetailList.AuUserName = arrDatas[1].Columns.Contains("AuUserName") ? dr["AuUserName"].ToString() : "";
                            // Runs one query per page row, so PageSize sets the number of round
                            // trips. It groups this bill's defect rows by defect name and returns
                            // quantity and rate. ReportCount's text is placed into the SQL: when
                            // it is 0 the rate is '0', otherwise defect qty / ReportCount * 100.
                            // Example: ReportCount 50 and a defect qty of 5 gives 10.
                            defectsDatas = db.QueryDataTable("--动态列的数据\r\nSELECT BD.DefectsName,dbo.FN_Aps_NumberClearZero(SUM(D.DefectsBaseQty)) GoodDefectsQty,CASE WHEN " + dr["ReportCount"]?.ToString() + " = '0' THEN  '0' ELSE dbo.FN_Aps_NumberClearZero(cast((SUM(D.DefectsBaseQty) / " + dr["ReportCount"]?.ToString() + ") * 100 as NUMERIC(28," + ConfigValue + "))) END DefectsRate  FROM Aps_Bill_ReportWorkBillData RWB\r\nINNER JOIN  Aps_Bill_ReportWorkBillDefects D ON RWB.BillID = D.BillID\r\nINNER JOIN dbo.Aps_Bas_Defects BD ON BD.DefectsID = D.DefectsID\r\nINNER JOIN dbo.Aps_Bas_PType P ON P.PTypeID = RWB.ProductPTypeID\r\nINNER JOIN Aps_Bill_WorkOrderIndex WOI ON WOI.BillID = RWB.WorkOrderBillID \r\nINNER JOIN dbo.Aps_Bas_Process Pr ON Pr.ProcessID = RWB.TaskProcessID\r\nINNER JOIN dbo.Aps_Bill_TaskIndex Task ON Task.BillID = RWB.TaskBillID AND Task.Deleted='0'\r\nINNER JOIN dbo.Aps_Sys_User U ON U.LoginID = RWB.ProductionUserID\r\nINNER JOIN dbo.Aps_Bas_Unit Unit ON Unit.UnitID = RWB.PTypeUnitID\r\nLEFT JOIN  Aps_Sys_User Au ON AU.LoginID = RWB.AuditLoginID\r\nWHERE RWB.Deleted='0' AND RWB.BillAudit = 1 AND  RWB.BillID = @BillID \r\nGROUP BY RWB.BillID,BD.DefectsName,P.PTypeCode,P.PTypeName,P.Standard,WOI.BillCode,WOI.BillState,WOI.PlanBeginTime,WOI.PlanEndTime,WOI.RealityBeginTime,WOI.RealityEndTime,\r\nWOI.Comment,Pr.ProcessName,Pr.ProcessCode,Pr.ReportWorkQtyRatio,Task.BillState,Task.PlanBeginTime,Task.PlanEndTime,Task.RealityBeginTime,Task.RealityEndTime," +
                                                 "\r\nU.UserName,Unit.UnitName,RWB.ReportWorkBeginTime,RWB.ReportWorkEndTime,RWB.CreateTime,RWB.WagePricingWay,RWB.WagesPrice,RWB.WagesTotal,RWB.BillAudit,RWB.AuditTime,Au.UserName", new { BillID = dr["BillID"].ToString() });
                            // Holds this row's defect cells in header order.
                            List<BackDefectDataInfo> defectData = new List<BackDefectDataInfo>();
                            // A bill with no defect rows gets an empty DefectData rather than one
                            // blank cell per header.
                            if (defectsDatas.Rows.Count > 0)
                            {
                                // Walks the header names, not the bill's own defects, so each
                                // row's DefectData has the same length and order as Table1. Names
                                // this bill lacks keep their quantity and rate unset.
                                foreach (DataRow dt in arrDatas[0].Rows)
                                {
                                    BackDefectDataInfo backDefectDataInfo = new BackDefectDataInfo();
                                    backDefectDataInfo.DefectsName = dt["DefectsName"].ToString();
                                    foreach (DataRow dr1 in defectsDatas.Rows)
                                    {
                                        // Names are matched by exact string comparison; if several
                                        // rows share a name, the last one wins.
                                        if (dt["DefectsName"].ToString() == dr1["DefectsName"].ToString())
                                        {
                                            backDefectDataInfo.GoodDefectsQty = dr1["GoodDefectsQty"].ToString();
                                            backDefectDataInfo.DefectsRate = dr1["DefectsRate"].ToString();
                                        }
                                    }
                                    defectData.Add(backDefectDataInfo);
                                }
                            }
                            // Attached even when empty, so every returned row carries a DefectData
                            // list.
                            backDefectDetailList.DefectData = defectData;
                            dataResult.Add(backDefectDetailList);
                        }
                    }
                    // Table1 is returned as the raw DataTable of header names, so the caller
                    // builds the dynamic columns from it. Table2 holds rows whose DefectData
                    // follows the same order.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new
                    {
                        TotalCount = total,      //总条数
                        Table1 = arrDatas[0],    //动态列数据
                        Table2 = dataResult      //列表数据
                    });
                }
            }
            catch (Exception e)
            {
                // Three empty slots, the same shape as the data array, returned with the ERROR
                // code.
                DataTable[] array = new DataTable[3];
                // Logs the full exception text, stack trace included; the caller gets only the
                // ERROR code.
                Logger.Error(e.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", array);
            }
        }
    }
}
