/*
 * Builds and runs one batched SQL Server command that returns a filtered, sorted and paged list of
 * work orders, then maps the page rows into result objects. The JSON in Param is read into a
 * request model, and its state, search key, tab, sort list and filter list each append text to
 * separate clause strings (keyWhere, keyWhere2, orderBy, filterWhere, HavingWhere, TempWhere),
 * which are spliced into a single command. That command fills a temp table, returns totals, the
 * requested page and the visible custom column settings, in that order, and then drops the temp
 * table. For each page row, two more queries load that order's per-process progress and its custom
 * field values. EscapeSqlText quotes literal values for that SQL text, and GetSortDirection limits
 * each sort direction to ASC or DESC.
 */
using Carpa;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.Invoker.System;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker:BasicInvoker,IBasicInvoker
    {
        /// <summary>
        /// WEB获取作业单列表
        /// </summary>
        public ExecuteResult WebGetWorkBillList()
        {
            // Any exception raised below, whether from reading the JSON, the system settings
            // query, SQL building or execution, ends in the catch block and becomes an ERROR
            // result with an empty list.
            try
            {
                // If Param is null, ToString throws and the catch returns ERROR. If the JSON text
                // is the literal null, input is null and the first member access throws instead.
                var input = JsonConvert.DeserializeObject<WebGetWorkBillListModel>(Param.ToString());
                // This placeholder array is replaced by the array returned from
                // ExecuteProcedureEx. Its three slots match the three SELECT result sets the batch
                // produces.
                DataTable[] ds = new DataTable[3]; ;
                var sql = string.Empty;
                // Receives the totals result set, which goes back to the caller unchanged as
                // WorkState.
                var dtMain = new DataTable();
                // keyWhere holds conditions on work order, material and user columns. keyWhere2
                // holds conditions on the WorkingTime join. Both go into the WHERE clause ahead of
                // filterWhere, so all of them act before grouping.
                var keyWhere = string.Empty;
                var keyWhere2 = string.Empty;

                // The value "999" turns the state filter off. Any other value adds an equality
                // against the @BillState parameter bound from para.
                if (input.BillState != "999")
                {
                    keyWhere += " AND ABWOI.BillState = @BillState";
                }
                //关键字查询
                if (!string.IsNullOrEmpty(input.SearchKey) && !string.IsNullOrEmpty(input.SearchValue))
                {
                    // The four SearchKey checks compare the same string, so at most one branch
                    // runs, and an unknown key adds nothing. Each LIKE parameter in para is the
                    // search value wrapped in percent signs, so "A12" becomes "%A12%" and matches
                    // anywhere in the column.
                    if (input.SearchKey == "default")
                    {
                        // The default search ORs five columns, so a row is kept when any one of
                        // them contains the value.
                        keyWhere += " AND (ABWOI.BillCode like  @BillCode or  P.PTypeCode like @PTypeCode or  P.PTypeName like @PTypeName or p.Standard like @Standard or p.Comment like @Comment)";
                    }
                    if (input.SearchKey == "ptype")
                    {
                        // The material search covers code, name and standard, but not the comment
                        // column that the default search also checks.
                        keyWhere += " AND (P.PTypeCode like @PTypeCode or  P.PTypeName like @PTypeName or p.Standard like @Standard)";
                    }
                    if (input.SearchKey == "creator")
                    {
                        // The creator search matches the UserName column from the cj join, not the
                        // login ID that cj is joined on.
                        keyWhere += " AND cj.UserName like @UserName";
                    }
                    if (input.SearchKey == "comment")
                    {
                        keyWhere += " AND ABWOI.Comment like @Comment";
                    }
                }
                //TAB切换查询
                if (!string.IsNullOrEmpty(input.TabSearch))
                {
                    //已开工
                    if (input.TabSearch == "Started")
                    {
                        // Tab conditions are added with AND on top of the @BillState filter. With
                        // BillState "0" and the Started tab, both conditions must hold, so the
                        // result is empty.
                        keyWhere += " AND ABWOI.BillState  = '1'";
                    }
                    //未开工
                    if (input.TabSearch == "NotStarted")
                    {
                        // Literal state comparison for the tab labelled 未开工, used alongside any
                        // search and filter conditions.
                        keyWhere += " AND ABWOI.BillState  = '0'";
                    }
                    //紧急
                    if (input.TabSearch == "Urgent")
                    {
                        // Literal priority comparison for the tab labelled 紧急.
                        keyWhere += " AND ABWOI.BillPriority  = '3'";
                    }
                    //3日内到期
                    if (input.TabSearch == "DataEnd")
                    {
                        // DATEDIFF(DAY) counts calendar-day boundaries crossed, not full 24-hour
                        // spans. A plan end later today gives 0 and is excluded, tomorrow gives 1,
                        // and anything up to three boundaries ahead is included.
                        keyWhere += " AND DATEDIFF(DAY,GETDATE(),ABWOI.PlanEndTime) >0 AND DATEDIFF(DAY,GETDATE(),ABWOI.PlanEndTime) <= 3 ";
                    }
                    //到期
                    if (input.TabSearch == "Overdue")
                    {
                        // A late order leaves this tab once its good quantity reaches the planned
                        // quantity, even if PlanEndTime has passed.
                        keyWhere += " AND ABWOI.PlanEndTime <= GETDATE() AND ABWOI.GoodBaseQty < ABWOI.PlanBaseQty";
                    }
                    //完成(今天)
                    if (input.TabSearch == "Complete")
                    {
                        // Completion means the good quantity has reached the plan. keyWhere2 also
                        // requires the WorkingTime end time, which is the MAX over audited,
                        // undeleted reports, to fall on today's date. Style 121 cut to 10
                        // characters leaves only the yyyy-mm-dd part, so only the day is compared.
                        // Orders with no audited report have a NULL end time and drop out.
                        keyWhere += " AND ABWOI.GoodBaseQty >= ABWOI.PlanBaseQty";
                        keyWhere2 += " AND  CONVERT(NVARCHAR(10),WorkingTime.ReportWorkEndTime,121) = CONVERT(NVARCHAR(10),GETDATE(),121)  ";
                    }
                    //完成（当月）
                    if (input.TabSearch == "MonthComplete")
                    {
                        // The completion condition is the same as the Complete tab. Only the time
                        // window on the latest audited report end time changes.
                        keyWhere += " AND ABWOI.GoodBaseQty >= ABWOI.PlanBaseQty";
                        // This month window uses DateTime.Now on the application host, while every
                        // other tab uses GETDATE() on the database server. The bounds are
                        // concatenated through DateTime's default ToString, so the literal text
                        // follows the process culture's date format.
                        DateTime nowTime = DateTime.Now;
                        //得到本月的第一天
                        DateTime MonthFirstDay = new DateTime(nowTime.Year, nowTime.Month, 1);
                        //得到本月的最后一天
                        DateTime MonthLastDay = MonthFirstDay.AddMonths(1).AddDays(-1);
                        // The month bounds are written as date literals. In March, for example,
                        // they are from 1 March up to, but not including, 1 April.
                        keyWhere2 += " AND WorkingTime.ReportWorkEndTime >= '" + MonthFirstDay + "' AND WorkingTime.ReportWorkEndTime < '" + MonthLastDay.AddDays(1) + "'  ";
                    }
                }
                // Every LIKE parameter gets the same wrapped search value whether or not its
                // clause was added. A null SearchValue yields "%%". LoginID is used only by the
                // column settings query at the end of the batch.
                var para = new
                {
                    BillState = input.BillState,
                    BillCode = "%" + input.SearchValue + "%",
                    PTypeCode = "%" + input.SearchValue + "%",
                    PTypeName = "%" + input.SearchValue + "%",
                    Standard = "%" + input.SearchValue + "%",
                    Comment = "%" + input.SearchValue + "%",
                    UserName = "%" + input.SearchValue + "%",
                    LoginID = input.LoginID
                };
                // The database context is chosen per request by ZTDBName. The row-mapping loop
                // with its per-row queries sits inside this using block because it needs the
                // context before it is disposed.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(input.ZTDBName))
                {
                    // 8 is only a starting value. The next line replaces it with the ConfigValue
                    // of the second row returned by GetSysPoint, and a result with fewer than two
                    // rows throws an index exception that the catch handles.
                    int SmallPoint = 8;
                    SmallPoint = GetSysPoint(input.ZTDBName).Rows[1]["ConfigValue"].ParseToInt();
                    // SmallPoint is spliced into every NUMERIC(28, n) cast as the scale, so it
                    // sets how many decimals the sums and rates keep before FN_Aps_NumberClearZero
                    // is applied.
                    var orderBy = string.Empty;
                    //动态排序处理
                    if (input.SortDataList != null && input.SortDataList.Count > 0)
                    {
                        // The ORDER BY text is not a statement-level ordering. It goes inside
                        // ROW_NUMBER() OVER(...) to number the grouped rows as Row, and the page
                        // query then orders by Row, so this text decides the final order.
                        orderBy = "ORDER BY ";
                        // Each entry appends "expression direction,". For example, PTypeCode desc
                        // followed by PlanBaseQty asc gives "ORDER BY p.PTypeCode
                        // DESC,SUM(ABWOI.PlanBaseQty) ASC," before the trailing comma is trimmed.
                        foreach (WebGetWorkBillListModel_SortModel kv in input.SortDataList)
                        {
                            string Mark = string.Empty;
                            // Sort keys map to fixed SQL expressions rather than to text from the
                            // request. Quantity, hour and wage keys use SUM(...) because the
                            // numbering runs over the GROUP BY result. Date keys sort by their
                            // style-120 text, which orders the same way as the dates.
                            switch (kv.ConfigKey)
                            {
                                //工单编号
                                case "WorkOrderCode": Mark = "ABWOI.BillCode"; break;
                                //料品编码
                                case "PTypeCode": Mark = "p.PTypeCode"; break;
                                //料品名称
                                case "PTypeName": Mark = "P.PTypeName"; break;
                                //规格型号
                                case "Standard": Mark = "p.Standard"; break;
                                //单位
                                case "PUnit": Mark = "ABU.UnitName"; break;
                                //作业单状态
                                case "BillState": Mark = "ABWOI.BillState"; break;
                                //紧急程度
                                case "BillPriority": Mark = "ABWOI.BillPriority"; break;
                                //来源单编号
                                case "ErpBillCode": Mark = "ErpBill.Billcode"; break;
                                //来源单类型
                                case "ErpBillType": Mark = "ErpBill.Billtype"; break;
                                //计划开工时间
                                case "PlanBeginTime": Mark = "CONVERT(NVARCHAR(16),ABWOI.PlanBeginTime,120)"; break;
                                //计划完工时间
                                case "PlanEndTime": Mark = "CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120)"; break;
                                //计划数量
                                case "PlanBaseQty": Mark = "SUM(ABWOI.PlanBaseQty)"; break;
                                //良品数量
                                case "GoodBaseQty": Mark = "SUM(ABWOI.GoodBaseQty)"; break;
                                //不良数量
                                case "DefectsBaseQty": Mark = "SUM(ABWOI.DefectsBaseQty)"; break;
                                //备注
                                case "Comment": Mark = "ABWOI.Comment"; break;
                                //创建人
                                case "CreateUserName": Mark = "cj.UserName"; break;
                                //更新人
                                case "UpdateName": Mark = "uj.UserName"; break;
                                //作业单创建时间
                                case "CreateTime": Mark = "CONVERT(NVARCHAR(50),ABWOI.CreateTime,120)"; break;
                                //最后更新时间
                                case "UpdateTime": Mark = "CONVERT(NVARCHAR(50),ABWOI.UpdateTime,120)"; break;
                                //实际开始时间
                                case "RealityBeginTime": Mark = " CONVERT(NVARCHAR(16),ABWOI.RealityBeginTime,120) "; break;
                                //实际结束时间
                                case "RealityEndTime": Mark = "CONVERT(NVARCHAR(16),ABWOI.RealityEndTime,120)"; break;
                                //当前工序
                                case "ProcessName": Mark = "CurrentProcess.ProcessName"; break;
                                //任务行数
                                case "TaskQty": Mark = "SUM(ABWOI.TaskQty)"; break;
                                //工序进度
                                case "ProcessSpeed": Mark = "p.PTypeCode"; break;
                                //工作进度
                                case "WorkSpeed": Mark = "SUM(ABWOI.ProcessQty)"; break;
                                //累计工时
                                case "WorkHour": Mark = "SUM(WorkingTime.WorkHour)"; break;
                                //累计工资
                                case "WagesTotal": Mark = "SUM(WorkingTime.WagesTotal)"; break;
                                //时间状态
                                case "WorkTimeState": Mark = "DATEDIFF(DAY,CONVERT(NVARCHAR(16),GETDATE(),121),CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120))"; break;
                                //计划周期
                                case "PlanCycle": Mark = @"CONVERT(VARCHAR(20),DATEDIFF(MINUTE,CONVERT(NVARCHAR(16),ABWOI.PlanBeginTime,120),CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120))/(60*24)) + '天'+
                                          CONVERT(VARCHAR(20), (DATEDIFF(MINUTE, CONVERT(NVARCHAR(16), ABWOI.PlanBeginTime, 120), CONVERT(NVARCHAR(16), ABWOI.PlanEndTime, 120)) % (60 * 24)) / 60) + '小时' +
                                          CONVERT(VARCHAR(20), (DATEDIFF(MINUTE, CONVERT(NVARCHAR(16), ABWOI.PlanBeginTime, 120), CONVERT(NVARCHAR(16), ABWOI.PlanEndTime, 120)) % (60 * 24)) % 60) + '分钟'"; break;
                                //实际周期
                                case "RealityCycle": Mark = @"CONVERT(VARCHAR(20),DATEDIFF(MINUTE,CONVERT(NVARCHAR(16),ABWOI.RealityBeginTime,120),CONVERT(NVARCHAR(16),ABWOI.RealityEndTime,120))/(60*24)) + '天'+
										  CONVERT(VARCHAR(20),(DATEDIFF(MINUTE,CONVERT(NVARCHAR(16),ABWOI.RealityBeginTime,120),CONVERT(NVARCHAR(16),ABWOI.RealityEndTime,120)) %(60*24)) /60 ) + '小时'+
										  CONVERT(VARCHAR(20),(DATEDIFF(MINUTE,CONVERT(NVARCHAR(16),ABWOI.RealityBeginTime,120),CONVERT(NVARCHAR(16),ABWOI.RealityEndTime,120)) %(60*24)) % 60  ) + '分钟'"; break;
                                //周期耗用比
                                case "CycleRate2":Mark =@"dbo.FN_Aps_NumberClearZero(
                                        CAST((ISNULL(CAST(DATEDIFF(MINUTE,CONVERT(NVARCHAR(16),ABWOI.RealityBeginTime,120),CONVERT(NVARCHAR(16),ABWOI.RealityEndTime,120)) AS NUMERIC(28," + SmallPoint.ToString() + @")),0) /
                                        ISNULL( 
                                        CASE WHEN DATEDIFF(MINUTE,CONVERT(NVARCHAR(16),ABWOI.PlanBeginTime,120),CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120)) = 0 THEN 1 ELSE
                                        CAST(DATEDIFF(MINUTE,CONVERT(NVARCHAR(16),ABWOI.PlanBeginTime,120),CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120))  AS NUMERIC(28," + SmallPoint.ToString() + @")) END
                                        ,1)) *100  AS NUMERIC(28," + SmallPoint.ToString() + @")))"; break;
                            }
                            // The direction is always ASC or DESC from GetSortDirection, whatever
                            // OrderValue holds.
                            orderBy += Mark + " " + GetSortDirection(kv.OrderValue) + ",";
                        }
                        // Removes only the last comma, leaving a well-formed comma-separated list.
                        orderBy = orderBy.TrimEnd(',');
                    }
                    else
                    {
                        // With no sort list, the highest priority comes first, then the larger
                        // SysID within each priority.
                        orderBy = "ORDER BY ABWOI.BillPriority DESC, ABWOI.SysID DESC";
                    }
                    //动态过滤处理
                    var filterWhere = string.Empty;
                    // Mar is set when any number filter targets a SUM expression, and HAVING is
                    // only emitted when it is set.
                    bool Mar = false; //聚合函数where标记
                    // Collects every number-type filter condition, each starting with " AND ".
                    var HavingWhere = string.Empty;  //having字段
                    // TempWhere targets the ProcessSpeed and WorkSpeed columns, which exist only
                    // as computed text in the temp table. It is applied to both the totals and the
                    // page query, so the count and sums match the filtered page.
                    var TempWhere = string.Empty;  //汇总及分页过滤
                    // An empty or missing filter list leaves filterWhere, HavingWhere and
                    // TempWhere empty, so the query runs with only the search and tab conditions.
                    if (input.FilterDataList != null && input.FilterDataList.Count > 0)
                    {
                        // Each filter picks a column expression by ConfigKey and an operator by
                        // Type and TypeValue. Text filters go to filterWhere, or to TempWhere for
                        // the two computed columns. Date and multiple filters go to filterWhere,
                        // and number filters go to HavingWhere.
                        foreach (WebGetWorkBillListModel_FilterModel ld in input.FilterDataList)
                        {
                            // WagesToTal1 is reset for each entry and becomes true only for the
                            // ProcessSpeed and WorkSpeed keys, which send their text conditions to
                            // TempWhere.
                            var labelMark = string.Empty;bool WagesToTal1 = false;
                            // The filter mapping differs from the sort mapping for some keys.
                            // PUnit uses UnitID, the creator and updater use LoginID, and
                            // ProcessName uses ProcessID, so those filter values must be IDs,
                            // while sorting uses the display names.
                            switch (ld.ConfigKey)
                            {
                                //作业单编码
                                case "WorkOrderCode": labelMark = "ABWOI.BillCode"; break;
                                //料品编码
                                case "PTypeCode": labelMark = "p.PTypeCode"; break;
                                //料品名称
                                case "PTypeName": labelMark = "P.PTypeName"; break;
                                //规格型号
                                case "Standard": labelMark = "p.Standard"; break;
                                //单位
                                case "PUnit": labelMark = "ABU.UnitID"; break;
                                //作业单状态
                                case "BillState": labelMark = "ABWOI.BillState"; break;
                                //紧急程度
                                case "BillPriority": labelMark = "ABWOI.BillPriority"; break;
                                //来源单编号
                                case "ErpBillCode": labelMark = "ErpBill.Billcode"; break;
                                //来源单类型
                                case "ErpBillType": labelMark = "ErpBill.Billtype"; break;
                                //计划开工时间
                                case "PlanBeginTime": labelMark = "CONVERT(NVARCHAR(16),ABWOI.PlanBeginTime,120)"; break;
                                //计划完工时间
                                case "PlanEndTime": labelMark = "CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120)"; break;
                                //计划数量
                                case "PlanBaseQty": labelMark = "SUM(ABWOI.PlanBaseQty)"; break;
                                //良品数量
                                case "GoodBaseQty": labelMark = "SUM(ABWOI.GoodBaseQty)"; break;
                                //不良数量
                                case "DefectsBaseQty": labelMark = "SUM(ABWOI.DefectsBaseQty)"; break;
                                //备注
                                case "Comment": labelMark = "ABWOI.Comment"; break;
                                //创建人
                                case "CreateUserName": labelMark = "cj.LoginID"; break;
                                //更新人
                                case "UpdateName": labelMark = "uj.LoginID"; break;
                                //作业单创建时间
                                case "CreateTime": labelMark = "CONVERT(NVARCHAR(50),ABWOI.CreateTime,120)"; break;
                                //最后更新时间
                                case "UpdateTime": labelMark = "CONVERT(NVARCHAR(50),ABWOI.UpdateTime,120)"; break;
                                //实际开始时间
                                case "RealityBeginTime": labelMark = " CONVERT(NVARCHAR(16),ABWOI.RealityBeginTime,120) "; break;
                                //实际结束时间
                                case "RealityEndTime": labelMark = "CONVERT(NVARCHAR(16),ABWOI.RealityEndTime,120)"; break;
                                //当前工序
                                case "ProcessName": labelMark = "CurrentProcess.ProcessID"; break;
                                //任务行数
                                case "TaskQty": labelMark = "SUM(ABWOI.TaskQty)"; break;
                                //工序进度
                                case "ProcessSpeed": labelMark = "ProcessSpeed"; WagesToTal1 = true; break;
                                //工作进度
                                case "WorkSpeed": labelMark = "WorkSpeed"; WagesToTal1 = true; break;
                                //累计工时
                                case "WorkHour": labelMark = "SUM(WorkingTime.WorkHour)"; break;
                                //累计工资
                                case "WagesTotal": labelMark = "SUM(WorkingTime.WagesTotal)"; break;
                                default: break;
                            }
                            // Text filters compare against quoted literals. EscapeSqlText doubles
                            // each single quote, so O'Neil is written as 'O''Neil'.
                            if (ld.Type == "text")
                            {
                                if (WagesToTal1)
                                {
                                    if (ld.TypeValue == "equal")
                                    {
                                        // These conditions run against the temp table's text
                                        // values, such as "3/5" for ProcessSpeed, so equal means
                                        // the exact formatted string.
                                        TempWhere += " AND " + labelMark + "='" + EscapeSqlText(ld.Value) + "'";
                                    }
                                    if (ld.TypeValue == "notequal")
                                    {
                                        TempWhere += " AND " + labelMark + "!='" + EscapeSqlText(ld.Value) + "'";
                                    }
                                    if (ld.TypeValue == "contain")
                                    {
                                        // Only quotes are escaped, so any % or _ in the value
                                        // still acts as a LIKE wildcard inside the added percent
                                        // signs.
                                        TempWhere += " AND " + labelMark + " LIKE '%" + EscapeSqlText(ld.Value) + "%'";
                                    }
                                    if (ld.TypeValue == "notcontain")
                                    {
                                        TempWhere += " AND " + labelMark + " NOT LIKE '%" + EscapeSqlText(ld.Value) + "%'";
                                    }
                                    if (ld.TypeValue == "empty")
                                    {
                                        // Empty means NULL or the empty string. notempty requires
                                        // both to be false.
                                        TempWhere += " AND (" + labelMark + " IS NULL OR " + labelMark + "='')";
                                    }
                                    if (ld.TypeValue == "notempty")
                                    {
                                        TempWhere += " AND (" + labelMark + " IS NOT NULL AND " + labelMark + "!='')";
                                    }
                                }
                                else
                                {
                                    // Conditions for ordinary columns go into the WHERE text and
                                    // act on rows before grouping.
                                    if (ld.TypeValue == "equal")
                                    {
                                        filterWhere += " AND " + labelMark + "='" + EscapeSqlText(ld.Value) + "'";
                                    }
                                    if (ld.TypeValue == "notequal")
                                    {
                                        filterWhere += " AND " + labelMark + "!='" + EscapeSqlText(ld.Value) + "'";
                                    }
                                    if (ld.TypeValue == "contain")
                                    {
                                        filterWhere += " AND " + labelMark + " LIKE '%" + EscapeSqlText(ld.Value) + "%'";
                                    }
                                    if (ld.TypeValue == "notcontain")
                                    {
                                        filterWhere += " AND " + labelMark + " NOT LIKE '%" + EscapeSqlText(ld.Value) + "%'";
                                    }
                                    if (ld.TypeValue == "empty")
                                    {
                                        filterWhere += " AND (" + labelMark + " IS NULL OR " + labelMark + "='')";
                                    }
                                    if (ld.TypeValue == "notempty")
                                    {
                                        filterWhere += " AND (" + labelMark + " IS NOT NULL AND " + labelMark + "!='')";
                                    }
                                }
                            }
                            else if (ld.Type == "date")
                            {
                                // Date columns are style-120 text (yyyy-mm-dd hh:mi), so these are
                                // string comparisons, which order the same way as the dates.
                                // BETWEEN includes both ends.
                                if (ld.TypeValue == "selectrange" || ld.TypeValue == "dynamicrange")
                                {
                                    filterWhere += " AND " + labelMark + " BETWEEN '" + EscapeSqlText(ld.BeginTime) + "' AND '" + EscapeSqlText(ld.EndTime) + "'";
                                }
                                // lessthan and lessthanorequalto read BeginTime, while greaterthan
                                // and greaterthanorequalto read EndTime.
                                if (ld.TypeValue == "lessthan")
                                {
                                    filterWhere += " AND " + labelMark + "<'" + EscapeSqlText(ld.BeginTime) + "'";
                                }
                                if (ld.TypeValue == "lessthanorequalto")
                                {
                                    filterWhere += " AND " + labelMark + "<='" + EscapeSqlText(ld.BeginTime) + "'";
                                }
                                // This TypeValue is matched exactly as "EqualTo", with capitals,
                                // unlike the other operator names.
                                if (ld.TypeValue == "EqualTo")
                                {
                                    filterWhere += " AND " + labelMark + "='" + EscapeSqlText(ld.BeginTime) + "'";
                                }
                                if (ld.TypeValue == "greaterthan")
                                {
                                    filterWhere += " AND " + labelMark + ">'" + EscapeSqlText(ld.EndTime) + "'";
                                }
                                if (ld.TypeValue == "greaterthanorequalto")
                                {
                                    filterWhere += " AND " + labelMark + ">='" + EscapeSqlText(ld.EndTime) + "'";
                                }
                                if (ld.TypeValue == "empty")
                                {
                                    filterWhere += " AND (" + labelMark + " IS NULL OR " + labelMark + "='')";
                                }
                                if (ld.TypeValue == "notempty")
                                {
                                    filterWhere += " AND (" + labelMark + " IS NOT NULL AND " + labelMark + "!='')";
                                }
                            }
                            else if (ld.Type == "number")
                            {
                                // The check looks for SUM in the chosen expression, so it is true
                                // for the quantity, task, hour and wage keys.
                                if (labelMark.Contains("SUM"))
                                {
                                    Mar = true;
                                }
                                // With only a minimum, the condition is >= min. With only a
                                // maximum, it is <= max. With both, it is the closed range. Values
                                // are quoted, and SQL Server converts the text to the numeric type
                                // of the SUM, so MinValue "10" alone gives
                                // "(SUM(ABWOI.PlanBaseQty)>='10')".
                                if (ld.TypeValue == "inrange")
                                {
                                    if (ld.MinValue != "" || ld.MaxValue != "")
                                    {
                                        if (ld.MinValue == null || ld.MinValue == "")
                                        {
                                            HavingWhere += " AND (" + labelMark + "<='" + EscapeSqlText(ld.MaxValue) + "')";
                                        }
                                        else if (ld.MaxValue == null || ld.MaxValue == "")
                                        {
                                            HavingWhere += " AND (" + labelMark + ">='" + EscapeSqlText(ld.MinValue) + "')";
                                        }
                                        else
                                        {
                                            HavingWhere += " AND (" + labelMark + ">='" + EscapeSqlText(ld.MinValue) + "' AND " +
                                                       labelMark + "<='" + EscapeSqlText(ld.MaxValue) + "')";
                                        }
                                    }
                                }
                                // With both bounds, the condition keeps values strictly outside
                                // them, so min 5 and max 10 keeps 4 and 11 and drops 5 through 10.
                                // A single bound is inclusive: >= max when only a maximum is
                                // given, and <= min when only a minimum is given.
                                if (ld.TypeValue == "outrange")
                                {
                                    if (ld.MinValue != "" || ld.MaxValue != "")
                                    {
                                        if (ld.MinValue == null || ld.MinValue == "")
                                        {
                                            HavingWhere += " AND (" + labelMark + ">='" + EscapeSqlText(ld.MaxValue) + "')";
                                        }
                                        else if (ld.MaxValue == null || ld.MaxValue == "")
                                        {
                                            HavingWhere += " AND (" + labelMark + "<='" + EscapeSqlText(ld.MinValue) + "')";
                                        }
                                        else
                                        {
                                            HavingWhere += " AND (" + labelMark + "<'" + EscapeSqlText(ld.MinValue) + "' OR " +
                                                       labelMark + ">'" + EscapeSqlText(ld.MaxValue) + "')";
                                        }
                                    }
                                }
                                // For numbers, empty means a sum of zero and notempty means a
                                // non-zero sum.
                                if (ld.TypeValue == "empty")
                                {
                                    HavingWhere += " AND " + labelMark + "= 0";
                                }
                                if (ld.TypeValue == "notempty")
                                {
                                    HavingWhere += " AND " + labelMark + "!=0";
                                }
                            }
                            else if (ld.Type == "multiple")
                            {
                                // Value is split on commas and the equalities are ORed.
                                // string.Split always returns at least one element, so an empty
                                // Value gives one comparison with ''.
                                if (ld.TypeValue == "inmultiple")
                                {
                                    string[] strlist = ld.Value.Split(',');
                                    var multiple = string.Empty;
                                    if (strlist.Length > 0)
                                    {
                                        foreach (string str in strlist)
                                        {
                                            multiple += " OR " + labelMark + "='" + EscapeSqlText(str) + "'";
                                        }
                                    }

                                    // Remove(0, 3) drops the leading " OR". One value is added
                                    // bare, and several are wrapped in parentheses, so "A,B" on
                                    // BillState gives " AND ( ABWOI.BillState='A' OR
                                    // ABWOI.BillState='B')".
                                    if (strlist.Length == 1)
                                    {
                                        filterWhere += " AND " + multiple.Remove(0, 3);
                                    }
                                    else if (strlist.Length > 1)
                                    {
                                        filterWhere += " AND (" + multiple.Remove(0, 3) + ")";
                                    }
                                }
                                // Each listed value adds an inequality, ANDed together, and
                                // Remove(0, 4) strips the first " AND". For example, "A,B" keeps
                                // rows equal to neither value.
                                if (ld.TypeValue == "outmultiple")
                                {
                                    string[] strlist = ld.Value.Split(',');
                                    var multiple = string.Empty;
                                    if (strlist.Length > 0)
                                    {
                                        foreach (string str in strlist)
                                        {
                                            multiple += " AND " + labelMark + "!='" + EscapeSqlText(str) + "'";
                                        }
                                    }

                                    if (multiple.Length > 0)
                                    {
                                        filterWhere += " AND (" + multiple.Remove(0, 4) + ")";
                                    }
                                }
                                // The CAST to varchar lets ID or numeric columns be compared with
                                // the empty string in the same condition as NULL.
                                if (ld.TypeValue == "empty")
                                {
                                    filterWhere += " AND (" + labelMark + " IS NULL OR CAST(" + labelMark + " as varchar)='')";
                                }
                                if (ld.TypeValue == "notempty")
                                {
                                    filterWhere += " AND (" + labelMark + " IS NOT NULL  AND CAST(" + labelMark +
                                                 " as varchar)!='')";
                                }
                            }
                        }
                        // The first " AND" is stripped, and all filter conditions are wrapped in
                        // one group. For example, " AND x='1' AND y='2'" becomes "AND ( x='1' AND
                        // y='2')", which is appended after the search and tab conditions.
                        if (filterWhere.Length > 0)
                        {
                            filterWhere = filterWhere.Remove(0, 4);
                            filterWhere = "AND (" + filterWhere + ")";
                        }
                        // The same stripping turns the collected number conditions into a single
                        // "HAVING ( ... )" clause placed after GROUP BY.
                        if (Mar && HavingWhere.Length > 0)
                        {
                            HavingWhere = HavingWhere.Remove(0, 4);
                            HavingWhere = "HAVING (" + HavingWhere + ")";
                        }
                    }
                    // The first statement groups one row per work order (SysID and BillID are in
                    // the GROUP BY) into #WebWorkListTab. Row is numbered by the chosen sort. The
                    // WorkingTime, CurrentProcess and Speed joins are pre-aggregated per
                    // WorkOrderBillID. ErpBill unions three source tables, each tagged with a type
                    // name, and matches on both the source ID and the type. Clauses follow the
                    // order WHERE keyWhere, keyWhere2, filterWhere, then GROUP BY, then
                    // HavingWhere. Divisions replace a zero denominator with 1. For example, 3
                    // completed processes out of 4 gives ProcessSpeedRate 75, and 1500 planned
                    // minutes gives PlanCycle 1天1小时0分钟.
                    sql = "SELECT ROW_NUMBER() OVER(" + orderBy + @") " +
                                         @"AS Row,ABWOI.BillID,ABWOI.BillCode,p.PTypeCode,P.PTypeName,p.Standard,p.Type,p.Area,ABWOI.BillState,ABWOI.BillPriority,CONVERT(NVARCHAR(16),ABWOI.PlanBeginTime,120) PlanBeginTime,CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120) PlanEndTime,dbo.FN_Aps_NumberClearZero(SUM(cast(ABWOI.PlanBaseQty as  NUMERIC(28," + SmallPoint.ToString() + ")))) PlanBaseQty,dbo.FN_Aps_NumberClearZero(SUM(cast(ABWOI.GoodBaseQty as NUMERIC(28," + SmallPoint.ToString() + ")))) GoodBaseQty,dbo.FN_Aps_NumberClearZero(SUM(ABWOI.DefectsBaseQty)) DefectsBaseQty,dbo.FN_Aps_NumberClearZero(SUM(ABWOI.PlanBaseQty) -  SUM(ABWOI.GoodBaseQty)) NoCompleteQty,ABWOI.Comment,ISNULL(cj.UserName ,'') CreateUserName,ISNULL(uj.UserName,'') AS UpdateName,ABU.UnitName AS PUnit,CONVERT(NVARCHAR(50),ABWOI.CreateTime,120) CreateTime, " +
                                         @"CONVERT(NVARCHAR(50),ABWOI.UpdateTime,120) UpdateTime, CONVERT(NVARCHAR(16),ABWOI.RealityBeginTime,120) RealityBeginTime,CONVERT(NVARCHAR(16),ABWOI.RealityEndTime,120) RealityEndTime,ISNULL(SUM(WorkingTime.WorkHour),0)  WorkHour,ISNULL(SUM(WorkingTime.WorkMinute),0) WorkMinute,dbo.FN_Aps_NumberClearZero(ISNULL(SUM(WorkingTime.WagesTotal),0)) WagesTotal,ISNULL(CurrentProcess.ProcessName,'') ProcessName,SUM(ABWOI.TaskQty) TaskQty,dbo.FN_Aps_NumberClearZero(ISNULL(SUM(Speed.CompleteNubProc),0)) +'/'+dbo.FN_Aps_NumberClearZero(SUM(ABWOI.ProcessQty)) ProcessSpeed,ErpBill.Billcode AS ErpBillCode,CASE WHEN ErpBill.Billtype ='ManufactureTaskBill' THEN '生产任务单'  " +
                                         @"WHEN ErpBill.Billtype ='SaleOrder' THEN '销售订单' WHEN ErpBill.Billtype ='SaleBill' THEN '销售出库单' ELSE '' END AS
                                         ErpBillType,dbo.FN_Aps_NumberClearZero(CAST( ( CAST(ISNULL(SUM(Speed.CompleteNubProc),0) AS NUMERIC(28," + SmallPoint.ToString() + @")) / CASE WHEN SUM(ABWOI.ProcessQty) = 0 THEN 1 ELSE CAST(SUM(ABWOI.ProcessQty) AS NUMERIC(28," + SmallPoint.ToString() + ")) END ) * 100  AS NUMERIC(28," + SmallPoint.ToString() + @")) )  ProcessSpeedRate,
                                        dbo.FN_Aps_NumberClearZero(ISNULL(SUM(ABWOI.CompleteBaseQty),0)) +'/'+dbo.FN_Aps_NumberClearZero(SUM(ABWOI.PlanBaseQty)) WorkSpeed,
                                        dbo.FN_Aps_NumberClearZero( CAST( ( CAST(ISNULL(SUM(ABWOI.CompleteBaseQty),0) AS NUMERIC(28," + SmallPoint.ToString() + @"))  / CASE WHEN SUM(ABWOI.PlanBaseQty) = 0 THEN 1 ELSE CAST(SUM(ABWOI.PlanBaseQty) AS NUMERIC(28," + SmallPoint.ToString() + @"))  END ) * 100 AS NUMERIC(28," + SmallPoint.ToString() + @")) )  WorkSpeedRate,
										 CASE WHEN ABWOI.BillState = '9' OR ABWOI.BillState ='10' THEN '' ELSE  
										 CASE WHEN CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120) <= CONVERT(NVARCHAR(16),GETDATE(),121) THEN '逾期'+CAST(DATEDIFF(DAY,CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120),CONVERT(NVARCHAR(16),GETDATE(),121)) AS NVARCHAR(10))+'天' ELSE 
											'剩余'+CAST(DATEDIFF(DAY,CONVERT(NVARCHAR(16),GETDATE(),121),CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120)) AS NVARCHAR(10))+'天'
											  END END   WorkTimeState,
										  CONVERT(VARCHAR(20),DATEDIFF(MINUTE,CONVERT(NVARCHAR(16),ABWOI.PlanBeginTime,120),CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120))/(60*24)) + '天'+
										  CONVERT(VARCHAR(20),(DATEDIFF(MINUTE,CONVERT(NVARCHAR(16),ABWOI.PlanBeginTime,120),CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120)) % (60*24)) /60 ) + '小时'+
										  CONVERT(VARCHAR(20),(DATEDIFF(MINUTE,CONVERT(NVARCHAR(16),ABWOI.PlanBeginTime,120),CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120)) %(60*24)) % 60  ) + '分钟' AS PlanCycle,
										  CONVERT(VARCHAR(20),DATEDIFF(MINUTE,CONVERT(NVARCHAR(16),ABWOI.RealityBeginTime,120),CONVERT(NVARCHAR(16),ABWOI.RealityEndTime,120))/(60*24)) + '天'+
										  CONVERT(VARCHAR(20),(DATEDIFF(MINUTE,CONVERT(NVARCHAR(16),ABWOI.RealityBeginTime,120),CONVERT(NVARCHAR(16),ABWOI.RealityEndTime,120)) %(60*24)) /60 ) + '小时'+
										  CONVERT(VARCHAR(20),(DATEDIFF(MINUTE,CONVERT(NVARCHAR(16),ABWOI.RealityBeginTime,120),CONVERT(NVARCHAR(16),ABWOI.RealityEndTime,120)) %(60*24)) % 60  ) + '分钟' AS RealityCycle,
                                        dbo.FN_Aps_NumberClearZero(
                                        CAST((ISNULL(CAST(DATEDIFF(MINUTE,CONVERT(NVARCHAR(16),ABWOI.RealityBeginTime,120),CONVERT(NVARCHAR(16),ABWOI.RealityEndTime,120)) AS NUMERIC(28," + SmallPoint.ToString() + @")),0) /
                                        ISNULL( 
                                        CASE WHEN DATEDIFF(MINUTE,CONVERT(NVARCHAR(16),ABWOI.PlanBeginTime,120),CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120)) = 0 THEN 1 ELSE
                                        CAST(DATEDIFF(MINUTE,CONVERT(NVARCHAR(16),ABWOI.PlanBeginTime,120),CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120))  AS NUMERIC(28," + SmallPoint.ToString() + @")) END
                                        ,1)) *100  AS NUMERIC(28," + SmallPoint.ToString() + @"))) AS CycleRate2
                                         INTO #WebWorkListTab
                                         FROM Aps_Bill_WorkOrderIndex ABWOI 
                                         --累计工时
                                         LEFT JOIN (SELECT WorkOrderBillID,SUM(WorkHour) WorkHour,SUM(WorkMinute) WorkMinute,SUM(WagesTotal) WagesTotal,MAX(ReportWorkEndTime) ReportWorkEndTime FROM Aps_Bill_ReportWorkBillData WHERE 1=1 AND Deleted='0' AND BillAudit='1'  GROUP BY WorkOrderBillID) WorkingTime ON WorkingTime.WorkOrderBillID = ABWOI.BillID
                                         --当前工序
                                         LEFT JOIN (SELECT   WorkOrderBillID ,MIN(body.ProcessName) ProcessName,MIN(body.ProcessID) ProcessID FROM Aps_Bill_TaskIndex head INNER JOIN Aps_Bas_Process body ON head.TaskProcessID = body.ProcessID WHERE BillState ='1' AND head.deleted = '0' GROUP BY WorkOrderBillID) CurrentProcess ON CurrentProcess.WorkOrderBillID =ABWOI.BillID
                                         --工序进度 -- 完成的工序数
                                         LEFT JOIN (SELECT WorkOrderBillID,COUNT(1) CompleteNubProc FROM Aps_Bill_TaskIndex WHERE Complete ='1' AND deleted = '0' GROUP BY WorkOrderBillID) Speed ON Speed.WorkOrderBillID = ABWOI.BillID
                                        INNER JOIN Aps_Bas_PType P ON p.PTypeID = ABWOI.ProductPTypeID
                                        INNER JOIN Aps_Bas_PTypeUnit ABPU ON ABPU.PTypeID = p.PTypeID AND ABPU.IsDefault='1' AND ABPU.IsStop='0'
                                        INNER JOIN dbo.Aps_Bas_Unit ABU ON ABU.UnitID = ABPU.UnitID
                                        LEFT JOIN dbo.Aps_Sys_User cj ON cj.LoginID = ABWOI.CreateLoginID
                                        LEFT JOIN dbo.Aps_Sys_User uj ON uj.LoginID = ABWOI.UpdateLoginID
										LEFT JOIN (
										SELECT * FROM (
										SELECT BillNumberId,'SaleOrder' AS  Billtype,Billcode FROM dbo.Bill_OrderIndex 
										UNION ALL
										SELECT BillNumberId,'SaleBill' AS  Billtype,Billcode FROM dbo.Bill_SaleIndex
										UNION ALL
										SELECT BillNumberId,'ManufactureTaskBill' AS  Billtype,Billcode FROM dbo.Bill_SelfMadeOrderIndex
										)ErpBill
										) ErpBill ON ErpBill.BillNumberId = ABWOI.SourceBillID AND ErpBill.Billtype = ABWOI.SourceBillType 
                                        WHERE 1=1 AND ABWOI.Deleted='0'   " + keyWhere + keyWhere2 + filterWhere + @"
                                        GROUP BY  ABWOI.SysID,ABWOI.BillID,ABWOI.BillCode,p.PTypeCode,P.PTypeName,p.Standard,p.Type,p.Area,ABWOI.BillState,ABWOI.BillPriority,CONVERT(NVARCHAR(16),ABWOI.PlanBeginTime,120) ,CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120) ,ABWOI.Comment,cj.UserName ,uj.UserName,ABU.UnitName,CONVERT(NVARCHAR(50),ABWOI.CreateTime,120) , 
                                         CONVERT(NVARCHAR(50),ABWOI.UpdateTime,120) , CONVERT(NVARCHAR(16),ABWOI.RealityBeginTime,120) ,CONVERT(NVARCHAR(16),ABWOI.RealityEndTime,120) ,ABWOI.ProcessQty ,CurrentProcess.ProcessName,ErpBill.Billcode,ErpBill.Billtype
                                        " + HavingWhere + @"
                                        SELECT COUNT(*) as total,SUM(cast(PlanBaseQty as  NUMERIC(18,4))) as SumPlanBaseQty,SUM(cast(GoodBaseQty as  NUMERIC(18,4))) as SumGoodBaseQty,SUM(TaskQty) as SumTaskQty,SUM(cast(WagesToTal as  NUMERIC(18,4))) as SumWagesToTal,SUM(WorkHour) as SumWorkHour,SUM(WorkMinute) as SumWorkMinute FROM #WebWorkListTab WHERE 1=1 " + TempWhere + @";
                                        SELECT * FROM (SELECT ROW_NUMBER() OVER(Order by Row) AS RowIndex,* FROM #WebWorkListTab WHERE 1=1" + TempWhere + @")temp WHERE 1=1 AND  RowIndex  BETWEEN " + (((input.Page - 1) * input.PageSize) + 1).ToString() + " AND " + (input.Page * input.PageSize).ToString() + @";

                                        --SELECT UserDefinedID,UserDefinedName,UserDefinedType  FROM dbo.Aps_Sys_UserDefinedConfig_WorkOrder;
                                        select sysdc.UserDefinedID,sysdc.UserDefinedName,sysdc.UserDefinedType,ucon.Display from Aps_Sys_UserDefinedConfig_WorkOrder sysdc
                                        LEFT JOIN Aps_Sys_UserFunctionUIColumnConfig  ucon ON ucon.FunctionUI='WorkOrder' AND ucon.LoginID=@LoginID AND sysdc.UserDefinedID =ucon.ColumnID
                                        WHERE sysdc.Enable='1' AND ucon.Display='1';
                                         DROP TABLE #WebWorkListTab";
                    // The batch returns three tables: totals, then page rows, then column
                    // settings. The page keeps RowIndex values from (Page-1)*PageSize+1 to
                    // Page*PageSize, so page 2 with size 20 returns rows 21 to 40. The settings
                    // query's WHERE on ucon.Display keeps only the columns this LoginID has marked
                    // for display.
                    ds = db.ExecuteProcedureEx(sql, para, null, null, CommandType.Text, true);
                    // Collects one mapped model per page row. The same list is returned, empty, on
                    // the error path.
                    List<BackWorkBillListModel> dr = new List<BackWorkBillListModel>();
                    DataTable dt = new DataTable();
                    DataTable configFixedVauleTab =new DataTable();
                    // A zero-length result array gives ERROR with an empty list. The indexing
                    // below expects all three tables to be present.
                    if (ds.Length > 0)
                    {
                        // ds[0] is the single-row totals table from the COUNT/SUM statement, which
                        // is returned raw as WorkState.
                        dtMain = ds[0];
                        dt = ds[1];
                        // ds[2] is the column settings table, which is returned raw as
                        // ConfigDefindTitleList.
                        configFixedVauleTab = ds[2];
                        // Only rows on the requested page are mapped, so at most PageSize rows
                        // each run the two extra queries below.
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Fields are copied as text from the temp table columns. TaskSpeedList
                            // runs a separate query per order that groups tasks by process body
                            // line, ordered by SortNum, and gives completeratio as completed over
                            // planned quantity times 100, or '0' when the planned sum is zero.
                            // CustomFields loads that order's user-defined values, taking the MAX
                            // per field.
                            var arp = new BackWorkBillListModel()
                            {
                                RowIndex = dt.Rows[i]["RowIndex"].ToString(),
                                //作业单ID
                                WorkOrderBillID = dt.Rows[i]["BillID"].ToString(),
                                //单号
                                WorkOrderCode = dt.Rows[i]["BillCode"].ToString(),
                                //料品编号
                                PTypeCode = dt.Rows[i]["PTypeCode"].ToString(),
                                //料品名称
                                PTypeName = dt.Rows[i]["PTypeName"].ToString(),
                                //规格
                                Standard = dt.Rows[i]["Standard"].ToString(),
                                //型号
                                Type = dt.Rows[i]["Type"].ToString(),
                                //区域
                                Area = dt.Rows[i]["Area"].ToString(),
                                //作业单状态
                                BillState = dt.Rows[i]["BillState"].ToString(),
                                //紧急程度
                                BillPriority = dt.Rows[i]["BillPriority"].ToString(),
                                //计划开工时间
                                PlanBeginTime = dt.Rows[i]["PlanBeginTime"].ToString(),
                                //计划完工时间
                                PlanEndTime = dt.Rows[i]["PlanEndTime"].ToString(),
                                //计划数量
                                PlanBaseQty = dt.Rows[i]["PlanBaseQty"].ToString(),
                                //良品数量
                                GoodBaseQty = dt.Rows[i]["GoodBaseQty"].ToString(),
                                //不良品数量
                                DefectsBaseQty = dt.Rows[i]["DefectsBaseQty"].ToString(),
                                //未完成数量
                                NoCompleteQty = dt.Rows[i]["NoCompleteQty"].ToString(),
                                //备注
                                Comment = dt.Rows[i]["Comment"].ToString(),
                                //创建人
                                CreateUserName = dt.Rows[i]["CreateUserName"].ToString(),
                                //更新人
                                UpdateName = dt.Rows[i]["UpdateName"].ToString(),
                                //单位
                                PUnit = dt.Rows[i]["PUnit"].ToString(),
                                //创建时间
                                CreateTime = dt.Rows[i]["CreateTime"].ToString(),
                                //更新时间
                                UpdateTime = dt.Rows[i]["UpdateTime"].ToString(),
                                //实际开始时间
                                RealityBeginTime = dt.Rows[i]["RealityBeginTime"].ToString(),
                                //实际完工时间
                                RealityEndTime = dt.Rows[i]["RealityEndTime"].ToString(),
                                //累计工时
                                WorkHour = dt.Rows[i]["WorkHour"].ToString(),
                                //累计分钟
                                WorkMinute = dt.Rows[i]["WorkMinute"].ToString(),
                                //累计工资
                                WagesTotal = dt.Rows[i]["WagesTotal"].ToString(),
                                //当前工序
                                ProcessName = dt.Rows[i]["ProcessName"].ToString(),
                                //任务行数
                                TaskQty = dt.Rows[i]["TaskQty"].ToString(),
                                //工序进度
                                ProcessSpeed = dt.Rows[i]["ProcessSpeed"].ToString(),
                                //工作进度
                                WorkSpeed = dt.Rows[i]["WorkSpeed"].ToString(),
                                //工作进度（进度百分比）
                                WorkSpeedRate = dt.Rows[i]["WorkSpeedRate"].ToString(),
                                //来源单编号
                                ErpBillCode = dt.Rows[i]["ErpBillCode"].ToString(),
                                //来源单类型
                                ErpBillType = dt.Rows[i]["ErpBillType"].ToString(),
                                //工序进度百分比
                                ProcessSpeedRate = dt.Rows[i]["ProcessSpeedRate"].ToString(),
                                //时间状态
                                WorkTimeState = dt.Rows[i]["WorkTimeState"].ToString(),
                                //计划周期
                                PlanCycle = dt.Rows[i]["PlanCycle"].ToString(),
                                //实际周期
                                RealityCycle = dt.Rows[i]["RealityCycle"].ToString(),
                                //周期耗用比
                                CycleRate2 = dt.Rows[i]["CycleRate2"].ToString(),
                                //工序进度表
                                TaskSpeedList = db.Query<TaskSpeed>(@"SELECT body.BillID as WorkOrderBillID,body.DetailID,task.TaskProcessID,p.ProcessCode AS ProcessCode,p.ProcessName AS ProcessName,
                                                                        CASE 
                                                                            WHEN SUM(task.PlanBaseQty) = 0 THEN '0'
                                                                            ELSE dbo.FN_Aps_NumberClearZero(CAST((( SUM(task.CompleteBaseQty) )/SUM(task.PlanBaseQty))*100 AS VARCHAR(100))) 
                                                                        END AS completeratio
                                                                        FROM dbo.Aps_Bill_WorkOrderProcessBody body
                                                                        INNER JOIN Aps_Bill_TaskIndex task ON task.WorkOrderDetailID=body.DetailID AND task.WorkOrderBillID = body.BillID
                                                                        INNER JOIN dbo.Aps_Bas_Process p ON task.TaskProcessID = p.ProcessID 
                                                                        WHERE body.BillID=@BillID AND task.deleted='0'  GROUP BY body.BillID,body.DetailID,task.TaskProcessID,p.ProcessCode,p.ProcessName,body.SortNum  ORDER BY body.SortNum", new { BillID = dt.Rows[i]["BillID"].ToString() }).ToList(),
                                CustomFields = db.Query<BackWorkCustomFields>(@"SELECT A.BillID as WorkOrderBillID,B.UserDefinedID,B.UserDefinedName,B.UserDefinedType,MAX(A.UserDefinedValue) UserDefinedValue FROM Aps_Bill_WorkOrderUserDefinedData A 
                                                                                        INNER JOIN Aps_Sys_UserDefinedConfig_WorkOrder B ON a.UserDefinedID = B.UserDefinedID WHERE A.BillID =@BillID  GROUP BY a.BillID,b.UserDefinedID,B.UserDefinedName,B.UserDefinedType ", new { BillID = dt.Rows[i]["BillID"].ToString() }).ToList()

                            };
                            // Rows are added in the order the page query returned them, which is
                            // RowIndex order.
                            dr.Add(arp);
                        }

                        // Success carries the totals table, the mapped page and the column
                        // settings as one anonymous object.
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "",
                            new { WorkState = dtMain, ConfigDefindList = dr, ConfigDefindTitleList = configFixedVauleTab });
                    }
                    // Reached only when the result array is empty.
                    return new ExecuteResult(ResCodeEnum.ERROR, "", "", dr);
                }
            }
            catch (Exception ex)
            {
                // The error result has the same shape as the empty path, an empty list with ERROR,
                // so callers see no partial data.
                List<BackWorkBillListModel> dr = new List<BackWorkBillListModel>();
                // The full exception text, including the stack trace, is logged before returning.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", dr);
            }
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string EscapeSqlText(object value)
        {
            // A null value becomes an empty string. Otherwise each ' becomes '', so a value like
            // a'b is written inside quotes as a''b.
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 排序方向，只允许ASC/DESC
        /// </summary>
        private static string GetSortDirection(object value)
        {
            // Surrounding spaces are trimmed and the text is compared without regard to case, so "
            // desc " gives DESC. Null and every other value give ASC.
            return value != null && string.Equals(value.ToString().Trim(), "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";
        }
    }
}
