/*
 * Builds one page of the factory mini-app's task order list, together with a count of matching
 * tasks per state. GetTaskBillList reads the JSON request and turns its optional fields into one
 * SQL filter fragment and an ORDER BY clause. Inside one database context, it then adds the
 * caller's query-scope rule and runs two queries that share one parameter object: a windowed page
 * query and a grouped count query. Each page row is filled out with an ERP item name and, for
 * allocated tasks, its assigned workers, and the counts become the per-state summary and the
 * total. GetSafeLogicalOperator limits the client's and/or text for the quantity filters to one of
 * two keywords.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TelriDor.MiniAppService.Dto.Input.Bill;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    /// <summary>
    /// Invoker for the factory mini-app's production task order queries. The request arrives as
    /// JSON in Param, and every method returns an ExecuteResult instead of throwing.
    /// </summary>
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Lists task orders for one page. It builds a shared filter, runs the page query and then
        /// a per-state count query with nearly the same filter, and attaches the assigned workers
        /// to each allocated row. It returns ERROR with the exception message if parsing or a query
        /// fails.
        /// </summary>
        public ExecuteResult GetTaskBillList()
        {
            // Created before the try, so the early queryscope error, the success path and the
            // catch block all return this same object, filled as far as the method got.
            GetTaskBillListResModel res = new GetTaskBillListResModel();
            try
            {
                // Param must hold the request as JSON text. Malformed JSON throws here and goes to
                // the catch. A JSON body of just null leaves reqModel null, so the first member
                // access below throws instead.
                GetTaskBillListReqModel reqModel = JsonConvert.DeserializeObject<GetTaskBillListReqModel>(Param.ToString());
                //声明过滤条件字符串变量
                string filtersql = string.Empty;
                //声明排序sql变量
                string orderbysql = string.Empty;
                //声明排序关键字段
                string orderbys = string.Empty;
                //求每页多少条数据用于分页查询

                int maxrow = int.Parse(reqModel.pagesize) * int.Parse(reqModel.pagenum);
                // The page window comes from TOP maxrow plus rownumber > minrow. With pagesize 20
                // and pagenum 3, maxrow is 60 and minrow is 40, so rows 41 to 60 come back. A
                // missing or non-numeric pagesize or pagenum makes int.Parse throw, and the catch
                // block turns that into an error result.
                int minrow = int.Parse(reqModel.pagesize) * (int.Parse(reqModel.pagenum) - 1);

                // Each fragment appended to filtersql starts with a space and a logical keyword,
                // because the whole string is later written after a fixed WHERE clause. The
                // earlier conditions are later wrapped as "(1=1 ...)", so even the first fragment
                // has a term to join to, and an empty set still gives valid SQL. This one matches
                // the given id against task.billid.
                if (!string.IsNullOrEmpty(reqModel.workorderbillid))
                {
                    filtersql += " and task.billid=@workorderbillid";
                }

                // The four time blocks, for planbegintime, planendtime, realitybegintime and
                // realityendtime, follow one pattern. A comparison name turns the block on, an
                // optional accuracy sets the compared length, and the _begin and _end fields carry
                // the values. A comparison name that matches no case adds nothing.
                if (!string.IsNullOrEmpty(reqModel.planbegintime_comparisonoperators))
                {
                    // Style 120 renders a datetime as "yyyy-mm-dd hh:mi:ss", which is 19
                    // characters. Both sides are cut to accurateLength before comparing, so a
                    // shorter length compares at coarser precision. For example, 10 compares only
                    // the date part, so "2020-05-01 23:59:59" equals "2020-05-01". Without an
                    // accuracy value the full 19 characters are used.
                    var accurateLength = string.IsNullOrEmpty(reqModel.planbegintime_compareaccuracy) ? "19" : Utils.GetLengthByCompareaccuracy(reqModel.planbegintime_compareaccuracy);
                    // Both the column and the parameter are compared as text. Style 120 writes the
                    // largest unit first with fixed widths, so text order equals time order, and
                    // <, > and BETWEEN behave as time comparisons. The accuracy result is pasted
                    // into the SQL text as a length.
                    switch (reqModel.planbegintime_comparisonoperators)
                    {
                        case "DynamicRange":
                            if (!string.IsNullOrEmpty(reqModel.planbegintime_begin) && !string.IsNullOrEmpty(reqModel.planbegintime_end))
                            {
                                // DynamicRange always compares at full 19-character precision and
                                // ignores the accuracy setting. It adds a filter only when both
                                // ends are given; otherwise this field is not filtered.
                                filtersql += " and CONVERT(VARCHAR(19),task.planbegintime,120) BETWEEN LEFT(@planbegintime_begin,19) AND LEFT(@planbegintime_end,19) ";
                            }
                            break;
                        // SelectRange treats each end as optional, so a single given end becomes a
                        // one-sided bound.
                        case "SelectRange":
                            // With accuracy 10, a begin of day D at 08:00 and an end of day E,
                            // both sides are cut to their date part. Tasks planned on any day from
                            // D through E then match at any hour, including one at 06:00 on day D.
                            if (!string.IsNullOrEmpty(reqModel.planbegintime_begin))
                            {
                                // LEFT trims the client value to the same length as the converted
                                // column, so extra characters the client sends, such as seconds,
                                // do not affect the result. A client value shorter than the length
                                // is compared as it is.
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.planbegintime,120) >= LEFT(@planbegintime_begin," + accurateLength + ") ";
                            }
                            if (!string.IsNullOrEmpty(reqModel.planbegintime_end))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.planbegintime,120) <=LEFT(@planbegintime_end," + accurateLength + ") ";
                            }
                            break;
                        case "EqualTo":
                            // EqualTo reads only the _begin value, and a filled _end is ignored.
                            // At accuracy 13 this matches tasks planned within the same hour as
                            // the given value.
                            if (!string.IsNullOrEmpty(reqModel.planbegintime_begin))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.planbegintime,120) = LEFT(@planbegintime_begin," + accurateLength + ")  ";
                            }
                            break;
                        // The "less" operators read the _begin value and the "greater" operators
                        // read the _end value. A client must fill the matching field, or the
                        // condition is silently dropped.
                        case "LessThan":
                            // With accuracy 10, LessThan keeps tasks whose plan begin date is
                            // strictly before the given date. A task on the same day at an earlier
                            // hour therefore does not match.
                            if (!string.IsNullOrEmpty(reqModel.planbegintime_begin))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.planbegintime,120) < LEFT(@planbegintime_begin," + accurateLength + ") ";
                            }
                            break;
                        case "LessThanOrEqualTo":
                            if (!string.IsNullOrEmpty(reqModel.planbegintime_begin))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.planbegintime,120) <= LEFT(@planbegintime_begin," + accurateLength + ") ";
                            }
                            break;
                        case "GreaterThan":
                            if (!string.IsNullOrEmpty(reqModel.planbegintime_end))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.planbegintime,120) > LEFT(@planbegintime_end," + accurateLength + ") ";
                            }
                            break;
                        case "GreaterThanOrEqualTo":
                            if (!string.IsNullOrEmpty(reqModel.planbegintime_end))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.planbegintime,120) >= LEFT(@planbegintime_end," + accurateLength + ") ";
                            }
                            break;
                    }
                }
                // The same rules apply to task.planendtime, with its own operator, accuracy and
                // values. The accuracy chosen for one column never affects another.
                if (!string.IsNullOrEmpty(reqModel.planendtime_comparisonoperators))
                {
                    var accurateLength = string.IsNullOrEmpty(reqModel.planendtime_compareaccuracy) ? "19" : Utils.GetLengthByCompareaccuracy(reqModel.planendtime_compareaccuracy);
                    switch (reqModel.planendtime_comparisonoperators)
                    {
                        case "DynamicRange":
                            if (!string.IsNullOrEmpty(reqModel.planendtime_begin) && !string.IsNullOrEmpty(reqModel.planendtime_end))
                            {
                                filtersql += " and CONVERT(VARCHAR(19),task.planendtime,120) BETWEEN LEFT(@planendtime_begin,19) AND LEFT(@planendtime_end,19) ";
                            }
                            break;
                        case "SelectRange":
                            if (!string.IsNullOrEmpty(reqModel.planendtime_begin))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.planendtime,120) >= LEFT(@planendtime_begin," + accurateLength + ") ";
                            }
                            if (!string.IsNullOrEmpty(reqModel.planendtime_end))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.planendtime,120) <= LEFT(@planendtime_end," + accurateLength + ") ";
                            }
                            break;
                        case "EqualTo":
                            if (!string.IsNullOrEmpty(reqModel.planendtime_begin))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.planendtime,120) = LEFT(@planendtime_begin," + accurateLength + ")  ";
                            }
                            break;
                        case "LessThan":
                            if (!string.IsNullOrEmpty(reqModel.planendtime_begin))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.planendtime,120) < LEFT(@planendtime_begin," + accurateLength + ") ";
                            }
                            break;
                        case "LessThanOrEqualTo":
                            if (!string.IsNullOrEmpty(reqModel.planendtime_begin))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.planendtime,120) <= LEFT(@planendtime_begin," + accurateLength + ") ";
                            }
                            break;
                        case "GreaterThan":
                            if (!string.IsNullOrEmpty(reqModel.planendtime_end))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.planendtime,120) > LEFT(@planendtime_end," + accurateLength + ") ";
                            }
                            break;
                        case "GreaterThanOrEqualTo":
                            if (!string.IsNullOrEmpty(reqModel.planendtime_end))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.planendtime,120) >= LEFT(@planendtime_end," + accurateLength + ")  ";
                            }
                            break;
                    }
                }
                // The actual begin time uses the same pattern with the realitybegintime fields.
                if (!string.IsNullOrEmpty(reqModel.realitybegintime_comparisonoperators))
                {
                    var accurateLength = string.IsNullOrEmpty(reqModel.realitybegintime_compareaccuracy) ? "19" : Utils.GetLengthByCompareaccuracy(reqModel.realitybegintime_compareaccuracy);
                    switch (reqModel.realitybegintime_comparisonoperators)
                    {
                        case "DynamicRange":
                            if (!string.IsNullOrEmpty(reqModel.realitybegintime_begin) && !string.IsNullOrEmpty(reqModel.realitybegintime_end))
                            {
                                filtersql += " and CONVERT(VARCHAR(19),task.realitybegintime,120) BETWEEN LEFT(@realitybegintime_begin,19) AND LEFT(@realitybegintime_end,19) ";
                            }
                            break;
                        case "SelectRange":
                            if (!string.IsNullOrEmpty(reqModel.realitybegintime_begin))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.realitybegintime,120) >= LEFT(@realitybegintime_begin," + accurateLength + ") ";
                            }
                            if (!string.IsNullOrEmpty(reqModel.realitybegintime_end))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.realitybegintime,120) <= LEFT(@realitybegintime_end," + accurateLength + ") ";
                            }
                            break;
                        case "EqualTo":
                            if (!string.IsNullOrEmpty(reqModel.realitybegintime_begin))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.realitybegintime,120) = LEFT(@realitybegintime_begin," + accurateLength + ")  ";
                            }
                            break;
                        case "LessThan":
                            if (!string.IsNullOrEmpty(reqModel.realitybegintime_begin))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.realitybegintime,120) < LEFT(@realitybegintime_begin," + accurateLength + ") ";
                            }
                            break;
                        case "LessThanOrEqualTo":
                            if (!string.IsNullOrEmpty(reqModel.realitybegintime_begin))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.realitybegintime,120) <= LEFT(@realitybegintime_begin," + accurateLength + ") ";
                            }
                            break;
                        case "GreaterThan":
                            if (!string.IsNullOrEmpty(reqModel.realitybegintime_end))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.realitybegintime,120) > LEFT(@realitybegintime_end," + accurateLength + ") ";
                            }
                            break;
                        case "GreaterThanOrEqualTo":
                            if (!string.IsNullOrEmpty(reqModel.realitybegintime_end))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.realitybegintime,120) >= LEFT(@realitybegintime_end," + accurateLength + ") ";
                            }
                            break;
                    }
                }

                // This is the last time block, on task.realityendtime. All four blocks join their
                // fragments with "and", inside the bracket formed later.
                if (!string.IsNullOrEmpty(reqModel.realityendtime_comparisonoperators))
                {
                    var accurateLength = string.IsNullOrEmpty(reqModel.realityendtime_compareaccuracy) ? "19" : Utils.GetLengthByCompareaccuracy(reqModel.realityendtime_compareaccuracy);
                    switch (reqModel.realityendtime_comparisonoperators)
                    {
                        case "DynamicRange":
                            if (!string.IsNullOrEmpty(reqModel.realityendtime_begin) && !string.IsNullOrEmpty(reqModel.realityendtime_end))
                            {
                                filtersql += " and CONVERT(VARCHAR(19),task.realityendtime,120) BETWEEN LEFT(@realityendtime_begin,19) AND LEFT(@realityendtime_end,19) ";
                            }
                            break;
                        case "SelectRange":
                            if (!string.IsNullOrEmpty(reqModel.realityendtime_begin))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.realityendtime,120) >= LEFT(@realityendtime_begin," + accurateLength + ") ";
                            }
                            if (!string.IsNullOrEmpty(reqModel.realityendtime_end))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.realityendtime,120) <=LEFT(@realityendtime_end," + accurateLength + ") ";
                            }
                            break;
                        case "EqualTo":
                            if (!string.IsNullOrEmpty(reqModel.realityendtime_begin))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.realityendtime,120) = LEFT(@realityendtime_begin," + accurateLength + ")  ";
                            }
                            break;
                        case "LessThan":
                            if (!string.IsNullOrEmpty(reqModel.realityendtime_begin))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.realityendtime,120) < LEFT(@realityendtime_begin," + accurateLength + ") ";
                            }
                            break;
                        case "LessThanOrEqualTo":
                            if (!string.IsNullOrEmpty(reqModel.realityendtime_begin))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.realityendtime,120) <= LEFT(@realityendtime_begin," + accurateLength + ") ";
                            }
                            break;
                        case "GreaterThan":
                            if (!string.IsNullOrEmpty(reqModel.realityendtime_end))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.realityendtime,120) > LEFT(@realityendtime_end," + accurateLength + ") ";
                            }
                            break;
                        case "GreaterThanOrEqualTo":
                            if (!string.IsNullOrEmpty(reqModel.realityendtime_end))
                            {
                                filtersql += " and CONVERT(VARCHAR(" + accurateLength + "),task.realityendtime,120) >= LEFT(@realityendtime_end," + accurateLength + ") ";
                            }
                            break;
                    }
                }
                //计划任务量：逻辑运算符 and/or 过滤条件sql变量
                if (reqModel.planbaseqtycondition.condition == "1")
                {
                    // The joined operator is used as it stands. An "or" here widens only the
                    // conditions before it, which are bracketed below.
                    reqModel.planbaseqtycondition.logicaloperator = GetSafeLogicalOperator(reqModel.planbaseqtycondition.logicaloperator);
                    // Only a condition of "1" enables the quantity filter, and any other value
                    // skips it. planbaseqtycondition itself must be present in the request,
                    // because a null object throws at the check above and the catch returns ERROR.
                    switch (reqModel.planbaseqtycondition.comparisonoperators)
                    {
                        case "DynamicRange":
                            // With only one bound given, DynamicRange falls back to a one-sided >=
                            // or <= comparison. With neither bound given, it adds nothing.
                            if (!string.IsNullOrEmpty(reqModel.planbaseqtycondition.conditionvalue_min) && !string.IsNullOrEmpty(reqModel.planbaseqtycondition.conditionvalue_max))
                            {
                                // BETWEEN includes both ends, so min 10 and max 20 keep 10 and 20.
                                // The operator matters: after a time fragment A, logicaloperator
                                // "or" gives "1=1 and A or task.planbaseqty BETWEEN ...". SQL
                                // reads that as (1=1 and A) or the range, so a task inside the
                                // range matches even when it fails A.
                                filtersql += " " + reqModel.planbaseqtycondition.logicaloperator + " task.planbaseqty BETWEEN @planbaseqty_min AND @planbaseqty_max ";
                            }
                            else if (!string.IsNullOrEmpty(reqModel.planbaseqtycondition.conditionvalue_min) && string.IsNullOrEmpty(reqModel.planbaseqtycondition.conditionvalue_max))
                            {
                                filtersql += " " + reqModel.planbaseqtycondition.logicaloperator + " task.planbaseqty >= @planbaseqty_min ";
                            }
                            else if (string.IsNullOrEmpty(reqModel.planbaseqtycondition.conditionvalue_min) && !string.IsNullOrEmpty(reqModel.planbaseqtycondition.conditionvalue_max))
                            {
                                filtersql += " " + reqModel.planbaseqtycondition.logicaloperator + " task.planbaseqty <= @planbaseqty_max ";
                            }
                            break;
                        case "EqualTo":
                            if (!string.IsNullOrEmpty(reqModel.planbaseqtycondition.conditionvalue_min))
                            {
                                // EqualTo, LessThan and LessThanOrEqualTo all bind
                                // @planbaseqty_min, so the same min value becomes a different test
                                // depending on the chosen name. The values reach SQL through
                                // parameters, as the strings the client sent.
                                filtersql += " " + reqModel.planbaseqtycondition.logicaloperator + "  task.planbaseqty = @planbaseqty_min  ";
                            }
                            break;
                        case "LessThan":
                            if (!string.IsNullOrEmpty(reqModel.planbaseqtycondition.conditionvalue_min))
                            {
                                filtersql += " " + reqModel.planbaseqtycondition.logicaloperator + "  task.planbaseqty < @planbaseqty_min ";
                            }
                            break;
                        case "LessThanOrEqualTo":
                            if (!string.IsNullOrEmpty(reqModel.planbaseqtycondition.conditionvalue_min))
                            {
                                filtersql += " " + reqModel.planbaseqtycondition.logicaloperator + " task.planbaseqty <= @planbaseqty_min ";
                            }
                            break;
                        // GreaterThan and GreaterThanOrEqualTo read the _max value, while EqualTo
                        // and the "less" operators read _min.
                        case "GreaterThan":
                            if (!string.IsNullOrEmpty(reqModel.planbaseqtycondition.conditionvalue_max))
                            {
                                filtersql += " " + reqModel.planbaseqtycondition.logicaloperator + " task.planbaseqty > @planbaseqty_max ";
                            }
                            break;
                        case "GreaterThanOrEqualTo":
                            if (!string.IsNullOrEmpty(reqModel.planbaseqtycondition.conditionvalue_max))
                            {
                                filtersql += " " + reqModel.planbaseqtycondition.logicaloperator + " task.planbaseqty >= @planbaseqty_max ";
                            }
                            break;
                    }
                }

                //合格量：逻辑运算符 and/or 过滤条件sql变量
                if (reqModel.goodbaseqtycondition.condition == "1")
                {
                    reqModel.goodbaseqtycondition.logicaloperator = GetSafeLogicalOperator(reqModel.goodbaseqtycondition.logicaloperator);
                    // Good quantity follows the same rules with goodbaseqtycondition, and its
                    // operator joins it to everything built so far, including any plan quantity
                    // condition. For example, plan "and planbaseqty >= 5" followed by good "or
                    // goodbaseqty <= 2" reads as ((1=1 ... and planbaseqty >= 5) or goodbaseqty <=
                    // 2).
                    switch (reqModel.goodbaseqtycondition.comparisonoperators)
                    {
                        case "DynamicRange":
                            if (!string.IsNullOrEmpty(reqModel.goodbaseqtycondition.conditionvalue_min) && !string.IsNullOrEmpty(reqModel.goodbaseqtycondition.conditionvalue_max))
                            {
                                filtersql += " " + reqModel.goodbaseqtycondition.logicaloperator + " task.goodbaseqty BETWEEN @goodbaseqty_min AND @goodbaseqty_max ";
                            }
                            else if (!string.IsNullOrEmpty(reqModel.goodbaseqtycondition.conditionvalue_min) && string.IsNullOrEmpty(reqModel.goodbaseqtycondition.conditionvalue_max))
                            {
                                filtersql += " " + reqModel.goodbaseqtycondition.logicaloperator + " task.goodbaseqty >= @goodbaseqty_min ";
                            }
                            else if (string.IsNullOrEmpty(reqModel.goodbaseqtycondition.conditionvalue_min) && !string.IsNullOrEmpty(reqModel.goodbaseqtycondition.conditionvalue_max))
                            {
                                filtersql += " " + reqModel.goodbaseqtycondition.logicaloperator + " task.goodbaseqty <= @goodbaseqty_max ";
                            }
                            break;
                        case "EqualTo":
                            if (!string.IsNullOrEmpty(reqModel.goodbaseqtycondition.conditionvalue_min))
                            {
                                filtersql += " " + reqModel.goodbaseqtycondition.logicaloperator + "  task.goodbaseqty = @goodbaseqty_min  ";
                            }
                            break;
                        case "LessThan":
                            if (!string.IsNullOrEmpty(reqModel.goodbaseqtycondition.conditionvalue_min))
                            {
                                filtersql += " " + reqModel.goodbaseqtycondition.logicaloperator + "  task.goodbaseqty < @goodbaseqty_min ";
                            }
                            break;
                        case "LessThanOrEqualTo":
                            if (!string.IsNullOrEmpty(reqModel.goodbaseqtycondition.conditionvalue_min))
                            {
                                filtersql += " " + reqModel.goodbaseqtycondition.logicaloperator + " task.goodbaseqty <= @goodbaseqty_min ";
                            }
                            break;
                        case "GreaterThan":
                            if (!string.IsNullOrEmpty(reqModel.goodbaseqtycondition.conditionvalue_max))
                            {
                                filtersql += " " + reqModel.goodbaseqtycondition.logicaloperator + " task.goodbaseqty > @goodbaseqty_max ";
                            }
                            break;
                        case "GreaterThanOrEqualTo":
                            if (!string.IsNullOrEmpty(reqModel.goodbaseqtycondition.conditionvalue_max))
                            {
                                filtersql += " " + reqModel.goodbaseqtycondition.logicaloperator + " task.goodbaseqty >= @goodbaseqty_max ";
                            }
                            break;
                    }
                }

                //不合格量：逻辑运算符 and/or 过滤条件sql变量
                if (reqModel.defectsbaseqtycondition.condition == "1")
                {
                    reqModel.defectsbaseqtycondition.logicaloperator = GetSafeLogicalOperator(reqModel.defectsbaseqtycondition.logicaloperator);
                    // Defect quantity uses the same rules with defectsbaseqtycondition and its own
                    // parameters. Because it comes last, its operator joins it against the whole
                    // chain before it.
                    switch (reqModel.defectsbaseqtycondition.comparisonoperators)
                    {
                        case "DynamicRange":
                            if (!string.IsNullOrEmpty(reqModel.defectsbaseqtycondition.conditionvalue_min) && !string.IsNullOrEmpty(reqModel.defectsbaseqtycondition.conditionvalue_max))
                            {
                                filtersql += " " + reqModel.defectsbaseqtycondition.logicaloperator + " task.defectsbaseqty BETWEEN @defectsbaseqty_min AND @defectsbaseqty_max ";
                            }
                            else if (!string.IsNullOrEmpty(reqModel.defectsbaseqtycondition.conditionvalue_min) && string.IsNullOrEmpty(reqModel.defectsbaseqtycondition.conditionvalue_max))
                            {
                                filtersql += " " + reqModel.defectsbaseqtycondition.logicaloperator + " task.defectsbaseqty >= @defectsbaseqty_min ";
                            }
                            else if (string.IsNullOrEmpty(reqModel.defectsbaseqtycondition.conditionvalue_min) && !string.IsNullOrEmpty(reqModel.defectsbaseqtycondition.conditionvalue_max))
                            {
                                filtersql += " " + reqModel.defectsbaseqtycondition.logicaloperator + " task.defectsbaseqty <= @defectsbaseqty_max ";
                            }
                            break;
                        case "EqualTo":
                            if (!string.IsNullOrEmpty(reqModel.defectsbaseqtycondition.conditionvalue_min))
                            {
                                filtersql += " " + reqModel.defectsbaseqtycondition.logicaloperator + "  task.defectsbaseqty = @defectsbaseqty_min  ";
                            }
                            break;
                        case "LessThan":
                            if (!string.IsNullOrEmpty(reqModel.defectsbaseqtycondition.conditionvalue_min))
                            {
                                filtersql += " " + reqModel.defectsbaseqtycondition.logicaloperator + "  task.defectsbaseqty < @defectsbaseqty_min ";
                            }
                            break;
                        case "LessThanOrEqualTo":
                            if (!string.IsNullOrEmpty(reqModel.defectsbaseqtycondition.conditionvalue_min))
                            {
                                filtersql += " " + reqModel.defectsbaseqtycondition.logicaloperator + " task.defectsbaseqty <= @defectsbaseqty_min ";
                            }
                            break;
                        case "GreaterThan":
                            if (!string.IsNullOrEmpty(reqModel.defectsbaseqtycondition.conditionvalue_max))
                            {
                                filtersql += " " + reqModel.defectsbaseqtycondition.logicaloperator + " task.defectsbaseqty > @defectsbaseqty_max ";
                            }
                            break;
                        case "GreaterThanOrEqualTo":
                            if (!string.IsNullOrEmpty(reqModel.defectsbaseqtycondition.conditionvalue_max))
                            {
                                filtersql += " " + reqModel.defectsbaseqtycondition.logicaloperator + " task.defectsbaseqty >= @defectsbaseqty_max ";
                            }
                            break;
                    }
                }
                // The conditions so far are bracketed, so an "or" among them leaves the fixed
                // filters and those added below in force.
                filtersql = " and (1=1 " + filtersql + ")";

                //自定义查询
                if (reqModel.processuserdefinedsearchlist != null && reqModel.processuserdefinedsearchlist.Count > 0)
                {
                    // Custom process fields are matched by pivoting Aps_Bas_ProcessUserDefinedData
                    // so that each requested UserDefinedID becomes a column. The task is then
                    // required to have a pivoted row whose columns all contain their search text.
                    string udlist = string.Empty;
                    // udlist collects the pivot columns and udfilters collects the matching LIKE
                    // tests. Both are built in the same pass, so every filtered column also
                    // appears in the PIVOT IN list.
                    string udfilters = string.Empty;
                    // Entries are handled in list order. Each usable entry adds one column and one
                    // test, and the tests are joined with AND, so a task must match every usable
                    // entry.
                    foreach (var ud in reqModel.processuserdefinedsearchlist)
                    {
                        // An entry missing either its id or its search text is skipped, and it
                        // contributes neither a pivot column nor a filter.
                        if (!string.IsNullOrEmpty(ud.userdefinedid) && !string.IsNullOrEmpty(ud.userdefinedsearch))
                        {
                            // The id is used as a column name, so it is wrapped in brackets and
                            // any "]" is doubled to keep the bracket quoting intact.
                            string udcolumn = "[" + ud.userdefinedid.Replace("]", "]]") + "]";
                            udlist += udcolumn + ",";
                            // The search text is written directly into the SQL literal rather than
                            // passed as a parameter. Single quotes are doubled so the literal
                            // stays one string.
                            udfilters += " AND abw." + udcolumn + " like '%" + ud.userdefinedsearch.Replace("'", "''") + "%'";
                        }
                    }
                    // This drops the trailing comma left by the loop, so the PIVOT IN list reads
                    // "[a],[b]". With no usable entry the list is empty and no filter is added.
                    udlist = udlist.TrimEnd(',');
                    // The pivot takes max(UserDefinedValue) for each process and id, which gives
                    // one row per process. A process with no value for a requested id has NULL in
                    // that column, and LIKE on NULL is never true, so such a task is left out.
                    // This filter sits after the bracket and is always joined with AND.
                    if (!string.IsNullOrEmpty(udlist))
                    filtersql += " AND EXISTS(SELECT 1 FROM (" + @"SELECT * FROM (
                        SELECT ProcessID, UserDefinedID, UserDefinedValue FROM Aps_Bas_ProcessUserDefinedData) p PIVOT
                          (max(UserDefinedValue) FOR UserDefinedID IN (" + udlist + @") ) AS pvt
                        ) abw where abw.ProcessID=task.TaskProcessID " + udfilters + @" ) ";
                }

                //过滤条件：条件字段
                if (!string.IsNullOrEmpty(reqModel.createloginid))
                {
                    // Filters from here on are appended after the bracket, so they always narrow
                    // the result whatever "or" was chosen above. Creator and last updater are
                    // matched exactly.
                    filtersql += " and task.CreateLoginID=@createloginid ";
                }
                if (!string.IsNullOrEmpty(reqModel.updateloginid))
                {
                    filtersql += " AND task.UpdateLoginID=@updateloginid ";
                }
                // Unlike the plan and actual time filters, the create and update time bounds
                // compare the raw column with the client value without any text conversion. Both
                // bounds are inclusive.
                if (!string.IsNullOrEmpty(reqModel.createtime_begin))
                {
                    filtersql += " and task.CreateTime >= @createtime_begin";
                }
                if (!string.IsNullOrEmpty(reqModel.createtime_end))
                {
                    filtersql += " and task.CreateTime <= @createtime_end";
                }
                if (!string.IsNullOrEmpty(reqModel.updatetime_begin))
                {
                    filtersql += " and task.UpdateTime >= @updatetime_begin ";
                }
                if (!string.IsNullOrEmpty(reqModel.updatetime_end))
                {
                    filtersql += " and task.UpdateTime <=@updatetime_end ";
                }
                // Keeps tasks where any listed login appears among the task's report-work scope
                // rows. The whole list is bound to the one @reportworkloginidlist placeholder.
                if (reqModel.reportworkloginidlist != null && reqModel.reportworkloginidlist.Count > 0)
                {
                    filtersql += @" and task.billid in (select BillID from Aps_Bill_TaskReportWorkScope where LoginID IN (@reportworkloginidlist))";
                }
                // The same test runs against the task's producer rows, so a task matches when it
                // is allocated to any listed login.
                if (reqModel.allocatedloginidlist != null && reqModel.allocatedloginidlist.Count > 0)
                {
                    filtersql += " and task.billid in (select BillID from Aps_Bill_TaskProducer where LoginID IN (@allocatedloginidlist))";
                }

                // Exact match on the task's process id.
                if (!string.IsNullOrEmpty(reqModel.processid))
                {
                    filtersql += " and task.taskprocessid=@processid";
                }
                // The code and name filters use LIKE, and their parameters are wrapped in % when
                // bound, so "01" matches any code that contains 01. Any % or _ the client types
                // keeps its LIKE meaning.
                if (!string.IsNullOrEmpty(reqModel.processcode))
                {
                    filtersql += " and abp.ProcessCode LIKE @processcode";
                }
                if (!string.IsNullOrEmpty(reqModel.processname))
                {
                    filtersql += " and abp.ProcessName LIKE @processname";
                }
                // The work order comment gets a contains match, with the same % wrapping.
                if (!string.IsNullOrEmpty(reqModel.billcomment))
                {
                    filtersql += " and bill.Comment like @billcomment";
                }

                // The distribution filter accepts only the two known names. Any other value adds
                // no filter.
                if (!string.IsNullOrEmpty(reqModel.billdistributedstate))
                {
                    // The stored values are '0' for Undistributed and '1' for Allocated, which is
                    // the mapping the select list turns back into names.
                    switch (reqModel.billdistributedstate)
                    {
                        case "Undistributed":
                            filtersql += " and task.BillDistributedState='0'";
                            break;
                        case "Allocated":
                            filtersql += " and task.BillDistributedState='1'";
                            break;
                    }
                }

                if (!string.IsNullOrEmpty(reqModel.billoverdue))
                {
                    // All is accepted but adds nothing, the same as an unrecognised value.
                    switch (reqModel.billoverdue)
                    {
                        case "All":
                            break;
                        case "Normal":
                            // A finished task (BillState 9) never counts as overdue. Otherwise a
                            // task is overdue once planendtime is earlier than the database
                            // server's current time, which is the same rule the select list uses
                            // to fill billoverdue.
                            filtersql += " and (task.BillState='9' OR task.planendtime>=GETDATE())";
                            break;
                        case "Overdue":
                            // Overdue is the opposite of Normal: a task not in state 9 whose
                            // planendtime is before the server time. A null planendtime makes the
                            // time comparison unknown, so an unfinished task with no planendtime
                            // matches neither Normal nor Overdue.
                            filtersql += " and (task.BillState!='9' AND task.planendtime<GETDATE())";
                            break;
                    }
                }
                // The priority name is mapped to its stored code. An unknown name leaves priority
                // empty, so no priority filter is added.
                string priority = string.Empty;
                if (!string.IsNullOrEmpty(reqModel.billpriority))
                {
                    // These codes must agree with the CASE in the select list, which maps 0, 2, -1
                    // and 3 back to these names.
                    switch (reqModel.billpriority)
                    {
                        case "Normal":
                            priority = "0";
                            break;
                        case "Queue":
                            priority = "2";
                            break;
                        case "Stop":
                            priority = "-1";
                            break;
                        case "Urgency":
                            priority = "3";
                            break;
                    }
                    if (!string.IsNullOrEmpty(priority))
                    {
                        // The mapped code is bound as @priority, not the client's name. With
                        // "Stop" the test becomes BillPriority = -1.
                        filtersql += " AND task.BillPriority=@priority ";
                    }
                }

                // The state name is mapped to its stored code. An unknown name adds no filter, and
                // the summary step below relies on this exact filter text.
                string billstate = string.Empty;
                if (!string.IsNullOrEmpty(reqModel.billstate))
                {
                    // Codes 0, 1, 9 and 10 match the CASE expressions in both the select list and
                    // the count query.
                    switch (reqModel.billstate)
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
                        filtersql += " AND task.BillState=@billstate ";
                    }
                }

                // searchvalue is wrapped in % when it is bound, so every branch here does a
                // contains match.
                if (!string.IsNullOrEmpty(reqModel.searchvalue))
                {
                    // A missing searchtype behaves like "Default". An unrecognised searchtype adds
                    // no filter at all.
                    if (!string.IsNullOrEmpty(reqModel.searchtype))
                    {
                        // Default searches the work order code, product code, product name,
                        // product Standard and process name.
                        if (reqModel.searchtype == "Default")
                        {
                            filtersql += " AND (bill.billcode LIKE @searchvalue or  p.PTypeCode LIKE @searchvalue or p.PTypeName LIKE @searchvalue or p.Standard LIKE @searchvalue or abp.ProcessName LIKE @searchvalue) ";
                        }
                        else if (reqModel.searchtype == "WorkOrderBillCode")
                        {
                            filtersql += " AND bill.billcode LIKE @searchvalue";
                        }
                        else if (reqModel.searchtype == "Process")
                        {
                            // Process searches both the process code and the process name.
                            filtersql += " AND (abp.ProcessCode LIKE @searchvalue or abp.ProcessName LIKE @searchvalue) ";
                        }
                        else if (reqModel.searchtype == "ProductPType")
                        {
                            // ProductPType searches seven product columns.
                            filtersql += " AND (p.PTypeCode LIKE @searchvalue or p.PTypeName LIKE @searchvalue or p.Standard LIKE @searchvalue  or p.Name LIKE @searchvalue  or p.NamePy LIKE @searchvalue  or p.Type LIKE @searchvalue  or p.Area LIKE @searchvalue) ";
                        }
                        else if (reqModel.searchtype == "WorkOrderComment")
                        {
                            filtersql += " AND bill.Comment LIKE @searchvalue";
                        }
                        else if (reqModel.searchtype == "WorkOrderUserDefined")
                        {
                            // Matches when any user-defined value of the task's work order
                            // contains the text, whichever field it belongs to.
                            filtersql += @" AND EXISTS(SELECT 1 FROM Aps_Bill_WorkOrderUserDefinedData abw WHERE abw.BillID=task.WorkOrderBillID AND abw.UserDefinedValue LIKE @searchvalue ) ";
                        }
                    }
                    else
                    {
                        // Runs the same five-column search as Default when searchtype is empty.
                        filtersql += " AND (bill.billcode LIKE @searchvalue or  p.PTypeCode LIKE @searchvalue or p.PTypeName LIKE @searchvalue or p.Standard LIKE @searchvalue or abp.ProcessName LIKE @searchvalue) ";
                    }
                }

                // With no sortparam, the results are ordered by task creation time. Each branch
                // maps a client field name to a column; a name that matches none of them leaves
                // orderbys empty.
                if (string.IsNullOrEmpty(reqModel.sortparam))
                {
                    // Without sortparam the sort column is task.createtime, which still sits
                    // behind the urgent-first rule below.
                    orderbys = "task.createtime";
                }
                else
                {
                    string baseorderbys = "CreateTime,UpdateTime,BillPriority,PlanBeginTime,PlanEndTime,RealityBeginTime,RealityEndTime";
                    string billorderbys = "ProductCode,ProductStandard";
                    // A sortparam passes this check when it occurs anywhere inside the
                    // comma-joined text. The passed text is then appended after "task.".
                    if (baseorderbys.Contains(reqModel.sortparam))
                    {
                        orderbys = "task." + reqModel.sortparam;
                    }
                    if (reqModel.sortparam == "BillCode")
                    {
                        // BillCode sorts by the work order's code, not by the task's own billcode.
                        orderbys = "bill.billcode ";
                    }
                    // ProductCode and ProductStandard map to product columns, and the two inner
                    // tests pick the one that applies.
                    if (billorderbys.Contains(reqModel.sortparam))
                    {
                        if (reqModel.sortparam == "ProductCode")
                        {
                            orderbys = "p.PTypeCode";
                        }
                        if (reqModel.sortparam == "ProductStandard")
                        {
                            orderbys = "p.Standard";
                        }
                    }
                }
                // Except when sorting by priority itself, urgent tasks (BillPriority 3) are always
                // placed first, and the requested field orders the rest. A sorttype of "0" sorts
                // descending, and any other value sorts ascending.
                if (reqModel.sortparam == "BillPriority")
                {
                    // Sorting by priority uses the plain column. With sorttype "0" the clause is
                    // "order by task.BillPriority desc".
                    orderbysql = "order by " + orderbys + (reqModel.sorttype == "0" ? " desc " : " asc");
                }
                else
                {
                    // For example, sortparam PlanEndTime with sorttype "1" gives "order by CASE
                    // ... end desc,task.PlanEndTime asc". Urgent tasks come first, and each group
                    // is ordered by plan end time ascending. The clause goes into the OVER clause
                    // of row_number, so it decides which rows fall inside the page window.
                    orderbysql = " order by  CASE WHEN task.BillPriority=3 THEN '1' ELSE '0' end desc," + orderbys + (reqModel.sorttype == "0" ? " desc " : " asc");
                }

                // The connection string is chosen by the request's dbname, so each request queries
                // its own database.
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(reqModel.dbname)))
                {
                    //查询 SysType
                    int systype = dbContext.QueryFirstOrDefault<int>("SELECT SysType FROM dbo.Aps_Sys_User WHERE LoginID=@LoginID", new { LoginID = reqModel.loginid });

                    // queryscope is required, and the error is returned only after the user
                    // lookup. A missing queryscope never runs the list queries.
                    if (!string.IsNullOrEmpty(reqModel.queryscope))
                    {
                        // MyReportWork keeps tasks that are assigned to this login and that this
                        // login may report on. Reporting is allowed when the scope is "everyone"
                        // (0), when the user is a super user, or when the scope is "named people"
                        // (1) and this login is among them.
                        if (reqModel.queryscope == "MyReportWork")
                        {
                            // @IsSysType is bound from systype and compared with '1', so a user
                            // whose SysType is 1 passes the permission test for every task, though
                            // the allocation test still applies. For example, an ordinary user
                            // sees a task with scope 1 only when listed in its report-work scope
                            // rows and among its producers.
                            filtersql +=
                                @" AND ((task.ReportWorkScope='0' OR @IsSysType='1')  --报工权限：全部、超级用户
                                             OR (task.ReportWorkScope='1' AND EXISTS(select 1 from Aps_Bill_TaskReportWorkScope taskscope where taskscope.BillID=task.billid and taskscope.LoginID=@LoginID))) --报工权限：指定人，我有报工权限
                                        AND  EXISTS(SELECT 1 FROM dbo.Aps_Bill_TaskProducer ABTP WHERE ABTP.BillID=task.billid AND ABTP.LoginID=@LoginID)--分配给我的";
                        }
                        else if (reqModel.queryscope == "MyAllocated" && systype == 0)
                        {
                            // MyAllocated adds only the permission test, with no allocation
                            // requirement, and only for a SysType of 0. Any other SysType, and any
                            // other queryscope value, adds no scope filter.
                            filtersql += @" AND ((task.ReportWorkScope='0' OR @IsSysType='1')  --报工权限：全部、超级用户
                                             OR (task.ReportWorkScope = '1' AND EXISTS(select 1 from Aps_Bill_TaskReportWorkScope taskscope where taskscope.BillID = task.billid and taskscope.LoginID = @LoginID))) --报工权限：指定人，我有报工权限";
                        }
                    }
                    else
                    {
                        // Returning here leaves the using block, which disposes the context, and
                        // res is still empty.
                        return new ExecuteResult(ResCodeEnum.ERROR, "queryscope参数必填", "", res);
                    }
                    // Dates equal to 1900-01-01 are treated as unset and returned as empty
                    // strings. Set times are cut to minute precision, "yyyy-mm-dd hh:mi".
                    string sql = $@"
                                    select * 
                                    from (
                                        select top {maxrow} row_number() over({orderbysql}) as rownumber,task.billid ,task.billcode,task.billdate,task.workorderbillid,bill.billcode workorderbillcode,task.workorderdetailid,task.tasksource,bill.productptypeid,p.PTypeCode as productptypecode,p.PTypeName as productptypename,p.ItemTypeID AS itemtypeid,CAST(p.UseBatch  AS VARCHAR(1)) AS usebatch,
                                        bill.goodsnumber,bill.producedate,bill.validdate,task.taskprocessid,abp.ProcessCode as taskprocesscode,abp.ProcessName as taskprocessname,
                                        dbo.FN_Aps_NumberClearZero(CAST(body.ReportWorkQtyRatio  AS VARCHAR(100)))  as reportworkqtyratio,task.reportworkscope,abu.UnitName AS baseunitname,
                                        dbo.FN_Aps_NumberClearZero(CAST(task.planbaseqty  AS VARCHAR(100))) as planbaseqty,dbo.FN_Aps_NumberClearZero(CAST(task.completebaseqty  AS VARCHAR(100))) as completebaseqty,dbo.FN_Aps_NumberClearZero(CAST(task.goodbaseqty  AS VARCHAR(100))) as goodbaseqty,dbo.FN_Aps_NumberClearZero(CAST(task.defectsbaseqty  AS VARCHAR(100))) as defectsbaseqty,task.complete,
										CAST((task.CompleteBaseQty/NULLIF(task.PlanBaseQty,0))*100 AS NUMERIC(5,0)) AS completeratio,
										ISNULL(CASE WHEN CONVERT(varchar(10), task.planbegintime,120)='1900-01-01' THEN '' ELSE CONVERT(varchar(16), task.planbegintime , 120) END,'')  as planbegintime ,
										ISNULL(CASE WHEN CONVERT(varchar(10), task.planendtime,120)='1900-01-01' THEN '' ELSE CONVERT(varchar(16), task.planendtime , 120) END,'')  as planendtime  ,
										ISNULL(CASE WHEN CONVERT(varchar(10), task.realitybegintime,120)='1900-01-01' THEN '' ELSE CONVERT(varchar(16), task.realitybegintime ,120) END,'')  as realitybegintime  ,
										ISNULL(CASE WHEN CONVERT(varchar(10), task.realityendtime,120)='1900-01-01' THEN '' ELSE CONVERT(varchar(16), task.realityendtime,120) END,'')  as realityendtime  ,
                                        CASE WHEN task.billdistributedstate ='0' THEN 'Undistributed' WHEN task.billdistributedstate ='1' THEN 'Allocated' ELSE '' END AS  billdistributedstate,
                                        CASE WHEN task.BillState!='9' AND task.planendtime<GETDATE() THEN 'Overdue' 
                                        ELSE 'Normal' END as billoverdue, 
                                        bill.erpitemid,--bpl.FullName AS erpitemname,
                                        CASE WHEN task.billpriority = '0' THEN 'Normal'
                                        WHEN task.billpriority = '2' THEN 'Queue'
                                        WHEN task.billpriority = '-1' THEN 'Stop'
                                        WHEN task.billpriority = '3' THEN 'Urgency'
                                        ELSE '' END AS billpriority,
                                        CASE WHEN task.BillState = '0' THEN 'NotStarted'
                                        WHEN task.BillState = '1' THEN 'Running'
                                        WHEN task.BillState = '9' THEN 'Finished'
                                        WHEN task.BillState = '10' THEN 'Canceled'
                                        ELSE '' END AS billstate,CONVERT(varchar, task.createtime , 120) as createtime,task.createloginid,createuser.UserName as createloginname,task.updateloginid,updateuser.UserName as updateloginname,CONVERT(varchar, task.updatetime , 120) as updatetime,task.comment
                                        from Aps_Bill_TaskIndex task
                                        INNER JOIN Aps_Bill_WorkOrderIndex bill ON task.workorderbillid=bill.BillID
                                        INNER JOIN Aps_Bill_WorkOrderProcessBody body ON task.workorderdetailid=body.DetailID
                                        INNER JOIN Aps_Bas_PType p ON bill.ProductPTypeID=p.PTypeID 
                                        LEFT JOIN dbo.Aps_Bas_PTypeUnit abpu ON p.PTypeID=abpu.PTypeID AND abpu.IsDefault='1' AND abpu.IsStop='0'
                                        LEFT JOIN dbo.Aps_Bas_Unit abu ON abpu.UnitID=abu.UnitID
                                        INNER JOIN Aps_Bas_Process abp ON task.taskprocessid=abp.ProcessID
                                        INNER JOIN dbo.Aps_Sys_User createuser ON task.CreateLoginID = createuser.LoginID
                                        LEFT JOIN dbo.Aps_Sys_User updateuser ON task.UpdateLoginID = updateuser.LoginID
                                        where task.BillStatus='2' AND task.Deleted='0' {filtersql}
                                    ) temp_row
                                    where rownumber>{minrow};";
                    //总计条数filter
                    string sumfiltersql = filtersql;
                    // The per-state counts must cover every state, so the state filter is removed
                    // here while all other filters stay. The removal relies on an exact text match
                    // with the fragment appended for billstate, so the two strings must change
                    // together.
                    if (sumfiltersql.Contains(" AND task.BillState=@billstate "))
                    {
                        // For example, a filtersql that ends with " AND task.BillState=@billstate
                        // " loses only that fragment. The count query therefore still applies the
                        // search, time and scope filters but groups across all states.
                        sumfiltersql = sumfiltersql.Replace(" AND task.BillState=@billstate ", "");
                    }
                    // The count query groups the matching tasks by state name, with no TOP and no
                    // row window, so its counts cover all pages. It keeps the aliases task, bill,
                    // body, p and abp that the filter fragments refer to, and the other fragments
                    // use only their own subqueries, so sumfiltersql stays valid here.
                    string sqlsum = $@"
                                    select billstate,COUNT(1) as  billstatecount 
                                    from (
                                        select task.billid ,
                                        CASE WHEN task.BillState = '0' THEN 'NotStarted'
                                        WHEN task.BillState = '1' THEN 'Running'
                                        WHEN task.BillState = '9' THEN 'Finished'
                                        WHEN task.BillState = '10' THEN 'Canceled'
                                        ELSE '' END AS billstate
                                        from Aps_Bill_TaskIndex task
                                        INNER JOIN Aps_Bill_WorkOrderIndex bill ON task.workorderbillid=bill.BillID
                                        INNER JOIN Aps_Bill_WorkOrderProcessBody body ON task.workorderdetailid=body.DetailID
                                        INNER JOIN Aps_Bas_PType p ON bill.ProductPTypeID=p.PTypeID 
                                        --LEFT JOIN dbo.Aps_Bas_PTypeUnit abpu ON p.PTypeID=abpu.PTypeID AND abpu.IsDefault='1' AND abpu.IsStop='0'
                                        --LEFT JOIN dbo.Aps_Bas_Unit abu ON abpu.UnitID=abu.UnitID
                                        INNER JOIN Aps_Bas_Process abp ON task.taskprocessid=abp.ProcessID
                                        INNER JOIN dbo.Aps_Sys_User createuser ON task.CreateLoginID = createuser.LoginID
                                        INNER JOIN dbo.Aps_Sys_User updateuser ON task.CreateLoginID = updateuser.LoginID
                                        where task.BillStatus='2' AND task.Deleted='0' " + sumfiltersql + @"
                                    ) temp_row group by billstate";

                    // This single parameter object is bound to both the page query and the count
                    // query. Each property name must match a placeholder used in filtersql or in
                    // the fixed SQL text.
                    var param = new
                    {
                        loginid = reqModel.loginid,
                        workorderbillid = reqModel.workorderbillid,
                        planbegintime_begin = reqModel.planbegintime_begin,
                        planbegintime_end = reqModel.planbegintime_end,
                        planendtime_begin = reqModel.planendtime_begin,
                        planendtime_end = reqModel.planendtime_end,
                        realitybegintime_begin = reqModel.realitybegintime_begin,
                        realitybegintime_end = reqModel.realitybegintime_end,
                        realityendtime_begin = reqModel.realityendtime_begin,
                        realityendtime_end = reqModel.realityendtime_end,
                        createloginid = reqModel.createloginid,
                        updateloginid = reqModel.updateloginid,
                        createtime_begin = reqModel.createtime_begin,
                        createtime_end = reqModel.createtime_end,
                        updatetime_begin = reqModel.updatetime_begin,
                        updatetime_end = reqModel.updatetime_end,
                        reportworkloginidlist = reqModel.reportworkloginidlist,
                        allocatedloginidlist = reqModel.allocatedloginidlist,
                        processid = reqModel.processid,
                        processcode = "%" + reqModel.processcode + "%",
                        processname = "%" + reqModel.processname + "%",
                        billcomment = "%" + reqModel.billcomment + "%",
                        priority = priority,
                        billstate = billstate,
                        searchvalue = "%" + reqModel.searchvalue + "%",
                        IsSysType = systype,
                        planbaseqty_min = reqModel.planbaseqtycondition.conditionvalue_min,
                        planbaseqty_max = reqModel.planbaseqtycondition.conditionvalue_max,
                        goodbaseqty_min = reqModel.goodbaseqtycondition.conditionvalue_min,
                        goodbaseqty_max = reqModel.goodbaseqtycondition.conditionvalue_max,
                        defectsbaseqty_min = reqModel.defectsbaseqtycondition.conditionvalue_min,
                        defectsbaseqty_max = reqModel.defectsbaseqtycondition.conditionvalue_max
                    };

                    // Collects one output row per page row, and stays empty when the page has
                    // none.
                    List<GetTaskBillList_billdatalist> data = new List<GetTaskBillList_billdatalist>();
                    // The page query returns at most pagesize rows. These are the rows that were
                    // numbered minrow+1 to maxrow under the chosen ordering.
                    DataTable dt = dbContext.QueryDataTable(sql, param);
                    // Both are assigned after the page rows are processed.
                    GetTaskBillSum getTaskBillSum;
                    DataTable sumdt;
                    //赋值视图层
                    if (dt.Rows.Count > 0)
                    {
                        // Each row is copied column by column, so these column names must match
                        // the aliases in the page query.
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            GetTaskBillList_billdatalist gm = new GetTaskBillList_billdatalist();
                            // ToString on a database NULL gives an empty string, so null columns
                            // become "" rather than null.
                            gm.billid = dt.Rows[i]["billid"].ToString();
                            gm.billcode = dt.Rows[i]["billcode"].ToString();
                            gm.billdate = dt.Rows[i]["billdate"].ToString();
                            gm.workorderbillid = dt.Rows[i]["workorderbillid"].ToString();
                            gm.workorderbillcode = dt.Rows[i]["workorderbillcode"].ToString();
                            gm.workorderdetailid = dt.Rows[i]["workorderdetailid"].ToString();
                            gm.tasksource = dt.Rows[i]["tasksource"].ToString();
                            gm.productptypeid = dt.Rows[i]["productptypeid"].ToString();
                            gm.productptypecode = dt.Rows[i]["productptypecode"].ToString();
                            gm.productptypename = dt.Rows[i]["productptypename"].ToString();
                            gm.itemtypeid = dt.Rows[i]["itemtypeid"].ToString();
                            // usebatch was cast to one character in SQL, so it arrives as a single
                            // character or as empty.
                            gm.usebatch = dt.Rows[i]["usebatch"].ToString();
                            gm.goodsnumber = dt.Rows[i]["goodsnumber"].ToString();
                            gm.producedate = dt.Rows[i]["producedate"].ToString();
                            gm.validdate = dt.Rows[i]["validdate"].ToString();
                            gm.taskprocessid = dt.Rows[i]["taskprocessid"].ToString();
                            gm.taskprocesscode = dt.Rows[i]["taskprocesscode"].ToString();
                            gm.taskprocessname = dt.Rows[i]["taskprocessname"].ToString();
                            gm.reportworkqtyratio = dt.Rows[i]["reportworkqtyratio"].ToString();
                            gm.reportworkscope = dt.Rows[i]["reportworkscope"].ToString();
                            gm.baseunitname = dt.Rows[i]["baseunitname"].ToString();
                            gm.planbaseqty = dt.Rows[i]["planbaseqty"].ToString();
                            gm.completebaseqty = dt.Rows[i]["completebaseqty"].ToString();
                            gm.goodbaseqty = dt.Rows[i]["goodbaseqty"].ToString();
                            gm.defectsbaseqty = dt.Rows[i]["defectsbaseqty"].ToString();
                            gm.erpitemid = dt.Rows[i]["erpitemid"].ToString();
                            // This runs a separate lookup against the same context for every row
                            // on the page.
                            gm.erpitemname = Utils.GetErpItemName(dbContext, dt.Rows[i]["erpitemid"].ToString());
                            gm.complete = dt.Rows[i]["complete"].ToString();
                            // completeratio is CompleteBaseQty divided by PlanBaseQty times 100,
                            // rounded to a whole number. Complete 45 of plan 60 gives 75. A plan
                            // of 0 gives NULL, which becomes an empty string.
                            gm.completeratio = dt.Rows[i]["completeratio"].ToString();
                            // The time columns arrive already formatted as "yyyy-mm-dd hh:mi", or
                            // empty for the marker date.
                            gm.planbegintime = dt.Rows[i]["planbegintime"].ToString();
                            gm.planendtime = dt.Rows[i]["planendtime"].ToString();
                            gm.realitybegintime = dt.Rows[i]["realitybegintime"].ToString();
                            gm.realityendtime = dt.Rows[i]["realityendtime"].ToString();
                            // The distribution, overdue, priority and state columns arrive as
                            // names, not codes, as mapped by the query's CASE expressions.
                            gm.billdistributedstate = dt.Rows[i]["billdistributedstate"].ToString();
                            // Overdue is judged against the database server's time at the moment
                            // the query ran.
                            gm.billoverdue = dt.Rows[i]["billoverdue"].ToString();
                            gm.billpriority = dt.Rows[i]["billpriority"].ToString();
                            gm.billstate = dt.Rows[i]["billstate"].ToString();
                            // createtime and updatetime use style 120 with full seconds, unlike
                            // the plan and actual times.
                            gm.createtime = dt.Rows[i]["createtime"].ToString();
                            gm.createloginid = dt.Rows[i]["createloginid"].ToString();
                            gm.createloginname = dt.Rows[i]["createloginname"].ToString();
                            gm.updateloginid = dt.Rows[i]["updateloginid"].ToString();
                            gm.updateloginname = dt.Rows[i]["updateloginname"].ToString();
                            gm.updatetime = dt.Rows[i]["updatetime"].ToString();
                            gm.comment = dt.Rows[i]["comment"].ToString();
                            data.Add(gm);
                        }
                    }

                    //已分配人员赋值
                    if (data.Count > 0)
                    {
                        // The worker lookup runs after all rows are built and before res takes the
                        // list.
                        foreach (GetTaskBillList_billdatalist gm in data)
                        {
                            // Workers are loaded only for allocated tasks, with one query per
                            // task. Other rows keep allocateduserlist at its default value.
                            if (gm.billdistributedstate == "Allocated")
                            {
                                // Producer rows are joined to users, so a producer with no
                                // matching user row is left out of the list.
                                string allbatesql1 = @"select task.LoginID as loginid,asuser.UserName as loginname,task.Comment as comment from Aps_Bill_TaskProducer task
                                                    INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
                                                    where task.BillID=@BillID";
                                // An allocated task with no producer rows gets an empty list
                                // rather than keeping the default.
                                gm.allocateduserlist = dbContext.Query<Allocateduser>(allbatesql1, new { BillID = gm.billid }).ToList();
                            }
                        }
                        // billdatalist is set only when the page has rows. On an empty page it
                        // keeps the model's default value.
                        res.billdatalist = data;
                    }

                    // Counts start at "0" so that a state with no rows still reports zero.
                    // Canceled tasks and any unknown state are grouped but never copied into the
                    // summary; they are counted in the total, as the list shows them.
                    string canceledbillcount = "0";
                    // The total adds every returned group, including Canceled and any unmapped
                    // state.
                    int allbillcount = 0;
                    getTaskBillSum = new GetTaskBillSum();
                    getTaskBillSum.notstartedbillcount = "0";
                    getTaskBillSum.runningbillcount = "0";
                    getTaskBillSum.finishedbillcount = "0";
                    // This runs even when the page is empty, so a page past the end still reports
                    // the counts. It binds the same parameter object as the page query.
                    sumdt = dbContext.QueryDataTable(sqlsum, param);
                    if (sumdt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in sumdt.Rows)
                        {
                            // Each group count is parsed back from text and added to the total.
                            // With groups NotStarted 3, Running 2 and Canceled 1, the total is 6
                            // and the summary reports 3 not started, 2 running and 0 finished.
                            allbillcount += int.Parse(dr["billstatecount"].ToString());
                            if (dr["billstate"].ToString() == "Canceled")
                            {
                                // The Canceled count is kept only in a local for sumbillcount and
                                // is not written into the summary.
                                canceledbillcount = dr["billstatecount"].ToString();
                            }
                            if (dr["billstate"].ToString() == "NotStarted")
                            {
                                getTaskBillSum.notstartedbillcount = dr["billstatecount"].ToString();
                            }
                            if (dr["billstate"].ToString() == "Running")
                            {
                                getTaskBillSum.runningbillcount = dr["billstatecount"].ToString();
                            }
                            if (dr["billstate"].ToString() == "Finished")
                            {
                                getTaskBillSum.finishedbillcount = dr["billstatecount"].ToString();
                            }
                        }
                    }

                    // The summary covers all states under the other filters, even when the list
                    // itself is limited to one state.
                    res.billstatesummarized = getTaskBillSum;
                    // An unknown state filter adds no filter, so like no filter it reports the
                    // count of every state.
                    if (!string.IsNullOrEmpty(reqModel.billstate))
                    {
                        // With a known state filter, sumbillcount is that state's group count,
                        // taken from the state-free count query, so it matches the rows behind the
                        // list.
                        switch (reqModel.billstate)
                        {
                            case "NotStarted":
                                res.sumbillcount = getTaskBillSum.notstartedbillcount;
                                break;
                            case "Running":
                                res.sumbillcount = getTaskBillSum.runningbillcount;
                                break;
                            case "Finished":
                                res.sumbillcount = getTaskBillSum.finishedbillcount;
                                break;
                            case "Canceled":
                                res.sumbillcount = canceledbillcount;
                                break;
                            default:
                                // Unrecognised state names reach here. Their filter was never
                                // added, so the total of all groups matches the list.
                                res.sumbillcount = allbillcount.ToString();
                                break;
                        }
                    }
                    else
                    {
                        // With no state filter, sumbillcount is the total of all groups.
                        res.sumbillcount = allbillcount.ToString();
                    }
                }
                // This is reached only after the using block completes, and the message is a fixed
                // success text.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", res);
            }
            catch (Exception ex)
            {
                // Any failure, including bad paging numbers or a database error, is logged and
                // returned as ERROR with its message. Fields filled into res before the failure
                // are returned as they are.
                Logger.Error("指尖工厂接口：GetTaskBillList ,错误内容:" + ex.Message);
                // res goes back with the error, so the caller gets the same result type either
                // way.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", res);
            }
        }

        /// <summary>
        /// Reduces a client-supplied operator to one of two SQL keywords. Only "or", ignoring case
        /// and surrounding spaces, gives "or"; null, empty or any other text gives "and".
        /// </summary>
        private static string GetSafeLogicalOperator(string logicaloperator)
        {
            // Trimming and a case-insensitive comparison mean " OR " and "Or" both give "or",
            // while text such as "or 1=1" is not equal to "or" and becomes "and". The caller
            // stores this result back into the model, so only these two literals reach the SQL.
            return string.Equals(logicaloperator?.Trim(), "or", StringComparison.OrdinalIgnoreCase) ? "or" : "and";
        }
    }
}
