/*
 * Builds and runs two paged SQL Server reports for web list screens from a JSON request. The first
 * gives production quantities of audited work reports, summarized at one of four levels; the
 * second gives each defect type's share of the defect quantity. Each method deserializes
 * this.Param into its request model, appends optional filters as parameterized SQL fragments,
 * opens a context for the database named by ZTDBName and runs one batch that fills a temp table,
 * counts it and returns one page. The decimal scale of rate columns comes from GetSysPoint for the
 * same database. Each method returns the count as a string plus the page table, or logs and
 * returns an error result.
 */
using Carpa.Dependency;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using System;
using System.Data;
using TelriDor.DbConnection;
using Newtonsoft.Json;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Sums good and defect base quantities of reports that are audited and not deleted, groups
        /// them at the level DimSumVal picks, and computes good and defect percentages per group.
        /// Rows are numbered newest first by the latest report creation time in each group, then
        /// cut to the requested page.
        /// </summary>
        public ExecuteResult WebProductionQtyList()
        {
            try
            {
                // Param's string form is the JSON request; malformed JSON throws here and is
                // handled by the catch below.
                WebProductionQtyListModel param = JsonConvert.DeserializeObject<WebProductionQtyListModel>(this.Param.ToString());
                DataTable[] dt = new DataTable[2];
                DataTable dtx = new DataTable();
                var total = "0";
                string Where = string.Empty;

                // Each filter adds an AND clause only when its value is present; the list filters
                // read Count, so these lists must be non-null. Values are bound by name from the
                // anonymous object built below rather than pasted into the SQL.
                if (param.PtypeIds.Count > 0)
                {
                    Where = Where + " AND P.PtypeID IN @PtypeIds";
                }

                if (param.ProcessIds.Count > 0)
                {
                    Where = Where + " AND PS.ProcessID IN @ProcessIds";
                }

                if (param.ProductionUserID.Count > 0)
                {
                    Where = Where + " AND RWB.ProductionUserID IN @ProductionUserID";
                }

                // Text filters match anywhere in the field because their bound values are wrapped
                // in % below.
                if (!string.IsNullOrEmpty(param.PtypeName))
                {
                    Where += $" AND P.PTypeName Like @PtypeName";
                }
                if (!string.IsNullOrEmpty(param.PtypeCode))
                {
                    Where += $" AND P.PTypeCode Like @PtypeCode";
                }
                if (!string.IsNullOrEmpty(param.WorkBillCode))
                {
                    Where += $" AND WOI.BillCode Like @WorkBillCode";
                }
                if (!string.IsNullOrEmpty(param.WorkBillState))
                {
                    Where = Where + " AND WOI.BillState=@WorkBillState";
                }

                // A time range applies only when both ends are given. The column is turned into
                // yyyy-mm-dd hh:mi:ss text (style 120) and compared as a string, so the bounds
                // must use the same layout for BETWEEN to order correctly.
                if (!string.IsNullOrEmpty(param.ReportWorkBeginTimeBegin) && !string.IsNullOrEmpty(param.ReportWorkBeginTimeEnd))
                {
                    Where = Where + " AND CONVERT(NVARCHAR(50), RWB.ReportWorkBeginTime,120) BETWEEN @ReportWorkBeginTimeBegin AND @ReportWorkBeginTimeEnd";
                }
                if (!string.IsNullOrEmpty(param.ReportWorkEndTimeBegin) && !string.IsNullOrEmpty(param.ReportWorkEndTimeEnd))
                {
                    Where = Where + " AND CONVERT(NVARCHAR(50),RWB.ReportWorkEndTime,120)  BETWEEN @ReportWorkEndTimeBegin AND @ReportWorkEndTimeEnd";
                }
                if (!string.IsNullOrEmpty(param.ReportWorkCreateTimeBegin) && !string.IsNullOrEmpty(param.ReportWorkCreateTimeEnd))
                {
                    Where = Where + " AND CONVERT(NVARCHAR(50),RWB.CreateTime,120)  BETWEEN @ReportWorkCreateTimeBegin AND @ReportWorkCreateTimeEnd";
                }

                var ShowColumn = string.Empty;
                string GroupByWhere = string.Empty;

                var sumNb = 8;
                // The second row of the system point settings supplies the decimal scale used in
                // NUMERIC(28, scale) for the rate columns; the 8 assigned first is replaced here.
                sumNb = GetSysPoint(param.ZTDBName).Rows[1]["ConfigValue"].ParseToInt(0);

                // DimSumVal picks the grouping: 1 by product, 2 by product and process, 3 by
                // product and work order, 4 by product, work order, process and task. Every
                // selected non-aggregate column also appears in the GROUP BY, as SQL Server
                // requires, which is why the CONVERT expressions are repeated there exactly.
                if (param.DimSumVal == "1")
                {
                    // ReportNum is good plus defects. Example: good 90 and defects 10 give
                    // ReportNum 100, GoodBaseQtyRate 90 and DefectsBaseQtyRate 10, cast to the
                    // configured scale. In this branch NULLIF turns a zero total into NULL, so a
                    // group with nothing reported gets a NULL rate instead of a division error.
                    ShowColumn = $@" P.PTypeID,P.PTypeName,P.PTypeCode,P.Standard,P.Type,Unit.UnitName,dbo.FN_Aps_NumberClearZero(SUM(RWB.GoodBaseQty)+SUM(RWB.DefectsBaseQty))  ReportNum,dbo.FN_Aps_NumberClearZero(SUM(RWB.GoodBaseQty))  GoodBaseQty,dbo.FN_Aps_NumberClearZero(SUM(RWB.DefectsBaseQty)) DefectsBaseQty,
                                                    dbo.FN_Aps_NumberClearZero(cast((SUM(RWB.GoodBaseQty) / NULLIF(SUM(RWB.GoodBaseQty)+SUM(RWB.DefectsBaseQty),0))*100 as NUMERIC(28,{sumNb}))) as  GoodBaseQtyRate, dbo.FN_Aps_NumberClearZero(cast((SUM(RWB.DefectsBaseQty)/ NULLIF(SUM(RWB.GoodBaseQty)+SUM(RWB.DefectsBaseQty),0))*100 as NUMERIC(28,{sumNb}))) as  DefectsBaseQtyRate";
                    GroupByWhere = $@"   GROUP BY  P.PTypeID,P.PTypeName,P.PTypeCode,P.Standard,P.Type,Unit.UnitName  ";
                }
                else if (param.DimSumVal == "2")
                {
                    // Same sums and rates as the product level, with process code and name added
                    // to the grouping, so one product appears once per process it was reported in.
                    ShowColumn = $@" P.PTypeID,P.PTypeName,P.PTypeCode,P.Standard,P.Type,Unit.UnitName,PS.ProcessCode,PS.ProcessName,dbo.FN_Aps_NumberClearZero(SUM(RWB.GoodBaseQty)+SUM(RWB.DefectsBaseQty)) ReportNum,dbo.FN_Aps_NumberClearZero(SUM(RWB.GoodBaseQty)) GoodBaseQty,dbo.FN_Aps_NumberClearZero(SUM(RWB.DefectsBaseQty)) DefectsBaseQty,
                                                    dbo.FN_Aps_NumberClearZero(cast((SUM(RWB.GoodBaseQty) / (SUM(RWB.GoodBaseQty)+SUM(RWB.DefectsBaseQty)))*100 as NUMERIC(28,{sumNb}))) as  GoodBaseQtyRate, dbo.FN_Aps_NumberClearZero(cast((SUM(RWB.DefectsBaseQty)/ (SUM(RWB.GoodBaseQty)+SUM(RWB.DefectsBaseQty)))*100 as NUMERIC(28,{sumNb}))) as  DefectsBaseQtyRate";
                    GroupByWhere = $@"   GROUP BY P.PTypeID,P.PTypeCode,P.PTypeName,P.Standard,P.Type,Unit.UnitName,PS.ProcessCode,PS.ProcessName  ";
                }
                else if (param.DimSumVal == "3")
                {
                    // Work order times are formatted to 16 characters of style 120, which keeps
                    // date and time to the minute; WorkPlanBaseQty is the work order's own
                    // quantity, not a sum.
                    ShowColumn = $@" P.PTypeID,P.PTypeName,P.PTypeCode,P.Standard,P.Type,Unit.UnitName,WOI.BillCode as WorkBillCode,WOI.BillState AS WorkBillState,CONVERT(NVARCHAR(16),WOI.PlanBeginTime ,120) as WorkPlanBeginTime,CONVERT(NVARCHAR(16),WOI.PlanEndTime,120) AS WorkPlanEndTime,dbo.FN_Aps_NumberClearZero(WOI.PlanBaseQty) AS WorkPlanBaseQty,CONVERT(NVARCHAR(16),WOI.RealityBeginTime,120) as WrokRealityBeginTime,CONVERT(NVARCHAR(16),WOI.RealityEndTime,120) as WorkRealityEndTime,WOI.Comment AS WorkBillComment,dbo.FN_Aps_NumberClearZero(SUM(RWB.GoodBaseQty)+SUM(RWB.DefectsBaseQty)) ReportNum,dbo.FN_Aps_NumberClearZero(SUM(RWB.GoodBaseQty)) GoodBaseQty,dbo.FN_Aps_NumberClearZero(SUM(RWB.DefectsBaseQty)) DefectsBaseQty,
                                                    dbo.FN_Aps_NumberClearZero(cast((SUM(RWB.GoodBaseQty) / (SUM(RWB.GoodBaseQty)+SUM(RWB.DefectsBaseQty)))*100 as NUMERIC(28,{sumNb}))) as  GoodBaseQtyRate, dbo.FN_Aps_NumberClearZero(cast((SUM(RWB.DefectsBaseQty)/ (SUM(RWB.GoodBaseQty)+SUM(RWB.DefectsBaseQty)))*100 as NUMERIC(28,{sumNb}))) as  DefectsBaseQtyRate";
                    GroupByWhere = $@"   GROUP BY  P.PTypeID,P.PTypeName,P.PTypeCode,P.Standard,P.Type,Unit.UnitName,WOI.BillCode,WOI.BillState,CONVERT(NVARCHAR(16),WOI.PlanBeginTime,120),CONVERT(NVARCHAR(16),WOI.PlanEndTime,120),
                                                    CONVERT(NVARCHAR(16),WOI.RealityBeginTime,120),CONVERT(NVARCHAR(16),WOI.RealityEndTime,120),WOI.Comment,WOI.PlanBaseQty  ";
                }
                else if (param.DimSumVal == "4")
                {
                    // Task level adds process and task fields, including the process
                    // ReportWorkQtyRatio and the task's plan and actual times, so each row is one
                    // task of one work order.
                    ShowColumn = $@"  P.PTypeID,P.PTypeName,P.Standard,P.PTypeCode,P.Type,Unit.UnitName,WOI.BillCode as WorkBillCode,WOI.BillState AS WorkBillState,CONVERT(NVARCHAR(16),WOI.PlanBeginTime ,120) as WorkPlanBeginTime,CONVERT(NVARCHAR(16),WOI.PlanEndTime ,120) AS WorkPlanEndTime,
                                                     dbo.FN_Aps_NumberClearZero(WOI.PlanBaseQty) AS WorkPlanBaseQty,CONVERT(NVARCHAR(16),WOI.RealityBeginTime,120) WrokRealityBeginTime,CONVERT(NVARCHAR(16),WOI.RealityEndTime,120)  AS WorkRealityEndTime,WOI.Comment AS WorkBillComment,PS.ProcessCode,PS.ProcessName,Task.BillState AS TaskBillState,PS.ReportWorkQtyRatio,
                                                     dbo.FN_Aps_NumberClearZero(Task.PlanBaseQty) AS TaskPlanBaseQty,CONVERT(NVARCHAR(16),Task.PlanBeginTime,120) AS TaskPlanBeginTime,CONVERT(NVARCHAR(16),Task.PlanEndTime,120) AS TaskPlanEndTime,CONVERT(NVARCHAR(16),Task.RealityBeginTime,120) AS TaskRealityBeginTime,CONVERT(NVARCHAR(16),Task.RealityEndTime,120) AS TaskRealityEndTime,dbo.FN_Aps_NumberClearZero(SUM(RWB.GoodBaseQty)+SUM(RWB.DefectsBaseQty)) ReportNum,dbo.FN_Aps_NumberClearZero(SUM(RWB.GoodBaseQty)) GoodBaseQty,dbo.FN_Aps_NumberClearZero(SUM(RWB.DefectsBaseQty)) DefectsBaseQty,
                                                     dbo.FN_Aps_NumberClearZero(cast((SUM(RWB.GoodBaseQty) / (SUM(RWB.GoodBaseQty)+SUM(RWB.DefectsBaseQty)))*100 as NUMERIC(28,{sumNb}))) as  GoodBaseQtyRate, dbo.FN_Aps_NumberClearZero(cast((SUM(RWB.DefectsBaseQty)/ (SUM(RWB.GoodBaseQty)+SUM(RWB.DefectsBaseQty)))*100 as NUMERIC(28,{sumNb}))) as  DefectsBaseQtyRate";
                    GroupByWhere = $@"    GROUP BY P.PTypeID,P.PTypeName,P.PTypeCode,P.Standard,P.Type,Unit.UnitName,WOI.BillCode,WOI.BillState,CONVERT(NVARCHAR(16),WOI.PlanBeginTime,120),CONVERT(NVARCHAR(16),WOI.PlanEndTime,120),
                                                     CONVERT(NVARCHAR(16),WOI.RealityBeginTime,120),CONVERT(NVARCHAR(16),WOI.RealityEndTime,120),WOI.Comment,PS.ProcessCode,PS.ProcessName,Task.BillState,PS.ReportWorkQtyRatio,
                                                     CONVERT(NVARCHAR(16),Task.PlanBeginTime,120),CONVERT(NVARCHAR(16),Task.PlanEndTime,120),CONVERT(NVARCHAR(16),Task.RealityBeginTime,120),CONVERT(NVARCHAR(16),Task.RealityEndTime,120),WOI.PlanBaseQty,Task.PlanBaseQty  ";
                }


                #region 拼接参数
                // LIKE values are wrapped in % for contains-matching; these names match the @
                // placeholders in Where, and values whose clause was not added are simply not
                // referenced.
                var p = new
                {
                    WorkBillCode = "%" + param.WorkBillCode + "%",
                    PtypeName = "%" + param.PtypeName + "%",
                    PtypeCode = "%" + param.PtypeCode + "%",
                    PtypeIds = param.PtypeIds,
                    ProcessIds = param.ProcessIds,
                    ProductionUserID = param.ProductionUserID,
                    WorkBillState = param.WorkBillState,
                    ReportWorkBeginTimeBegin = param.ReportWorkBeginTimeBegin,
                    ReportWorkBeginTimeEnd = param.ReportWorkBeginTimeEnd,
                    ReportWorkEndTimeBegin = param.ReportWorkEndTimeBegin,
                    ReportWorkEndTimeEnd = param.ReportWorkEndTimeEnd,
                    ReportWorkCreateTimeBegin = param.ReportWorkCreateTimeBegin,
                    ReportWorkCreateTimeEnd = param.ReportWorkCreateTimeEnd
                };
                #endregion

                // The context targets the database named by ZTDBName and is disposed when the
                // using block ends, including on the return inside it.
                using (var db = this.Manger.Resolve<IDbContextFactory>().CreateDbContext(param.ZTDBName))
                {
                    // One batch: the grouped select goes INTO a temp table so the count and the
                    // page read the same rows, then the table is dropped. Page bounds are computed
                    // in C# and Page is 1-based: Page 2 with PageSize 20 selects RowIndex 21
                    // through 40.
                    var GetColumSql = string.Format(@"SELECT  ROW_NUMBER() OVER(ORDER BY MAX(RWB.CreateTime) DESC) AS RowIndex, " + ShowColumn + $@"   INTO #WebProductionQty  FROM Aps_Bill_ReportWorkBillData RWB 
                                        INNER JOIN dbo.Aps_Bas_PType P ON RWB.ProductPTypeID = P.PTypeID
                                        INNER JOIN Aps_Bas_Unit Unit ON Unit.UnitID = RWB.PTypeUnitID
                                        INNER JOIN Aps_Bill_WorkOrderIndex WOI ON WOI.BillID = RWB.WorkOrderBillID
                                        INNER JOIN dbo.Aps_Bas_Process PS ON PS.ProcessID = RWB.TaskProcessID
                                        INNER JOIN Aps_Bill_TaskIndex Task ON Task.BillID = RWB.TaskBillID AND Task.Deleted='0'
                                        WHERE 1=1 AND RWB.Deleted ='0' AND RWB.BillAudit=1   " + Where + @"
                                        " + GroupByWhere + @"
                                        SELECT COUNT(*) as total FROM #WebProductionQty;
                                        SELECT * FROM #WebProductionQty WHERE 1=1  AND  RowIndex  BETWEEN " + ((param.Page - 1) * param.PageSize + 1) + " AND " + (param.Page * param.PageSize) + @";
                                        DROP TABLE #WebProductionQty");
                    // The result array holds one table per SELECT in the batch: index 0 is the
                    // count, index 1 is the page.
                    dt = db.ExecuteProcedureEx(GetColumSql, p);
                    if (dt.Length > 0)
                    {
                        total = dt[0].Rows[0]["total"].ToString();
                        dtx = dt[1];
                    }
                    // total is returned as text, staying "0" when no table came back, alongside
                    // the page rows.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { total, dtx });
                }
            }
            catch (Exception ex)
            {
                // The full exception text goes only to the log; the caller gets an ERROR code with
                // an empty payload.
                this.Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }

        /// <summary>
        /// Lists each defect type with its summed defect quantity and its percentage of all defect
        /// quantity in the filtered, audited, non-deleted reports, counting only defect lines whose
        /// IsStop is '0'. Rows are ordered by DefectsID and paged like the production list.
        /// </summary>
        public ExecuteResult WebDefectFbList()
        {
            try
            {
                WebDefectFbListModel param = JsonConvert.DeserializeObject<WebDefectFbListModel>(this.Param.ToString());
                DataTable[] dt = new DataTable[2];
                DataTable dtx = new DataTable();
                var total = "0";
                string Where = string.Empty;

                // Here report times are cut to 10 characters, the date only, so a range covers
                // whole days inclusively and the bounds are compared as yyyy-mm-dd text.
                if (!string.IsNullOrEmpty(param.ReportWorkBeginTimeBegin) && !string.IsNullOrEmpty(param.ReportWorkBeginTimeEnd))
                {
                    Where = Where + " AND CONVERT(NVARCHAR(10),RWB.ReportWorkBeginTime,120)  BETWEEN @ReportWorkBeginTimeBegin AND @ReportWorkBeginTimeEnd";
                }
                if (!string.IsNullOrEmpty(param.ReportWorkEndTimeBegin) && !string.IsNullOrEmpty(param.ReportWorkEndTimeEnd))
                {
                    Where = Where + " AND CONVERT(NVARCHAR(10),RWB.ReportWorkEndTime,120)  BETWEEN @ReportWorkEndTimeBegin AND @ReportWorkEndTimeEnd";
                }
                if (!string.IsNullOrEmpty(param.ReportWorkCreateTimeBegin) && !string.IsNullOrEmpty(param.ReportWorkCreateTimeEnd))
                {
                    Where = Where + " AND CONVERT(NVARCHAR(10),RWB.CreateTime,120)  BETWEEN @ReportWorkCreateTimeBegin AND @ReportWorkCreateTimeEnd";
                }

                using (var db = this.Manger.Resolve<IDbContextFactory>().CreateDbContext(param.ZTDBName))
                {
                    var sumNb = 8;
                    // Same setting as in the production list, passed to string.Format as {0} in
                    // the Rate cast.
                    sumNb = GetSysPoint(param.ZTDBName).Rows[1]["ConfigValue"].ParseToInt(0);
                    // @DefectsSum is computed first with the same joins and Where text as the
                    // grouped query, so each Rate is a share of the same filtered total. Example:
                    // defect A with 30 and defect B with 10 give @DefectsSum 40, so A's Rate is 75
                    // and B's is 25. The count's alias total is separate from the per-defect total
                    // column inside the temp table.
                    var GetColumSql = string.Format(@"DECLARE @DefectsSum NUMERIC(28,6)
                                         SELECT @DefectsSum = SUM(RWBD.DefectsBaseQty) FROM  Aps_Bill_ReportWorkBillData RWB 
                                         INNER JOIN  Aps_Bill_ReportWorkBillDefects RWBD ON RWB.BillID = RWBD.BillID
                                         INNER JOIN  Aps_Bas_Defects D ON RWBD.DefectsID =D.DefectsID 
                                         WHERE 1=1  AND RWB.BillAudit='1' AND RWB.Deleted ='0' AND RWBD.IsStop = '0' " + Where + @"

                                         SELECT ROW_NUMBER() OVER(ORDER BY D.DefectsID) AS RowIndex, D.DefectsID,D.DefectsName,D.DefectsCode,dbo.FN_Aps_NumberClearZero(cast((ISNULL(SUM(RWBD.DefectsBaseQty),0) / @DefectsSum)*100 as NUMERIC(28,{0}))) AS Rate,dbo.FN_Aps_NumberClearZero(ISNULL(SUM(RWBD.DefectsBaseQty),0)) total   INTO #WebDefectsFb FROM  Aps_Bill_ReportWorkBillData RWB 
                                         INNER JOIN  Aps_Bill_ReportWorkBillDefects RWBD ON RWB.BillID = RWBD.BillID
                                         INNER JOIN  Aps_Bas_Defects D ON RWBD.DefectsID =D.DefectsID 
                                         WHERE 1=1  AND RWB.BillAudit='1' AND RWB.Deleted ='0' AND RWBD.IsStop = '0' " + Where + @"
                                         GROUP BY D.DefectsID,D.DefectsName,D.DefectsCode

                                        SELECT COUNT(*) as total FROM #WebDefectsFb;
                                        SELECT * FROM #WebDefectsFb WHERE 1=1  AND  RowIndex  BETWEEN " + ((param.Page - 1) * param.PageSize + 1) + " AND " + (param.Page * param.PageSize) + @";
                                        DROP TABLE #WebDefectsFb", sumNb);
                    // Only the time parameters are bound, matching the only placeholders Where can
                    // contain here.
                    dt = db.ExecuteProcedureEx(GetColumSql, new
                    {
                        ReportWorkBeginTimeBegin = param.ReportWorkBeginTimeBegin,
                        ReportWorkBeginTimeEnd = param.ReportWorkBeginTimeEnd,
                        ReportWorkEndTimeBegin = param.ReportWorkEndTimeBegin,
                        ReportWorkEndTimeEnd = param.ReportWorkEndTimeEnd,
                        ReportWorkCreateTimeBegin = param.ReportWorkCreateTimeBegin,
                        ReportWorkCreateTimeEnd = param.ReportWorkCreateTimeEnd
                    });
                    // Reads the count from the first result table and the page from the second, as
                    // in the production list.
                    total = dt[0].Rows[0]["total"].ToString();
                    dtx = dt[1];
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { total, dtx });
                }
            }
            catch (Exception ex)
            {
                // As above, the error is logged and an ERROR result with an empty payload is
                // returned.
                this.Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }
    }
}
