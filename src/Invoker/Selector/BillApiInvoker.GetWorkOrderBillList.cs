/*
 * Serves one page of production work orders, filtered and sorted as the request asks, together
 * with per-state counts under the same filters. GetWorkOrderBillList deserializes the request from
 * Param and appends SQL predicate fragments to one string, selectwhere. That string is spliced
 * into two queries: a paged list query, and a grouped state count that leaves out only the state
 * predicate. Both queries run on one connection opened from the request's dbname, and each list
 * row then triggers its own process-body query and an item-name lookup. Request values reach SQL
 * as named parameters in two anonymous objects that must stay in step with the fragments, while
 * custom-field IDs, the sort column and the logical operators are spliced in as text. Any
 * exception is logged and returned as an ERROR result.
 */
using Carpa.Logger;
using System;
using System.Data;
using System.Linq;
using Carpa.Dependency;
using TelriDor.DbConnection;
using System.Collections.Generic;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Dto.Input.Bill;

namespace TelriDor.MiniAppService.Invoker.Selector
{

    public partial class BillApiInvoker : Basic.BasicInvoker, Basic.IBasicInvoker
    {


        /// <summary>
        /// 指尖工厂接口：获取工单列表
        /// </summary>
        public ExecuteResult GetWorkOrderBillList()
        {
            #region 返回实体声明区

            // retModel is declared outside the try so the catch block can return it too; on
            // failure it carries whatever lists were filled before the exception, or none.
            var retModel = new GetWorkOrderBillListResModel();

            #endregion

            try
            {

                #region 输入参数获取区

                //获取输入参数
                var p = Newtonsoft.Json.JsonConvert.DeserializeObject<GetWorkOrderBillListReqModel>(Param.ToString());

                #endregion


                #region 生成SQL语句区

                // Each fragment brings its own leading connector, mostly " and ". Both queries
                // place the finished string after "1=1" inside one parenthesis, so an empty string
                // means no extra filtering beyond the Deleted flag.
                string selectwhere = string.Empty;

                // Row numbers are 1-based and inclusive at both ends: pagenum 3 with pagesize 20
                // gives pageBegin (3-1)*20+1 = 41 and pageEnd 3*20 = 60. int.Parse throws on a
                // missing or non-numeric value, which sends the call to the catch block.
                int pageBegin = (int.Parse(p.pagenum)-1)* int.Parse(p.pagesize)+1;
                int pageEnd = int.Parse(p.pagenum) * int.Parse(p.pagesize);

                // Report-work time bounds are only used in this query mode; in any other mode the
                // two report-work parameters are still bound but appear in no fragment.
                if (p.querymode == "FromPTypeComplete")
                {
                    // The report-work bounds are gathered separately first so they can sit inside
                    // the EXISTS subquery below, not in the outer WHERE.
                    string reportworkwhere = string.Empty;
                    if (!string.IsNullOrEmpty(p.reportworkbegintime))
                    {
                        // The fragment is added only for a non-empty value, so the "=''" test is
                        // false and the CreateTime bound decides the match.
                        reportworkwhere += " AND (@reportworkbegintime='' OR rwb.CreateTime>=@reportworkbegintime) ";
                    }

                    if (!string.IsNullOrEmpty(p.reportworkendtime))
                    {
                        reportworkwhere += " AND (@reportworkendtime='' OR rwb.CreateTime<=@reportworkendtime) ";
                    }

                    // With neither bound given, no EXISTS clause is added, so work orders without
                    // report-work records are not excluded by this mode alone.
                    if (!string.IsNullOrEmpty(reportworkwhere))
                    {
                        // A work order qualifies when at least one audited, non-deleted
                        // report-work record linked by WorkOrderBillID falls within the bounds;
                        // with both bounds set, the same record must satisfy both.
                        selectwhere += $@" and EXISTS(SELECT 1 FROM Aps_Bill_ReportWorkBillData rwb WHERE rwb.WorkOrderBillID=bill.BillID AND rwb.Deleted='0' AND rwb.BillAudit='1' {reportworkwhere}) ";
                    }
                }

                if (!string.IsNullOrEmpty(p.productptypeid))
                {
                    // An exact match on the product type; the value is bound as @productptypeid in
                    // both parameter objects.
                    selectwhere += $@" and bill.productptypeid=@productptypeid ";
                }

                if (!string.IsNullOrEmpty(p.reqstrictprocess))
                {
                    // Compared as given with bill.StrictProcess; an empty value adds no filter, so
                    // both kinds of work order are listed.
                    selectwhere += $@" and bill.StrictProcess=@reqstrictprocess ";
                }

                //计划开工时间
                if (!string.IsNullOrEmpty(p.planbegintime_comparisonoperators))
                {
                    //精确度
                    string accuracy=string.IsNullOrEmpty(p.planbegintime_compareaccuracy)? "19":Utils.GetLengthByCompareaccuracy(p.planbegintime_compareaccuracy);

                    // Accuracy is a character count for CONVERT style 120, whose full form
                    // yyyy-mm-dd hh:mi:ss is 19 characters, so the default "19" compares to the
                    // second. Both the column and the parameter are cut to that length, and the
                    // fixed-width strings then compare in time order. For example, with an
                    // accuracy of 10 both sides become yyyy-mm-dd, and EqualTo matches every time
                    // on that day. Any other length comes from Utils.GetLengthByCompareaccuracy.
                    switch (p.planbegintime_comparisonoperators)
                    {
                        //选择范围
                        case "SelectRange":
                            {
                                // SelectRange allows one open end. Both bounds give BETWEEN,
                                // inclusive at both ends; only a begin gives >=; only an end gives
                                // <=; neither adds nothing.
                                if (!string.IsNullOrEmpty(p.planbegintime_begin) && !string.IsNullOrEmpty(p.planbegintime_end))
                                {
                                    // LEFT on the parameter means a caller may send a full
                                    // timestamp even when comparing by a coarser accuracy; the
                                    // extra characters are dropped before comparing.
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy + "),bill.PlanBeginTime,120) BETWEEN LEFT(@planbegintime_begin,"+ accuracy + ") AND LEFT(@planbegintime_end,"+ accuracy + ") ";
                                }
                                else if (!string.IsNullOrEmpty(p.planbegintime_begin) && string.IsNullOrEmpty(p.planbegintime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(" + accuracy + "),bill.PlanBeginTime,120) >= LEFT(@planbegintime_begin,"+ accuracy + ")  ";
                                }
                                else if (string.IsNullOrEmpty(p.planbegintime_begin) && !string.IsNullOrEmpty(p.planbegintime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(" + accuracy + "),bill.PlanBeginTime,120) <= LEFT(@planbegintime_end,"+ accuracy + ") ";
                                }
                                break;
                            }

                        //动态范围
                        case "DynamicRange":
                            {
                                // DynamicRange ignores the requested accuracy, always compares
                                // full 19-character values, and adds a filter only when both
                                // bounds are present.
                                if (!string.IsNullOrEmpty(p.planbegintime_begin) && !string.IsNullOrEmpty(p.planbegintime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(19),bill.PlanBeginTime,120) BETWEEN LEFT(@planbegintime_begin,19) AND LEFT(@planbegintime_end,19) ";
                                }
                                break;
                            }
                        //等于
                        case "EqualTo":
                            {
                                // EqualTo, LessThan and LessThanOrEqualTo read the _begin value.
                                // An empty value, or an operator name not listed in this switch,
                                // adds no filter.
                                if (!string.IsNullOrEmpty(p.planbegintime_begin))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy + "),bill.PlanBeginTime,120) = LEFT(@planbegintime_begin,"+ accuracy + ")  ";

                                }
                                break;
                            }
                        //小于
                        case "LessThan":
                            {
                                if (!string.IsNullOrEmpty(p.planbegintime_begin))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy + "),bill.PlanBeginTime,120) < LEFT(@planbegintime_begin,"+ accuracy + ") ";
                                }
                                break;
                            }
                        //小于或等于
                        case "LessThanOrEqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.planbegintime_begin))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy + "),bill.PlanBeginTime,120) <= LEFT(@planbegintime_begin,"+ accuracy + ") ";
                                }
                                break;
                            }

                        //大于
                        case "GreaterThan":
                            {
                                // The greater-than cases take their bound from planbegintime_end,
                                // not _begin. A request that sends only _begin with these
                                // operators therefore gets no planned-start filter.
                                if (!string.IsNullOrEmpty(p.planbegintime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy + "),bill.PlanBeginTime,120) > LEFT(@planbegintime_end,"+ accuracy + ") ";
                                }
                                break;
                            }
                        //大于或等于
                        case "GreaterThanOrEqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.planbegintime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy + "),bill.PlanBeginTime,120) >= LEFT(@planbegintime_end,"+ accuracy + ") ";
                                }
                                break;
                            }
                    }


                }

                //计划结束时间
                if (!string.IsNullOrEmpty(p.planendtime_comparisonoperators))
                {
                    //精确度
                    string accuracy = string.IsNullOrEmpty(p.planendtime_compareaccuracy) ? "19" : Utils.GetLengthByCompareaccuracy(p.planendtime_compareaccuracy);
                    // The planned end time uses the same operator table and accuracy rules as the
                    // planned start time, with the planendtime_* values against bill.PlanEndTime.
                    switch (p.planendtime_comparisonoperators)
                    {
                        //选择范围
                        case "SelectRange":
                            {
                                // As above, the SelectRange branches cover both bounds, only
                                // begin, and only end; with neither bound the case adds nothing.
                                if (!string.IsNullOrEmpty(p.planendtime_begin) && !string.IsNullOrEmpty(p.planendtime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(" + accuracy + "),bill.PlanEndTime,120) BETWEEN LEFT(@planendtime_begin," + accuracy + ") AND LEFT(@planendtime_end," + accuracy + ") ";
                                }
                                else if (!string.IsNullOrEmpty(p.planendtime_begin) && string.IsNullOrEmpty(p.planendtime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(" + accuracy + "),bill.PlanEndTime,120) >= LEFT(@planendtime_begin," + accuracy + ") ";
                                }
                                else if (string.IsNullOrEmpty(p.planendtime_begin) && !string.IsNullOrEmpty(p.planendtime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(" + accuracy + "),bill.PlanEndTime,120) <= LEFT(@planendtime_end," + accuracy + ") ";
                                }
                                break;
                            }

                        //动态范围
                        case "DynamicRange":
                            {
                                // Full-second comparison regardless of
                                // planendtime_compareaccuracy, and only with both bounds.
                                if (!string.IsNullOrEmpty(p.planendtime_begin) && !string.IsNullOrEmpty(p.planendtime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(19),bill.PlanEndTime,120) BETWEEN LEFT(@planendtime_begin,19) AND LEFT(@planendtime_end,19) ";
                                }
                                break;
                            }
                        //等于
                        case "EqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.planendtime_begin))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(" + accuracy + "),bill.PlanEndTime,120) = LEFT(@planendtime_begin," + accuracy + ")  ";

                                }
                                break;
                            }
                        //小于
                        case "LessThan":
                            {
                                if (!string.IsNullOrEmpty(p.planendtime_begin))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(" + accuracy + "),bill.PlanEndTime,120) < LEFT(@planendtime_begin," + accuracy + ") ";
                                }
                                break;
                            }
                        //小于或等于
                        case "LessThanOrEqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.planendtime_begin))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(" + accuracy + "),bill.PlanEndTime,120) <= LEFT(@planendtime_begin,"+ accuracy + ") ";
                                }
                                break;
                            }

                        //大于
                        case "GreaterThan":
                            {
                                if (!string.IsNullOrEmpty(p.planendtime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy + "),bill.PlanEndTime,120) > LEFT(@planendtime_end,"+ accuracy + ") ";
                                }
                                break;
                            }
                        //大于或等于
                        case "GreaterThanOrEqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.planendtime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy + "),bill.PlanEndTime,120) >= LEFT(@planendtime_end,"+ accuracy + ") ";
                                }
                                break;
                            }
                    }
                }

                //实际开工时间
                if (!string.IsNullOrEmpty(p.realitybegintime_comparisonoperators))
                {
                    //精确度
                    string accuracy = string.IsNullOrEmpty(p.realitybegintime_compareaccuracy) ? "19" : Utils.GetLengthByCompareaccuracy(p.realitybegintime_compareaccuracy);

                    // The actual start time follows the same rules, against bill.RealityBeginTime
                    // with the realitybegintime_* values; work orders whose RealityBeginTime is
                    // NULL fail every comparison and drop out whenever a filter here is added.
                    switch (p.realitybegintime_comparisonoperators)
                    {
                        //选择范围
                        case "SelectRange":
                            {
                                if (!string.IsNullOrEmpty(p.realitybegintime_begin) && !string.IsNullOrEmpty(p.realitybegintime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(" + accuracy + "),bill.RealityBeginTime,120) BETWEEN LEFT(@realitybegintime_begin,"+ accuracy  + ") AND LEFT(@realitybegintime_end,"+ accuracy  + ") ";
                                }
                                else if (!string.IsNullOrEmpty(p.realitybegintime_begin) && string.IsNullOrEmpty(p.realitybegintime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(" + accuracy + "),bill.RealityBeginTime,120) >= LEFT(@realitybegintime_begin,"+ accuracy  + ") ";
                                }
                                else if (string.IsNullOrEmpty(p.realitybegintime_begin) && !string.IsNullOrEmpty(p.realitybegintime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(" + accuracy + "),bill.RealityBeginTime,120) <=LEFT(@realitybegintime_end,"+ accuracy  + ") ";
                                }
                                break;
                            }
                        //动态范围
                        case "DynamicRange":
                            {
                                // DynamicRange again fixes the length at 19 and needs both bounds.
                                if (!string.IsNullOrEmpty(p.realitybegintime_begin) && !string.IsNullOrEmpty(p.realitybegintime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(19),bill.RealityBeginTime,120) BETWEEN LEFT(@realitybegintime_begin,19) AND LEFT(@realitybegintime_end,19) ";
                                }
                                break;
                            }
                        //等于
                        case "EqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.realitybegintime_begin))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy  + "),bill.RealityBeginTime,120) = LEFT(@realitybegintime_begin,"+ accuracy  + ")  ";

                                }
                                break;
                            }
                        //小于
                        case "LessThan":
                            {
                                if (!string.IsNullOrEmpty(p.realitybegintime_begin))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy  + "),bill.RealityBeginTime,120) < LEFT(@realitybegintime_begin,"+ accuracy  + ") ";
                                }
                                break;
                            }
                        //小于或等于
                        case "LessThanOrEqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.realitybegintime_begin))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(" + accuracy + "),bill.RealityBeginTime,120) <= LEFT(@realitybegintime_begin,"+ accuracy + ") ";
                                }
                                break;
                            }
                        //大于
                        case "GreaterThan":
                            {
                                // As for the other time fields, the greater-than cases read the
                                // _end value.
                                if (!string.IsNullOrEmpty(p.realitybegintime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(" + accuracy + "),bill.RealityBeginTime,120) > LEFT(@realitybegintime_end,"+ accuracy + ") ";
                                }
                                break;
                            }
                        //大于或等于
                        case "GreaterThanOrEqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.realitybegintime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy + "),bill.RealityBeginTime,120) >= LEFT(@realitybegintime_end,"+ accuracy + ") ";
                                }
                                break;
                            }
                    }
                }


                //实际结束时间
                if (!string.IsNullOrEmpty(p.realityendtime_comparisonoperators))
                {
                    //精确度
                    string accuracy = string.IsNullOrEmpty(p.realityendtime_compareaccuracy) ? "19" : Utils.GetLengthByCompareaccuracy(p.realityendtime_compareaccuracy);
                    // The actual end time follows the same rules, against bill.RealityEndTime with
                    // the realityendtime_* values; rows without an actual end drop out once any of
                    // these filters applies.
                    switch (p.realityendtime_comparisonoperators)
                    {
                        //选择范围
                        case "SelectRange":
                            {
                                if (!string.IsNullOrEmpty(p.realityendtime_begin) && !string.IsNullOrEmpty(p.realityendtime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy  + "),bill.RealityEndTime,120) BETWEEN LEFT(@realityendtime_begin,"+ accuracy  + ") AND LEFT(@realityendtime_end,"+ accuracy  + ") ";
                                }
                                else if (!string.IsNullOrEmpty(p.realityendtime_begin) && string.IsNullOrEmpty(p.realityendtime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy  + "),bill.RealityEndTime,120) >= LEFT(@realityendtime_begin,"+ accuracy  + ") ";
                                }
                                else if (string.IsNullOrEmpty(p.realityendtime_begin) && !string.IsNullOrEmpty(p.realityendtime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy  + "),bill.RealityEndTime,120) <= LEFT(@realityendtime_end,"+ accuracy  + ") ";
                                }
                                break;
                            }
                        //动态范围
                        case "DynamicRange":
                            {
                                // Both bounds are required and the accuracy is fixed at 19
                                // characters.
                                if (!string.IsNullOrEmpty(p.realityendtime_begin) && !string.IsNullOrEmpty(p.realityendtime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(19),bill.RealityEndTime,120) BETWEEN LEFT(@realityendtime_begin,19) AND LEFT(@realityendtime_end,19) ";
                                }
                                break;
                            }
                        //等于
                        case "EqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.realityendtime_begin))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy  + "),bill.RealityEndTime,120) = LEFT(@realityendtime_begin,"+ accuracy  + ")  ";

                                }
                                break;
                            }
                        //小于
                        case "LessThan":
                            {
                                if (!string.IsNullOrEmpty(p.realityendtime_begin))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy  + "),bill.RealityEndTime,120) < LEFT(@realityendtime_begin,"+ accuracy  + ") ";
                                }
                                break;
                            }
                        //小于或等于
                        case "LessThanOrEqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.realityendtime_begin))
                                {
                                    selectwhere += " and CONVERT(VARCHAR(" + accuracy  + "),bill.RealityEndTime,120) <= LEFT(@realityendtime_begin,"+ accuracy + ") ";
                                }
                                break;
                            }
                        //大于
                        case "GreaterThan":
                            {
                                if (!string.IsNullOrEmpty(p.realityendtime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy + "),bill.RealityEndTime,120) > LEFT(@realityendtime_end,"+ accuracy + ") ";
                                }
                                break;
                            }
                        //大于或等于
                        case "GreaterThanOrEqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.realityendtime_end))
                                {
                                    selectwhere += " and CONVERT(VARCHAR("+ accuracy + "),bill.RealityEndTime,120) >= LEFT(@realityendtime_end,"+ accuracy + ") ";
                                }
                                break;
                            }
                    }
                }

                // Only condition "1" turns a quantity filter on. Unlike the time filters, each
                // fragment starts with the request's logical operator instead of a fixed "and".
                // That operator is first replaced by whatever GetSafeLogicalOperator returns, and
                // the result is spliced into the SQL text.
                if (p.planbaseqtycondition.condition == "1")
                {
                    p.planbaseqtycondition.logicaloperator = GetSafeLogicalOperator(p.planbaseqtycondition.logicaloperator);
                    // Bounds are bound as @planbaseqty_min and @planbaseqty_max from
                    // conditionvalue_min and conditionvalue_max. An operator name not listed here
                    // adds nothing, even with the condition on.
                    switch (p.planbaseqtycondition.comparisonoperators)
                    {
                        //动态范围
                        case "DynamicRange":
                            {
                                // DynamicRange for quantities behaves like SelectRange for times:
                                // both values give an inclusive BETWEEN, and a single value gives
                                // a one-sided bound.
                                if (!string.IsNullOrEmpty(p.planbaseqtycondition.conditionvalue_min) && !string.IsNullOrEmpty(p.planbaseqtycondition.conditionvalue_max))
                                {
                                    // If the operator is OR, SQL binds AND tighter inside the
                                    // "(1=1 ...)" group, so fragments A, B, this one C, and a
                                    // later " and " fragment D read as (1=1 and A and B) OR (C and
                                    // D). bill.Deleted stays outside the group, so deleted rows
                                    // remain excluded either way.
                                    selectwhere += $@" {p.planbaseqtycondition.logicaloperator} bill.planbaseqty BETWEEN @planbaseqty_min AND @planbaseqty_max ";
                                }
                                else if (!string.IsNullOrEmpty(p.planbaseqtycondition.conditionvalue_min) && string.IsNullOrEmpty(p.planbaseqtycondition.conditionvalue_max))
                                {
                                    selectwhere += $@" {p.planbaseqtycondition.logicaloperator} bill.planbaseqty >= @planbaseqty_min ";
                                }
                                else if (string.IsNullOrEmpty(p.planbaseqtycondition.conditionvalue_min) && !string.IsNullOrEmpty(p.planbaseqtycondition.conditionvalue_max))
                                {
                                    selectwhere += $@" {p.planbaseqtycondition.logicaloperator} bill.planbaseqty <= @planbaseqty_max ";
                                }
                                break;
                            }
                        //等于
                        case "EqualTo":
                            {
                                // EqualTo, LessThan and LessThanOrEqualTo use the minimum value;
                                // the greater-than cases below use the maximum value.
                                if (!string.IsNullOrEmpty(p.planbaseqtycondition.conditionvalue_min))
                                {
                                    selectwhere += $@" {p.planbaseqtycondition.logicaloperator}  bill.planbaseqty = @planbaseqty_min  ";
                                }
                                break;
                            }
                        //小于
                        case "LessThan":
                            {
                                if (!string.IsNullOrEmpty(p.planbaseqtycondition.conditionvalue_min))
                                {
                                    selectwhere += $@" {p.planbaseqtycondition.logicaloperator}  bill.planbaseqty < @planbaseqty_min ";
                                }
                                break;
                            }
                        //小于或等于
                        case "LessThanOrEqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.planbaseqtycondition.conditionvalue_min))
                                {
                                    selectwhere += $@" {p.planbaseqtycondition.logicaloperator} bill.planbaseqty <= @planbaseqty_min ";
                                }
                                break;
                            }

                        //大于
                        case "GreaterThan":
                            {
                                // GreaterThan reads conditionvalue_max, so a request sending only
                                // a minimum with this operator adds no filter.
                                if (!string.IsNullOrEmpty(p.planbaseqtycondition.conditionvalue_max))
                                {
                                    selectwhere += $@" {p.planbaseqtycondition.logicaloperator} bill.planbaseqty > @planbaseqty_max ";
                                }
                                break;
                            }
                        //大于或等于
                        case "GreaterThanOrEqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.planbaseqtycondition.conditionvalue_max))
                                {
                                    selectwhere += $@" {p.planbaseqtycondition.logicaloperator} bill.planbaseqty >= @planbaseqty_max ";
                                }
                                break;
                            }
                    }
                }

                // The good-quantity filter mirrors the planned-quantity filter, on
                // bill.goodbaseqty with @goodbaseqty_min and @goodbaseqty_max.
                if (p.goodbaseqtycondition.condition == "1")
                {
                    p.goodbaseqtycondition.logicaloperator = GetSafeLogicalOperator(p.goodbaseqtycondition.logicaloperator);
                    switch (p.goodbaseqtycondition.comparisonoperators)
                    {
                        //动态范围
                        case "DynamicRange":
                            {
                                // Both values give BETWEEN, and one value gives a one-sided bound.
                                if (!string.IsNullOrEmpty(p.goodbaseqtycondition.conditionvalue_min) && !string.IsNullOrEmpty(p.goodbaseqtycondition.conditionvalue_max))
                                {
                                    selectwhere += $@" {p.goodbaseqtycondition.logicaloperator} bill.goodbaseqty BETWEEN @goodbaseqty_min AND @goodbaseqty_max ";
                                }
                                else if (!string.IsNullOrEmpty(p.goodbaseqtycondition.conditionvalue_min) && string.IsNullOrEmpty(p.goodbaseqtycondition.conditionvalue_max))
                                {
                                    selectwhere += $@" {p.goodbaseqtycondition.logicaloperator} bill.goodbaseqty >= @goodbaseqty_min ";
                                }
                                else if (string.IsNullOrEmpty(p.goodbaseqtycondition.conditionvalue_min) && !string.IsNullOrEmpty(p.goodbaseqtycondition.conditionvalue_max))
                                {
                                    selectwhere += $@" {p.goodbaseqtycondition.logicaloperator} bill.goodbaseqty <= @goodbaseqty_max ";
                                }
                                break;
                            }
                        //等于
                        case "EqualTo":
                            {
                                // Equality reads the minimum value, as in the planned-quantity
                                // filter.
                                if (!string.IsNullOrEmpty(p.goodbaseqtycondition.conditionvalue_min))
                                {
                                    selectwhere += $@" {p.goodbaseqtycondition.logicaloperator}  bill.goodbaseqty = @goodbaseqty_min  ";
                                }
                                break;
                            }
                        //小于
                        case "LessThan":
                            {
                                if (!string.IsNullOrEmpty(p.goodbaseqtycondition.conditionvalue_min))
                                {
                                    selectwhere += $@" {p.goodbaseqtycondition.logicaloperator}  bill.goodbaseqty < @goodbaseqty_min ";
                                }
                                break;
                            }
                        //小于或等于
                        case "LessThanOrEqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.goodbaseqtycondition.conditionvalue_min))
                                {
                                    selectwhere += $@" {p.goodbaseqtycondition.logicaloperator} bill.goodbaseqty <= @goodbaseqty_min ";
                                }
                                break;
                            }

                        //大于
                        case "GreaterThan":
                            {
                                if (!string.IsNullOrEmpty(p.goodbaseqtycondition.conditionvalue_max))
                                {
                                    selectwhere += $@" {p.goodbaseqtycondition.logicaloperator} bill.goodbaseqty > @goodbaseqty_max ";
                                }
                                break;
                            }
                        //大于或等于
                        case "GreaterThanOrEqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.goodbaseqtycondition.conditionvalue_max))
                                {
                                    selectwhere += $@" {p.goodbaseqtycondition.logicaloperator} bill.goodbaseqty >= @goodbaseqty_max ";
                                }
                                break;
                            }
                    }
                }

                // The defects-quantity filter mirrors the two above, on bill.defectsbaseqty with
                // @defectsbaseqty_min and @defectsbaseqty_max.
                if (p.defectsbaseqtycondition.condition == "1")
                {
                    p.defectsbaseqtycondition.logicaloperator = GetSafeLogicalOperator(p.defectsbaseqtycondition.logicaloperator);
                    switch (p.defectsbaseqtycondition.comparisonoperators)
                    {
                        //动态范围
                        case "DynamicRange":
                            {
                                // Same one-or-both-bounds handling as the other quantity ranges.
                                if (!string.IsNullOrEmpty(p.defectsbaseqtycondition.conditionvalue_min) && !string.IsNullOrEmpty(p.defectsbaseqtycondition.conditionvalue_max))
                                {
                                    selectwhere += $@" {p.defectsbaseqtycondition.logicaloperator} bill.defectsbaseqty BETWEEN @defectsbaseqty_min AND @defectsbaseqty_max ";
                                }
                                else if (!string.IsNullOrEmpty(p.defectsbaseqtycondition.conditionvalue_min) && string.IsNullOrEmpty(p.defectsbaseqtycondition.conditionvalue_max))
                                {
                                    selectwhere += $@" {p.defectsbaseqtycondition.logicaloperator} bill.defectsbaseqty >= @defectsbaseqty_min ";
                                }
                                else if (string.IsNullOrEmpty(p.defectsbaseqtycondition.conditionvalue_min) && !string.IsNullOrEmpty(p.defectsbaseqtycondition.conditionvalue_max))
                                {
                                    selectwhere += $@" {p.defectsbaseqtycondition.logicaloperator} bill.defectsbaseqty <= @defectsbaseqty_max ";
                                }
                                break;
                            }
                        //等于
                        case "EqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.defectsbaseqtycondition.conditionvalue_min))
                                {
                                    selectwhere += $@" {p.defectsbaseqtycondition.logicaloperator}  bill.defectsbaseqty = @defectsbaseqty_min  ";
                                }
                                break;
                            }
                        //小于
                        case "LessThan":
                            {
                                if (!string.IsNullOrEmpty(p.defectsbaseqtycondition.conditionvalue_min))
                                {
                                    selectwhere += $@" {p.defectsbaseqtycondition.logicaloperator}  bill.defectsbaseqty < @defectsbaseqty_min ";
                                }
                                break;
                            }
                        //小于或等于
                        case "LessThanOrEqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.defectsbaseqtycondition.conditionvalue_min))
                                {
                                    selectwhere += $@" {p.defectsbaseqtycondition.logicaloperator} bill.defectsbaseqty <= @defectsbaseqty_min ";
                                }
                                break;
                            }

                        //大于
                        case "GreaterThan":
                            {
                                if (!string.IsNullOrEmpty(p.defectsbaseqtycondition.conditionvalue_max))
                                {
                                    selectwhere += $@" {p.defectsbaseqtycondition.logicaloperator} bill.defectsbaseqty > @defectsbaseqty_max ";
                                }
                                break;
                            }
                        //大于或等于
                        case "GreaterThanOrEqualTo":
                            {
                                if (!string.IsNullOrEmpty(p.defectsbaseqtycondition.conditionvalue_max))
                                {
                                    selectwhere += $@" {p.defectsbaseqtycondition.logicaloperator} bill.defectsbaseqty >= @defectsbaseqty_max ";
                                }
                                break;
                            }
                    }
                }

                // Each item pairs a custom-field ID with a text to find. Items missing either
                // part, or whose ID has characters other than letters, digits and underscores, are
                // skipped without error.
                if (p.billuserdefinedsearchlist != null && p.billuserdefinedsearchlist.Count > 0)
                {
                    string UserDefinedIDCondition = string.Empty;
                    string UserDefinedIDSelect = string.Empty;
                    foreach (GetWorkOrderBillList_billuserdefinedsearch searchitem in p.billuserdefinedsearchlist)
                    {
                        if (!string.IsNullOrEmpty(searchitem.userdefinedid) && !string.IsNullOrEmpty(searchitem.userdefinedsearch) && IsSafeSqlIdentifier(searchitem.userdefinedid))
                        {
                            // The ID goes into the SQL twice: in the PIVOT IN list, where it names
                            // the UserDefinedID value that becomes a column, and as abw.<id> in
                            // that field's LIKE test.
                            UserDefinedIDCondition = UserDefinedIDCondition + searchitem.userdefinedid + ",";
                            // The search text sits inside a SQL literal with each single quote
                            // doubled, so it's becomes '%it''s%'. Percent and underscore in the
                            // text keep their LIKE wildcard meaning.
                            UserDefinedIDSelect = UserDefinedIDSelect + @" AND abw." + searchitem.userdefinedid + " like '%" + searchitem.userdefinedsearch.Replace("'", "''") + "%'";
                        }

                    }
                    // Drops the trailing comma. If every item was skipped, the list is empty and
                    // no custom-field clause is added.
                    UserDefinedIDCondition = UserDefinedIDCondition.TrimEnd(',');

                    if (!string.IsNullOrEmpty(UserDefinedIDCondition))
                    {
                    // PIVOT turns each work order's custom rows into one row, with a column per
                    // requested ID holding MAX of its value. The LIKE tests are joined with AND,
                    // so a work order matches only when every requested field contains its text. A
                    // field with no stored value is NULL and fails its LIKE.
                    selectwhere += " AND EXISTS(SELECT 1 FROM (SELECT * FROM (\r\n" +
                                    @"                    SELECT BillID, UserDefinedID, UserDefinedValue FROM Aps_Bill_WorkOrderUserDefinedData) p PIVOT
                        (max(UserDefinedValue) FOR UserDefinedID IN (" + UserDefinedIDCondition + @") ) AS pvt 
                    ) abw where abw.BillID=bill.BillID " + UserDefinedIDSelect + " ) ";
                    }

                }


                // An exact login match on the creator; the update login below works the same way
                // on UpdateLoginID.
                if (!string.IsNullOrEmpty(p.createloginid))
                {
                    selectwhere += " and bill.CreateLoginID=@createloginid ";
                }

                if (!string.IsNullOrEmpty(p.updateloginid))
                {
                    selectwhere += " AND bill.UpdateLoginID=@updateloginid ";
                }

                // The creation and update time filters need both bounds; one alone is ignored. The
                // column is cut to the 19 characters of style 120, but the parameter is not cut,
                // so bounds should be full yyyy-mm-dd hh:mi:ss strings. An end bound of only
                // yyyy-mm-dd sorts before every time on that day, so that day's rows fall outside.
                if (!string.IsNullOrEmpty(p.createtime_begin) && !string.IsNullOrEmpty(p.createtime_end))
                {
                    selectwhere += " and CONVERT(VARCHAR(19),bill.CreateTime,120)  BETWEEN @createtime_begin AND @createtime_end ";
                }

                if (!string.IsNullOrEmpty(p.updatetime_begin) && !string.IsNullOrEmpty(p.updatetime_end))
                {
                    selectwhere += " and CONVERT(VARCHAR(19),bill.UpdateTime,120)  BETWEEN @updatetime_begin AND @updatetime_end ";
                }


                // billcode and billcomment are wrapped in % on both sides when bound below, so
                // these LIKE tests find substrings; % or _ typed by the user also act as
                // wildcards.
                if (!string.IsNullOrEmpty(p.billcode))
                {
                    selectwhere += " AND bill.billcode like @billcode ";
                }

                // Matches work orders having any process-body line whose TaskProcessid equals the
                // given process.
                if (!string.IsNullOrEmpty(p.processid))
                {
                    selectwhere += " AND EXISTS(SELECT 1 FROM dbo.Aps_Bill_WorkOrderProcessBody body WHERE body.BillID=bill.BillID AND body.TaskProcessid=@processid) ";
                }

                if (!string.IsNullOrEmpty(p.billcomment))
                {
                    selectwhere += " AND bill.Comment like @billcomment ";
                }

                // Overdue means the planned end has passed and the state is neither Finished (9)
                // nor Canceled (10). fastsearch and billoverdue are read separately, so both can
                // add this same clause, which narrows nothing further.
                if (p.fastsearch == "Overdue")
                {
                    selectwhere += " AND bill.PlanEndTime<GETDATE() AND bill.BillState NOT IN(9,10) ";
                }
                else if (p.fastsearch == "Last7DaysInteraction")
                {
                    // The lower bound is the week boundary computed by DATEDIFF(week, 0,
                    // GETDATE()), and the upper bound is seven days after it. This covers the
                    // calendar week containing today, not the seven days before now.
                    selectwhere += @" and bill.PlanEndTime >= DATEADD(week, DATEDIFF(week, 0, GETDATE()), 0) AND bill.PlanEndTime < DATEADD(week, DATEDIFF(week, 0, GETDATE()), 7) ";
                }

                if (p.billoverdue == "Overdue")
                {
                    selectwhere += " AND bill.PlanEndTime<GETDATE() AND bill.BillState NOT IN(9,10) ";
                }
                else if (p.billoverdue == "Normal")
                {
                    // Normal needs a planned end strictly in the future, so a row with a NULL
                    // PlanEndTime satisfies neither Overdue nor Normal.
                    selectwhere += " AND bill.PlanEndTime>GETDATE() ";
                }


                // The state name maps to the stored code, the reverse of the CASE in the list
                // query. An empty or unknown name leaves billstate empty and adds no state filter.
                string billstate = string.Empty;
                switch (p.billstate)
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
                if (!string.IsNullOrEmpty(billstate))
                {
                    // The count query searches selectwhere for this exact text, spaces included,
                    // to remove it, so the two must stay identical.
                    selectwhere += " AND bill.BillState=@state ";
                }

                // Priority names map to codes the same way, with Stop stored as -1. An empty or
                // unknown name adds no filter, and @priority is then bound as an empty string that
                // appears in no fragment.
                string billpriority = string.Empty;
                switch (p.billpriority)
                {
                    case "Normal":
                        billpriority = "0";
                        break;
                    case "Queue":
                        billpriority = "2";
                        break;
                    case "Urgency":
                        billpriority = "3";
                        break;
                    case "Stop":
                        billpriority = "-1";
                        break;
                }
                if (!string.IsNullOrEmpty(billpriority))
                {
                    selectwhere += " AND bill.BillPriority=@priority ";
                }

                //判断是否是默认搜索
                if (p.searchtype == "Default")
                {
                    // The search types refer to the aliases p (product type) and createuser, which
                    // both queries join. A new fragment that uses an alias needs that join in the
                    // count query too. searchvalue is bound with % on each side, so an absent
                    // value becomes "%%" and matches every non-NULL text.
                    selectwhere += @" AND( bill.BillCode LIKE @searchvalue  or p.PTypeCode LIKE @searchvalue or p.PTypeName LIKE @searchvalue or p.Standard LIKE @searchvalue or p.Comment LIKE @searchvalue) ";
                }
                //产品编码、产品名称、规格型号
                else if (p.searchtype == "ProductPType")
                {
                    // Limited to the three product-type text columns; the bill code and comments
                    // are not searched here.
                    selectwhere += @" AND( p.PTypeCode LIKE @searchvalue or p.PTypeName LIKE @searchvalue or p.Standard LIKE @searchvalue ) ";
                }
                //工单备注
                else if (p.searchtype == "Comment")
                {
                    selectwhere += @" AND BIll.Comment LIKE @searchvalue ";
                }
                //工单创建人用户名
                else if (p.searchtype == "CreateLoginName")
                {
                    // createuser is a LEFT JOIN, so a work order whose creator has no user row has
                    // a NULL UserName and never matches this search.
                    selectwhere += @" AND createuser.UserName LIKE @searchvalue ";
                }
                //自定义查询
                else if (p.searchtype == "UserDefined")
                {
                    // Searches the raw custom-value rows, not the pivot above: a work order
                    // matches when any one of its custom values contains the text.
                    selectwhere += @" AND EXISTS(SELECT 1 FROM Aps_Bill_WorkOrderUserDefinedData abw WHERE abw.BillID=bill.BillID AND abw.UserDefinedValue LIKE @searchvalue ) ";
                }

                string sortparam = string.Empty;

                // Three product sort keys map to product-type columns. Every other value is taken
                // as a bill column name, bracketed with any ] doubled, so BillCode becomes
                // bill.[BillCode]; a null sortparam is treated as an empty name.
                if (new string[] { "ProductCode", "ProductStandard", "ProductName" }.Contains(p.sortparam))
                {
                    if (p.sortparam == "ProductCode")
                    {
                        sortparam = "p.PTypeCode";
                    }
                    if (p.sortparam == "ProductStandard")
                    {
                        sortparam = "p.Standard";
                    }
                    if (p.sortparam == "ProductName")
                    {
                        sortparam = "p.PTypeName";
                    }
                }
                else
                {
                    sortparam = "bill.[" + (p.sortparam ?? string.Empty).Replace("]", "]]") + "]";
                }

                string sortparamrule = string.Empty;
                // sorttype "0" sorts descending, and any other value ascending. Except when
                // sorting by priority itself, urgent orders (priority 3) come first, and the
                // chosen key orders rows within each group.
                if (p.sortparam == "BillPriority")
                {
                    sortparamrule = "order by " + sortparam + (p.sorttype == "0" ? " desc " : " asc");
                }
                else
                {
                    sortparamrule = " order by  CASE WHEN bill.BillPriority=3 THEN '1' ELSE '0' end desc," + sortparam + (p.sorttype == "0" ? " desc " : " asc");
                }


                // ROW_NUMBER over the chosen order numbers every matching row, and the outer WHERE
                // keeps only the page slice, so paging happens in SQL. The product-type join is
                // INNER, so a work order without a product-type row never appears. Only the
                // default, non-stopped unit is joined, leaving baseunitname NULL when there is
                // none. Times come back as style 121 cut to 16 characters, yyyy-mm-dd hh:mi.
                string sql = @" SELECT * FROM(
                                    SELECT ROW_NUMBER() OVER (" + sortparamrule + @") AS id,
                                    bill.BillSource,bill.sourcebilltype,bill.sourcebillid,bill.sourcedetailid,
                                    bill.BillID,bill.BillCode,bill.BillDate AS Data,bill.ProductPTypeID AS productptypeid,
                                    p.PTypeCode AS productptypecode,p.PTypeName AS productptypename,
                                    bill.GoodsNumber,bill.ProduceDate,p.Standard,p.Type,p.Area,p.ItemTypeID,
                                    dbo.FN_Aps_NumberClearZero(CAST(bill.ValidDate AS VARCHAR(100))) AS ValidDate, 
                                    dbo.FN_Aps_NumberClearZero(CAST(bill.PlanBaseQty AS VARCHAR(100))) AS PlanBaseQty,
                                    dbo.FN_Aps_NumberClearZero(CAST(bill.CompleteBaseQty AS VARCHAR(100))) AS CompleteBaseQty,
                                    dbo.FN_Aps_NumberClearZero(CAST(bill.GoodBaseQty AS VARCHAR(100))) AS GoodBaseQty,
                                    dbo.FN_Aps_NumberClearZero(CAST(bill.DefectsBaseQty AS VARCHAR(100))) AS DefectsBaseQty,
                                    bill.erpitemid AS erpitemid,----从 bin里面获取方便对接其他系列 bpl.FullName AS erpitemname,
                                    abu.UnitName AS baseunitname,
                                    CONVERT(VARCHAR(16), bill.PlanBeginTime,121) AS PlanBeginTime,CONVERT(VARCHAR(16), bill.PlanEndTime,121) AS PlanEndTime,
                                    CONVERT(VARCHAR(16), bill.RealityBeginTime,121) AS RealityBeginTime,CONVERT(VARCHAR(16), bill.RealityEndTime,121) AS RealityEndTime,
                                    '' AS productimgsmallurl,
                                    CASE WHEN (bill.BillState='0' OR bill.BillState='1') AND bill.planendtime<GETDATE() THEN 'Overdue' 
                                    ELSE 'Normal' END as billoverdue,
                                    CASE
                                    WHEN bill.BillPriority = '0' THEN 'Normal'
                                    WHEN bill.BillPriority = '2' THEN 'Queue'
                                    WHEN bill.BillPriority = '3' THEN 'Urgency'
                                    WHEN bill.BillPriority = '-1' THEN 'Stop'
                                    ELSE '' END AS billpriority,
                                    CASE
                                    WHEN bill.BillState = '0' THEN 'NotStarted'
                                    WHEN bill.BillState = '1' THEN 'Running'
                                    WHEN bill.BillState = '9' THEN 'Finished'
                                    WHEN bill.BillState = '10' THEN 'Canceled'
                                    ELSE '' END AS billstate,bill.TaskQty,bill.ProcessQty,bill.CreateLoginID,createuser.UserName AS createloginname,
                                    CONVERT(VARCHAR(20), bill.CreateTime,121) AS CreateTime,
                                    bill.UpdateLoginID,updateuser.UserName AS updateloginname,
                                    CONVERT(VARCHAR(20), bill.UpdateTime,121) AS UpdateTime,bill.Comment
                                    FROM dbo.Aps_Bill_WorkOrderIndex bill
                                    INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = bill.ProductPTypeID
                                    LEFT JOIN dbo.Aps_Bas_PTypeUnit abp ON p.PTypeID=abp.PTypeID AND abp.IsDefault='1' AND abp.IsStop='0'
                                    LEFT JOIN dbo.Aps_Bas_Unit abu ON abp.UnitID=abu.UnitID
                                    LEFT JOIN dbo.Aps_Sys_User createuser ON bill.CreateLoginID = createuser.LoginID
                                    LEFT JOIN dbo.Aps_Sys_User updateuser ON bill.UpdateLoginID = updateuser.LoginID
                                    where 1=1 and bill.Deleted='0' and (1=1 " + selectwhere + @" )
                                    ) a WHERE a.id BETWEEN @pageBegin AND @pageEnd ";

                //初始化数据库链接
                using (var conn = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(p.dbname)))
                {
                    #region 工单

                    //查询工单
                    var datajson = conn.QueryDataTable(sql, new { planbegintime_begin = p.planbegintime_begin, planbegintime_end = p.planbegintime_end, planendtime_begin = p.planendtime_begin, planendtime_end = p.planendtime_end, realitybegintime_begin = p.realitybegintime_begin, realitybegintime_end = p.realitybegintime_end, realityendtime_begin = p.realityendtime_begin, realityendtime_end = p.realityendtime_end, createloginid = p.createloginid, updateloginid = p.updateloginid, createtime_begin = p.createtime_begin, createtime_end = p.createtime_end, updatetime_begin = p.updatetime_begin, updatetime_end = p.updatetime_end, processid = p.processid,  billcomment = "%" + p.billcomment + "%" ,state= billstate,priority= billpriority,searchvalue = "%" + p.searchvalue + "%", billcode= "%" + p.billcode + "%", productptypeid=p.productptypeid, reqstrictprocess=p.reqstrictprocess, reportworkbegintime = p.reportworkbegintime, reportworkendtime = p.reportworkendtime, pageBegin= pageBegin, pageEnd= pageEnd ,
                        planbaseqty_min= p.planbaseqtycondition.conditionvalue_min,planbaseqty_max=p.planbaseqtycondition.conditionvalue_max,
                        goodbaseqty_min=p.goodbaseqtycondition.conditionvalue_min,goodbaseqty_max=p.goodbaseqtycondition.conditionvalue_max,
                        defectsbaseqty_min=p.defectsbaseqtycondition.conditionvalue_min,defectsbaseqty_max=p.defectsbaseqtycondition.conditionvalue_max});

                    // When this page is empty, billdatalist is left as the model created it, and
                    // only the state counts are filled in.
                    if (datajson.Rows.Count > 0)
                    {
                        var billdatalist = new List<ReturnWorkOrderBillList>();

                        // Rows are copied in the order the page query returned them, which is the
                        // ROW_NUMBER order.
                        for (int i = 0; i < datajson.Rows.Count; i++)
                        {
                            var billdatamodel = new ReturnWorkOrderBillList();
                            // ToString on a DBNull cell gives an empty string, so NULL columns
                            // reach the client as "" rather than null.
                            billdatamodel.billsource = datajson.Rows[i]["BillSource"].ToString();

                            billdatamodel.sourcebilltype = datajson.Rows[i]["sourcebilltype"].ToString();

                            billdatamodel.sourcebillid = datajson.Rows[i]["sourcebillid"].ToString();

                            billdatamodel.sourcedetailid = datajson.Rows[i]["sourcedetailid"].ToString();

                            billdatamodel.billid = datajson.Rows[i]["BillID"].ToString();

                            billdatamodel.billcode = datajson.Rows[i]["BillCode"].ToString();

                            // The bill date is read from the column the query aliases as Data.
                            billdatamodel.billdate = datajson.Rows[i]["Data"].ToString();

                            billdatamodel.productptypeid = datajson.Rows[i]["productptypeid"].ToString();

                            billdatamodel.productptypecode = datajson.Rows[i]["productptypecode"].ToString();

                            billdatamodel.productptypename = datajson.Rows[i]["productptypename"].ToString();

                            billdatamodel.standard = datajson.Rows[i]["Standard"].ToString();

                            billdatamodel.type = datajson.Rows[i]["Type"].ToString();

                            billdatamodel.area = datajson.Rows[i]["Area"].ToString();

                            billdatamodel.itemtypeid = datajson.Rows[i]["ItemTypeID"].ToString();

                            billdatamodel.goodsnumber = datajson.Rows[i]["GoodsNumber"].ToString();

                            billdatamodel.producedate = datajson.Rows[i]["ProduceDate"].ToString();

                            billdatamodel.validdate = datajson.Rows[i]["ValidDate"].ToString();

                            billdatamodel.planbaseqty = datajson.Rows[i]["PlanBaseQty"].ToString();

                            billdatamodel.completebaseqty = datajson.Rows[i]["CompleteBaseQty"].ToString();

                            billdatamodel.goodbaseqty = datajson.Rows[i]["GoodBaseQty"].ToString();

                            billdatamodel.defectsbaseqty = datajson.Rows[i]["DefectsBaseQty"].ToString();

                            //从 bin里面获取方便对接其他系列
                            billdatamodel.erpitemid = datajson.Rows[i]["erpitemid"].ToString();
                            // GetErpItemName is called once per row with the open connection and
                            // the row's erpitemid. The list query selects no item name column, so
                            // the name comes only from here.
                            billdatamodel.erpitemname = Utils.GetErpItemName(conn, datajson.Rows[i]["erpitemid"].ToString());

                            billdatamodel.baseunitname = datajson.Rows[i]["baseunitname"].ToString();

                            billdatamodel.planbegintime = datajson.Rows[i]["PlanBeginTime"].ToString();

                            billdatamodel.planendtime = datajson.Rows[i]["PlanEndTime"].ToString();

                            // DataRow lookup by name falls back to a case-insensitive match when
                            // no exact match exists, so "RealityEndtime" finds the RealityEndTime
                            // column.
                            billdatamodel.realityendtime = datajson.Rows[i]["RealityEndtime"].ToString();

                            billdatamodel.realitybegintime = datajson.Rows[i]["RealityBeginTime"].ToString();

                            billdatamodel.productimgsmallurl = datajson.Rows[i]["productimgsmallurl"].ToString();

                            // billoverdue, billpriority and billstate are already text from the
                            // CASE expressions. A code outside the listed ones comes back as an
                            // empty string.
                            billdatamodel.billoverdue = datajson.Rows[i]["billoverdue"].ToString();

                            billdatamodel.billpriority = datajson.Rows[i]["billpriority"].ToString();

                            billdatamodel.billstate = datajson.Rows[i]["billstate"].ToString();

                            billdatamodel.taskqty = datajson.Rows[i]["TaskQty"].ToString();

                            billdatamodel.processqty = datajson.Rows[i]["ProcessQty"].ToString();

                            billdatamodel.createloginid = datajson.Rows[i]["CreateLoginID"].ToString();

                            billdatamodel.createloginname = datajson.Rows[i]["createloginname"].ToString();

                            billdatamodel.createtime = datajson.Rows[i]["CreateTime"].ToString();

                            billdatamodel.updateloginid = datajson.Rows[i]["UpdateLoginID"].ToString();

                            billdatamodel.updateloginname = datajson.Rows[i]["updateloginname"].ToString();

                            billdatamodel.updatetime = datajson.Rows[i]["UpdateTime"].ToString();

                            billdatamodel.comment = datajson.Rows[i]["Comment"].ToString();

                            // Lists the process lines of one work order in SortNum order, each
                            // joined to its non-deleted task and to its process; lines lacking
                            // either are dropped by the inner joins. completeratio is complete
                            // over planned quantity times 100, rounded to a whole number, and
                            // NULLIF makes it NULL when the planned quantity is 0. For decimal
                            // quantities, 45 complete of 60 planned gives 75.
                            string selectbodydata = @"  SELECT body.BillID,body.DetailID,body.TaskSource,body.SortNum,body.ProcessType,
                                                            task.TaskProcessID,p.ProcessCode AS taskprocesscode,p.ProcessName AS taskprocessname,
                                                            body.ReportWorkQtyRatio,body.ProductionCycle AS productioncycle,body.PlanManHour AS planmanhour,
                                                            dbo.FN_Aps_NumberClearZero(CAST(task.PlanBaseQty AS VARCHAR(100))) AS PlanBaseQty,
                                                            dbo.FN_Aps_NumberClearZero(CAST(task.CompleteBaseQty AS VARCHAR(100))) AS CompleteBaseQty,
                                                            dbo.FN_Aps_NumberClearZero(CAST(task.GoodBaseQty AS VARCHAR(100))) AS GoodBaseQty,
                                                            dbo.FN_Aps_NumberClearZero(CAST(task.DefectsBaseQty AS VARCHAR(100))) AS DefectsBaseQty,
                                                            CAST((task.CompleteBaseQty/NULLIF(task.PlanBaseQty,0))*100 AS NUMERIC(5,0))  AS completeratio,
                                                            CONVERT(VARCHAR(20),task.PlanBeginTime,120) AS PlanBeginTime,
                                                            CONVERT(VARCHAR(20),task.PlanEndTime,120) AS PlanEndTime,
                                                            CONVERT(VARCHAR(20),task.RealityBeginTime,120) AS RealityBeginTime,
                                                            CONVERT(VARCHAR(20),task.RealityEndTime,120) AS RealityEndTime,task.Comment
                                                            FROM dbo.Aps_Bill_WorkOrderProcessBody body
                                                            INNER JOIN Aps_Bill_TaskIndex task ON task.WorkOrderDetailID=body.DetailID AND task.WorkOrderBillID = body.BillID AND task.Deleted='0'
                                                            INNER JOIN dbo.Aps_Bas_Process p ON task.TaskProcessID = p.ProcessID 
                                                            WHERE body.BillID=@BillID order by sortNum asc ";

                            // One body query per list row on the same connection, so a page of 20
                            // rows runs 20 of these queries plus 20 GetErpItemName calls.
                            var bodydatalist = conn.Query<ReturnWorkOrderBillbodyList>(selectbodydata, new { BillID = datajson.Rows[i]["BillID"].ToString() }).ToList();

                            billdatamodel.bodydatalist = bodydatalist;

                            billdatalist.Add(billdatamodel);
                        }

                        // Assigned only after every row has its body lines, so a failure partway
                        // leaves the model's list unset.
                        retModel.billdatalist = billdatalist;
                    }

                    #endregion

                    #region 工单状态统计

                    // All four counts start at "0", so a state with no matching rows still reports
                    // zero.
                    var billstatesummarized = new ReturnWorkOrderBillSum();
                    billstatesummarized.notstartedbillcount = "0";
                    billstatesummarized.runningbillcount = "0";
                    billstatesummarized.finishedbillcount = "0";
                    billstatesummarized.canceledbillcount = "0";

                    // Every filter except the state filter is reused, so the counts show how the
                    // other filters split across states. For example, asking for Running still
                    // reports the NotStarted, Finished and Canceled counts.
                    string billstatesummarizedwhere= selectwhere;
                    if (billstatesummarizedwhere.Contains(" AND bill.BillState=@state "))
                    {
                        billstatesummarizedwhere = billstatesummarizedwhere.Replace(" AND bill.BillState=@state ", "");
                    }

                    // Counts cover all matching rows, not just the current page: the ROW_NUMBER
                    // column is computed but no page bounds are applied. The joins repeat those of
                    // the list query, so fragments naming p or createuser still resolve.
                    string billstatesummarizedsql = $@" SELECT billstate,COUNT(1) as  billstatecount FROM(
                                    SELECT ROW_NUMBER() OVER (" + sortparamrule + @") AS id,bill.BillID,bill.BillCode,
                                    CASE
                                    WHEN bill.BillState = '0' THEN 'NotStarted'
                                    WHEN bill.BillState = '1' THEN 'Running'
                                    WHEN bill.BillState = '9' THEN 'Finished'
                                    WHEN bill.BillState = '10' THEN 'Canceled'
                                    ELSE '' END AS billstate
                                    FROM dbo.Aps_Bill_WorkOrderIndex bill
                                    INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = bill.ProductPTypeID
                                    LEFT JOIN dbo.Aps_Bas_PTypeUnit abp ON p.PTypeID=abp.PTypeID AND abp.IsDefault='1' AND abp.IsStop='0'
                                    LEFT JOIN dbo.Aps_Bas_Unit abu ON abp.UnitID=abu.UnitID
                                    LEFT JOIN dbo.Aps_Sys_User createuser ON bill.CreateLoginID = createuser.LoginID
                                    LEFT JOIN dbo.Aps_Sys_User updateuser ON bill.CreateLoginID = updateuser.LoginID
                                    where 1=1 and bill.Deleted='0' and (1=1 " + billstatesummarizedwhere + $@" )
                                    ) a GROUP BY a.billstate";

                    // The parameters repeat those of the list query minus the page bounds, which
                    // this query doesn't use. A parameter added for a new fragment must go into
                    // both objects, or one query fails on an undeclared variable.
                    var datajsonbillstatesummarized = conn.QueryDataTable(billstatesummarizedsql, new { planbegintime_begin = p.planbegintime_begin, planbegintime_end = p.planbegintime_end, planendtime_begin = p.planendtime_begin, planendtime_end = p.planendtime_end, realitybegintime_begin = p.realitybegintime_begin, realitybegintime_end = p.realitybegintime_end, realityendtime_begin = p.realityendtime_begin, realityendtime_end = p.realityendtime_end, createloginid = p.createloginid, updateloginid = p.updateloginid, createtime_begin = p.createtime_begin, createtime_end = p.createtime_end, updatetime_begin = p.updatetime_begin, updatetime_end = p.updatetime_end, processid = p.processid, billcomment = "%" + p.billcomment + "%", state = billstate, priority = billpriority, searchvalue = "%" + p.searchvalue + "%", billcode = "%" + p.billcode + "%", productptypeid = p.productptypeid, reqstrictprocess = p.reqstrictprocess, reportworkbegintime = p.reportworkbegintime, reportworkendtime = p.reportworkendtime, planbaseqty_min = p.planbaseqtycondition.conditionvalue_min, planbaseqty_max = p.planbaseqtycondition.conditionvalue_max,
                        goodbaseqty_min = p.goodbaseqtycondition.conditionvalue_min, goodbaseqty_max = p.goodbaseqtycondition.conditionvalue_max,
                        defectsbaseqty_min = p.defectsbaseqtycondition.conditionvalue_min, defectsbaseqty_max = p.defectsbaseqtycondition.conditionvalue_max });


                    // A group whose state text is empty, from a code outside the four known ones,
                    // is counted by SQL but copied into no field.
                    if (datajsonbillstatesummarized.Rows.Count > 0)
                    {
                        foreach (DataRow sumrow in datajsonbillstatesummarized.Rows)
                        {
                            // Counts arrive as numbers and are stored as strings to match the zero
                            // defaults set above.
                            if (sumrow["billstate"].ToString() == "NotStarted")
                            {
                                billstatesummarized.notstartedbillcount = sumrow["billstatecount"].ToString();
                            }
                            if (sumrow["billstate"].ToString() == "Running")
                            {
                                billstatesummarized.runningbillcount = sumrow["billstatecount"].ToString();
                            }
                            if (sumrow["billstate"].ToString() == "Finished")
                            {
                                billstatesummarized.finishedbillcount = sumrow["billstatecount"].ToString();
                            }
                            if (sumrow["billstate"].ToString() == "Canceled")
                            {
                                billstatesummarized.canceledbillcount = sumrow["billstatecount"].ToString();
                            }
                        }
                    }


                    // Set even when no rows match at all, so the response always carries the four
                    // counts on success.
                    retModel.billstatesummarized = billstatesummarized;

                    #endregion
                }

                #endregion

                // A success result carries empty message fields and the filled model.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "",retModel);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                LoggerExtension.Error(Logger, $@"指尖工厂接口：GetWorkOrderBillList ,错误内容:" + ex.Message);

                // Returns the same message with ERROR, together with whatever retModel held when
                // the exception occurred.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", retModel);
            }

        }

        /// <summary>
        /// 自定义项ID只允许字母、数字和下划线
        /// </summary>
        private static bool IsSafeSqlIdentifier(string value)
        {
            // Needs at least one character, each a letter, digit or underscore as
            // char.IsLetterOrDigit defines them, which includes letters and digits outside ASCII;
            // a null or empty value returns false.
            return !string.IsNullOrEmpty(value) && value.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

    }

}
