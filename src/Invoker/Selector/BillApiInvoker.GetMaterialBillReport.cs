/*
 * Serves a paged material bill report. The JSON request in Param is read into a request model, and
 * its view, quick and search options, plus the sort choice, become extra WHERE and ORDER BY text.
 * One batch holding a page query and a count query then runs against the database named in the
 * request. Filter values always travel as named parameters, and only fixed clause text chosen in
 * code is spliced into the SQL. The batch's first table becomes a list of string-only rows and its
 * second supplies the total detail count. Exceptions thrown inside the try are logged and returned
 * as an ERROR result.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 查询报表单据
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetMaterialBillReport()
        {
           
             
                // Deserialization runs before the try block, so a Param that cannot be parsed is
                // not turned into an ERROR result here; everything after it is.
                GetMaterialBillReportReqModel datamodel = JsonConvert.DeserializeObject<GetMaterialBillReportReqModel>(Param.ToString());
                // Created up front so that every return path, including the error ones, hands back
                // the same response shape, even if it is empty or partly filled.
                GetMaterialBillReportResModel dataresult = new GetMaterialBillReportResModel();
                DataTable[] dt = new DataTable[2];
                // Stays "0" unless the count query's result is read further down.
                String totalcount = "0";
                DataTable dt1 = new DataTable();
                try
                {

                //1. 初始化动态生成查询字符串 
                string querytempstr = string.Empty;
                // Default order, newest apply time first, used when sortparam matches none of the
                // branches below.
                string sqlOrderBy = " ORDER BY mi.ApplyDateTime DESC ";
                // The four list strings stay empty unless the matching search list has items, and
                // they are bound as parameters either way. The SQL only refers to them when the
                // matching IN clause was appended.
                string sqlbilltypes = string.Empty;
                string sqlapplyuserids = string.Empty;
                string sqlktypeids = string.Empty;
                string sqlworkshopids = string.Empty;

                //1.1.视图查询参数：根据查询参数，动态设置查询语句
                if (datamodel.queryscopes.Contains("ViewQuery"))
                {
                    // Only one view condition is added, picked by viewquery; an unrecognised value
                    // adds nothing. Each condition compares against its own parameter, taken from
                    // viewqueryparam when the parameters are built.
                    if (datamodel.viewqueryparam.viewquery == "PType")
                    {
                        // The "OR @ptypeid = ''" form lets an empty value switch the condition off
                        // without changing the SQL text, so the same statement serves both the
                        // filtered and unfiltered case.
                        querytempstr += $" AND (mb.PTypeID = @ptypeid OR @ptypeid = '')";
                    }
                    else if (datamodel.viewqueryparam.viewquery == "ApplyUser")
                    {
                        querytempstr += $" AND (mi.ApplyUserID = @applyuserid OR @applyuserid = '')";
                    }
                    else if (datamodel.viewqueryparam.viewquery == "BillType")
                    {
                        querytempstr += $" AND (mi.BillType = @billtype OR @billtype = '')";
                    }
                    else if (datamodel.viewqueryparam.viewquery == "Stock")
                    {
                        querytempstr += $" AND (mi.KTypeID = @ktypeid OR @ktypeid = '')";
                    }
                }

                //1.2.快速查询参数：根据查询参数，动态设置查询语句
                if (datamodel.queryscopes.Contains("QuickQuery"))
                {
                    // Quick query applies one text value, quickqueryvalue, to the single column
                    // chosen by quickquery. Only one branch matches, and an unknown choice adds no
                    // condition.
                    if (datamodel.quickqueryparam.quickquery == "PTypeCode")
                    {
                        // Substring match built in SQL by wrapping the parameter in % wildcards.
                        // For example, a value of "12" matches both "A123" and "120". An empty
                        // value disables the filter.
                        querytempstr += $" AND (@quickqueryvalue = '' OR p.PTypeCode LIKE '%' + @quickqueryvalue + '%')";
                    }
                    else if (datamodel.quickqueryparam.quickquery == "PTypeName")
                    {
                        querytempstr += $" AND (@quickqueryvalue = '' OR p.PTypeName LIKE '%' + @quickqueryvalue + '%')";
                    }
                    else if (datamodel.quickqueryparam.quickquery == "BillCode")
                    {
                        querytempstr += $" AND (@quickqueryvalue = '' OR mi.BillCode LIKE '%' + @quickqueryvalue + '%')";

                    }
                    else if (datamodel.quickqueryparam.quickquery == "StockName")
                    {
                        querytempstr += $" AND (@quickqueryvalue = '' OR s.StockName LIKE '%' + @quickqueryvalue + '%')";
                    }
                    else if (datamodel.quickqueryparam.quickquery == "WorkShop")
                    {
                        // The workshop quick query matches the value against either the workshop
                        // code or the workshop name.
                        querytempstr += $" AND (@quickqueryvalue = '' OR w.WorkShopCode LIKE '%' + @quickqueryvalue + '%' OR w.WorkShopName LIKE '%' + @quickqueryvalue + '%')";
                    }
                    else if (datamodel.quickqueryparam.quickquery == "Comment")
                    {
                        // Matches the index-level comment (mi.Comment), unlike the search-scope
                        // comment filter, which checks the body-level mb.Comment.
                        querytempstr += $" AND (@quickqueryvalue = '' OR mi.Comment LIKE '%' + @quickqueryvalue + '%')";
                    }
                }

                //1.3查询查询参数：根据查询参数，动态设置查询语句
                if (datamodel.queryscopes.Contains("SearchQuery"))
                {

                    // The date filter is added only when a comparison operator is given and at
                    // least one of the two bounds is non-empty.
                    if (!string.IsNullOrEmpty(datamodel.searchqueryparam.applydatetime_comparisonoperators))
                    {
                        if (!string.IsNullOrEmpty(datamodel.searchqueryparam.applydatetime_begin) || !string.IsNullOrEmpty(datamodel.searchqueryparam.applydatetime_end))
                        {
                            // accuracy is how many leading characters of the style-120 text
                            // "yyyy-mm-dd hh:mi:ss" are compared. 10 keeps the date only, 13 adds
                            // the hour, 16 the minutes and 19 the seconds. 19 is kept when
                            // compareaccuracy matches no case.
                            int accuracy = 19;
                          
                            // Case-insensitive mapping, so "Day" and "DAY" both give 10.
                            switch (datamodel.searchqueryparam.applydatetime_compareaccuracy.ToLower())
                            {
                                case "day":
                                    accuracy = 10;
                                    break;
                            case "hour":
                                accuracy = 13;
                                    break;
                            case "minute":
                                accuracy = 16;
                                    break;
                            case "second":
                                accuracy = 19;
                                    break;
                            }
                            // The operator picks the comparison. Range and equality use both
                            // bounds or the begin bound, "less than" forms compare with begin, and
                            // "greater than" forms compare with end. An unknown operator adds
                            // nothing.
                            switch (datamodel.searchqueryparam.applydatetime_comparisonoperators)
                            {
                                case "SelectRange":
                                    // Both sides are cut to the same length, so a plain string
                                    // comparison works. Style 120 is zero-padded and ordered from
                                    // year down to second, which makes text order match time
                                    // order. With accuracy 10, any time on the begin and end days
                                    // falls inside the range.
                                    querytempstr += $" and CONVERT(VARCHAR({accuracy}),mi.ApplyDateTime,120) BETWEEN LEFT(@applydatetime_begin,{accuracy})  AND LEFT(@applydatetime_end,{accuracy}) ";
                                    break;
                                case "DynamicRange":
                                    // DynamicRange produces exactly the same SQL as SelectRange;
                                    // the two names differ only on the request side.
                                    querytempstr += $" and CONVERT(VARCHAR({accuracy}),mi.ApplyDateTime,120) BETWEEN LEFT(@applydatetime_begin,{accuracy}) AND LEFT(@applydatetime_end,{accuracy}) ";
                                    break;
                                case "EqualTo":
                                    querytempstr += $" and CONVERT(VARCHAR({accuracy}),mi.ApplyDateTime,120) = LEFT(@applydatetime_begin,{accuracy}) ";
                                    break;
                                case "LessThan":
                                    // LessThan and LessThanOrEqualTo read the begin bound, so the
                                    // caller must put the value there even though it acts as an
                                    // upper limit.
                                    querytempstr += $" and CONVERT(VARCHAR({accuracy}),mi.ApplyDateTime,120) < LEFT(@applydatetime_begin,{accuracy}) ";
                                    break;
                                case "LessThanOrEqualTo":
                                    querytempstr += $" and CONVERT(VARCHAR({accuracy}),mi.ApplyDateTime,120) <= LEFT(@applydatetime_begin,{accuracy}) ";
                                    break;
                                case "GreaterThan":
                                    // GreaterThan and GreaterThanOrEqualTo read the end bound, so
                                    // the caller must put the value there even though it acts as a
                                    // lower limit.
                                    querytempstr += $" and CONVERT(VARCHAR({accuracy}),mi.ApplyDateTime,120) > LEFT(@applydatetime_end,{accuracy}) ";
                                    break;
                                case "GreaterThanOrEqualTo":
                                    querytempstr += $" and CONVERT(VARCHAR({accuracy}),mi.ApplyDateTime,120) >= LEFT(@applydatetime_end,{accuracy}) ";
                                    break;
                            }
                        }
                    }
                     
                    // These two conditions are always appended in the search scope. They rely on
                    // the empty-string check to do nothing when ptypecode or ptypename is blank.
                    querytempstr += $" AND (@ptypecode = '' OR p.PTypeCode LIKE '%' + @ptypecode + '%')";
                    querytempstr += $" AND (@ptypename = '' OR p.PTypeName LIKE '%' + @ptypename + '%')";
                    // Each list filter is added only when its list has at least one item. An empty
                    // list means no restriction rather than "match nothing".
                    if (datamodel.searchqueryparam.billtypes.Count > 0)
                    {
                        // The list is flattened to one comma-separated parameter, e.g. ["A","B"]
                        // becomes "A,B".
                        sqlbilltypes = string.Join(",", datamodel.searchqueryparam.billtypes);
                        // SQL splits the parameter back into rows by turning "A,B" into the XML
                        // "<X>A</X><X>B</X>" and reading each X node as NVARCHAR(100). Items
                        // therefore must not contain commas, and characters that are special in
                        // XML would break the cast.
                        querytempstr += $" AND mi.BillType IN ( SELECT Split.a.value('.', 'NVARCHAR(100)') FROM ( SELECT CAST('<X>'+REPLACE(@billtypes,',','</X><X>')+'</X>' AS XML) AS Val ) t CROSS APPLY t.Val.nodes('X') AS Split(a))";
                    }
                    if (datamodel.searchqueryparam.applyuserids.Count > 0)
                    {
                        sqlapplyuserids = string.Join(",", datamodel.searchqueryparam.applyuserids);
                        querytempstr += $" AND mi.ApplyUserID IN ( SELECT Split.a.value('.', 'NVARCHAR(100)') FROM ( SELECT CAST('<X>'+REPLACE(@applyuserids,',','</X><X>')+'</X>' AS XML) AS Val ) t CROSS APPLY t.Val.nodes('X') AS Split(a))";
                    }
                    if (datamodel.searchqueryparam.ktypeids.Count > 0)
                    {
                        sqlktypeids = string.Join(",", datamodel.searchqueryparam.ktypeids);
                        querytempstr += $" AND mi.KTypeID IN ( SELECT Split.a.value('.', 'NVARCHAR(100)') FROM ( SELECT CAST('<X>'+REPLACE(@ktypeids,',','</X><X>')+'</X>' AS XML) AS Val ) t CROSS APPLY t.Val.nodes('X') AS Split(a))";
                    }
                    if (datamodel.searchqueryparam.workshopids.Count > 0)
                    {
                        sqlworkshopids = string.Join(",", datamodel.searchqueryparam.workshopids);
                        querytempstr += $" AND mi.WorkShopID IN ( SELECT Split.a.value('.', 'NVARCHAR(100)') FROM ( SELECT CAST('<X>'+REPLACE(@workshopids,',','</X><X>')+'</X>' AS XML) AS Val ) t CROSS APPLY t.Val.nodes('X') AS Split(a))";
                    }
                    // Filters on the body-level comment (mb.Comment) with a substring match; an
                    // empty value disables it.
                    querytempstr += $" AND (@comment = '' OR mb.Comment LIKE '%' + @comment + '%')";
                }

                //1.4排序参数：根据排序参数，动态设置排序语句
                if (datamodel.sortparam == "ApplyDateTime")
                {
                    // sorttype "0" means descending; any other value, including null, gives
                    // ascending.
                    if (datamodel.sorttype == "0")
                    {
                        sqlOrderBy = " ORDER BY mi.ApplyDateTime DESC ";
                    }
                    else
                    {
                        sqlOrderBy = " ORDER BY mi.ApplyDateTime ASC";
                    }
                }
                else if (datamodel.sortparam == "PTypeCode")
                {
                    if (datamodel.sorttype == "0")
                    {
                        sqlOrderBy = " ORDER BY p.PTypeCode DESC ";
                    }
                    else
                    {
                        sqlOrderBy = " ORDER BY p.PTypeCode ASC";
                    }
                }
                else if (datamodel.sortparam == "PTypeName")
                {
                    if (datamodel.sorttype == "0")
                    {
                        sqlOrderBy = " ORDER BY p.PTypeName DESC ";
                    }
                    else
                    {
                        sqlOrderBy = " ORDER BY p.PTypeName ASC";
                    }
                }
                else if (datamodel.sortparam == "BillCode")
                {
                    if (datamodel.sorttype == "0")
                    {
                        sqlOrderBy = " ORDER BY mi.BillCode DESC ";
                    }
                    else
                    {
                        sqlOrderBy = " ORDER BY mi.BillCode ASC";
                    }
                }
                else if (datamodel.sortparam == "BillType")
                {
                    if (datamodel.sorttype == "0")
                    {
                        sqlOrderBy = " ORDER BY mi.BillType DESC ";
                    }
                    else
                    {
                        sqlOrderBy = " ORDER BY mi.BillType ASC";
                    }
                }
                else if (datamodel.sortparam == "BillQty")
                {
                    if (datamodel.sorttype == "0")
                    {
                        // Sorting by BillQty orders by the base-unit quantity mb.BaseQty.
                        sqlOrderBy = " ORDER BY mb.BaseQty DESC ";
                    }
                    else
                    {
                        sqlOrderBy = " ORDER BY mb.BaseQty ASC";
                    }
                }


                //2. 组织sql
                string querysqlstr = string.Format($@";WITH PagedData AS (
                                            SELECT 
                                                mb.BillID AS billid,
                                                mi.BillType AS billtype,
                                                mi.BillCode AS billcode,
                                                mi.BillDate AS billdate,
                                                mi.WorkOrderBillID AS workorderbillid,
                                                wi.BillCode AS workorderbillcode,
                                                mi.KTypeID AS ktypeid,
                                                mi.ErpKID AS erpkid,
                                                s.StockName AS ktypename,
                                                mi.WorkShopID AS workshopid,
                                                mi.ErpWID AS erpwid,
                                                w.WorkShopName AS workshopname,
                                                mi.ApplyUserID AS applyuserid,
                                                u.UserName AS applyusername,
                                                mi.ApplyDateTime AS applydatetime,
                                                mb.SysID AS detailid,
                                                mb.MaterialSource AS materialsource,
                                                mb.PTypeID AS ptypeid,
                                                p.PTypeCode AS ptypecode,
                                                p.PTypeName AS ptypename,
                                                p.ItemTypeID AS itemtypeid,
                                                mb.GoodsNumber AS goodsnumber,
                                                mb.ProduceDate AS producedate,
                                                mb.ValidDate AS validdate,
                                                mb.ErpItemID AS erpitemid,
                                                COALESCE(REPLACE(pitem.FullName, 'я', ''), '') AS erpitemname,
                                                mb.FeedProcessID AS feedprocessid,
                                                ps.ProcessCode AS feedprocesscode,
                                                ps.ProcessName AS feedprocessname,
                                                un.UnitName AS baseunitname,
                                                mb.BaseQty AS baseqty,
                                                [dbo].[FN_Aps_SwapperAuxUnitQty](CAST(mb.BaseQty AS VARCHAR(30)), mb.PTypeID) AS auxunitqty,
                                                mi.Comment AS comment,
                                                ROW_NUMBER() OVER (
                                                    {sqlOrderBy}
                                                ) AS RowNum
                                            FROM Aps_Bill_MaterialBillBody mb
                                            INNER JOIN Aps_Bill_MaterialBillIndex mi ON mb.BillID = mi.BillID AND mi.Deleted = 0
                                            INNER JOIN Aps_Bill_WorkOrderIndex wi ON mi.WorkOrderBillID = wi.BillID
                                            INNER JOIN Aps_Sys_User u ON mi.ApplyUserID = u.LoginID
                                            INNER JOIN Aps_Bas_PType p ON mb.PTypeID = p.PTypeID
                                            LEFT JOIN Aps_Bas_Process ps ON mb.FeedProcessID = ps.ProcessID
                                            INNER JOIN Aps_Bas_PTypeUnit pu ON p.PTypeID = pu.PTypeID AND pu.IsDefault = 1 AND pu.IsStop = 0
                                            INNER JOIN Aps_Bas_Unit un ON pu.UnitID = un.UnitID 
	                                        INNER JOIN Aps_Bas_Stock s ON mi.KTypeID = s.KTypeID
	                                        INNER JOIN Aps_Bas_WorkShop w ON mi.WorkShopID = w.WorkShopID
                                            LEFT JOIN dbo.Bas_PType_Item pitem ON mb.ErpItemID = pitem.ItemID
                                            WHERE 
                                                (mi.CreateLoginID = @createloginid OR @createloginid = '') 
                                                AND (mi.UpdateLoginID = @updateloginid OR @updateloginid = '') {querytempstr}
                                
                            
                                        )
                                        SELECT 
                                            billid, billtype, billcode, billdate, 
                                            workorderbillid, workorderbillcode, ktypeid, erpkid,ktypename,
                                            workshopid, erpwid,workshopname, applyuserid, applyusername,
                                            applydatetime, detailid, materialsource, ptypeid,
                                            ptypecode, ptypename, itemtypeid, goodsnumber, producedate,
                                            validdate, erpitemid, erpitemname, feedprocessid,
                                            feedprocesscode, feedprocessname, baseunitname,
                                            baseqty, auxunitqty, comment
                                        FROM PagedData
                                        WHERE 
                                            RowNum BETWEEN (@pagenum - 1) * @pagesize + 1 
                                            AND @pagenum * @pagesize
                                        ORDER BY RowNum;  -- 保持分页顺序


                                        -- 总条数查询
                                        SELECT COUNT(*) AS TotalCount
                                        FROM Aps_Bill_MaterialBillBody mb
                                        INNER JOIN Aps_Bill_MaterialBillIndex mi ON mb.BillID = mi.BillID AND mi.Deleted = 0
                                        INNER JOIN Aps_Bill_WorkOrderIndex wi ON mi.WorkOrderBillID = wi.BillID
                                        INNER JOIN Aps_Sys_User u ON mi.ApplyUserID = u.LoginID
                                        INNER JOIN Aps_Bas_PType p ON mb.PTypeID = p.PTypeID
                                        LEFT JOIN Aps_Bas_Process ps ON mb.FeedProcessID = ps.ProcessID
                                        INNER JOIN Aps_Bas_PTypeUnit pu ON p.PTypeID = pu.PTypeID AND pu.IsDefault = 1 AND pu.IsStop = 0
                                        INNER JOIN Aps_Bas_Unit un ON pu.UnitID = un.UnitID 
                                        INNER JOIN Aps_Bas_Stock s ON mi.KTypeID = s.KTypeID
                                        INNER JOIN Aps_Bas_WorkShop w ON mi.WorkShopID = w.WorkShopID
                                        LEFT JOIN dbo.Bas_PType_Item pitem ON mb.ErpItemID = pitem.ItemID
                                        WHERE 
                                            (mi.CreateLoginID = @createloginid OR @createloginid = '') 
                                                AND (mi.UpdateLoginID = @updateloginid OR @updateloginid = '') {querytempstr}");
                //2.2.执行sql
                var where = new
                {
                    // Every @name used in the SQL gets a value here, whether or not its condition
                    // was appended, and the names must match the placeholders. pagenum and
                    // pagesize go through int.Parse, so non-numeric text throws and ends in the
                    // catch block.
                    ptypeid = datamodel.viewqueryparam.ptypeid,
                    applyuserid = datamodel.viewqueryparam.applyuserid,
                    billtype = datamodel.viewqueryparam.billtype,
                    ktypeid = datamodel.viewqueryparam.ktypeid,
                    quickqueryvalue = datamodel.quickqueryparam.quickqueryvalue,

                    applydatetime_begin = datamodel.searchqueryparam.applydatetime_begin,
                    applydatetime_end = datamodel.searchqueryparam.applydatetime_end,
                    ptypecode = datamodel.searchqueryparam.ptypecode,
                    ptypename = datamodel.searchqueryparam.ptypename,
                    billtypes = sqlbilltypes,
                    applyuserids = sqlapplyuserids,
                    ktypeids = sqlktypeids,
                    workshopids = sqlworkshopids,
                    comment = datamodel.searchqueryparam.comment,
                    pagenum = int.Parse(datamodel.pagenum),
                    pagesize = int.Parse(datamodel.pagesize),
                    createloginid = datamodel.createloginid,
                    updateloginid = datamodel.updateloginid
                };
           
                // The target database comes from the request's dbname, and the context is disposed
                // as soon as the batch has run.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(datamodel.dbname)))
                {
                    // Two statements run in order. First, a CTE numbers the filtered rows with
                    // ROW_NUMBER over the chosen ORDER BY and keeps RowNum from
                    // (pagenum-1)*pagesize+1 to pagenum*pagesize; for example, pagenum 3 and
                    // pagesize 20 give rows 41 to 60. Second, a COUNT with the same joins and
                    // filter text gives the total. The inner joins drop detail rows that have no
                    // work order, user, stock, workshop or active default unit, so both statements
                    // must be changed together.
                    dt = db.ExecuteProcedureEx(querysqlstr, where, null, null, CommandType.Text, true);
                }

                //2.3.获取结果
                if (dt.Length > 0)
                {
                    // Tables are read by position, matching statement order: index 1 holds the
                    // count and index 0 holds the page rows.
                    dt1 = dt[1];
                    // COUNT(*) always yields exactly one row, so row 0 is read directly.
                    totalcount = dt1.Rows[0]["TotalCount"].ToString();
                    DataTable resultdt = dt[0];
                    //2.3.1.明细总数
                    dataresult.sumbilldetailcount = totalcount;
                    //2.3.2.数据记录；
                    List<GetMaterialBillReportResModel_billdatalist> datalist = new List<GetMaterialBillReportResModel_billdatalist>();
                    // Every column is copied as text. DBNull.ToString gives an empty string, so
                    // null columns such as missing process or item data become "".
                    foreach (DataRow _rows in resultdt.Rows)
                    {
                        GetMaterialBillReportResModel_billdatalist item = new GetMaterialBillReportResModel_billdatalist();

                        item.billid = _rows["billid"].ToString();
                        item.billtype = _rows["billtype"].ToString();
                        item.billcode = _rows["billcode"].ToString();
                        item.billdate = _rows["billdate"].ToString();
                        item.workorderbillid = _rows["workorderbillid"].ToString();
                        item.workorderbillcode = _rows["workorderbillcode"].ToString();
                        item.ktypeid = _rows["ktypeid"].ToString();
                        item.erpkid = _rows["erpkid"].ToString();
                        item.ktypename = _rows["ktypename"].ToString();
                        item.workshopid = _rows["workshopid"].ToString();
                        item.erpwid = _rows["erpwid"].ToString();
                        item.workshopname = _rows["workshopname"].ToString();
                        item.applyuserid = _rows["applyuserid"].ToString();
                        item.applyusername = _rows["applyusername"].ToString();
                        // The date columns come back as DateTime values and are turned into text
                        // by ToString. Their format therefore follows the server's current
                        // culture, not the style-120 form used for filtering.
                        item.applydatetime = _rows["applydatetime"].ToString();
                        item.detailid = _rows["detailid"].ToString();
                        item.ptypeid = _rows["ptypeid"].ToString();
                        item.ptypecode = _rows["ptypecode"].ToString();
                        item.ptypename = _rows["ptypename"].ToString();
                        item.itemtypeid = _rows["itemtypeid"].ToString();
                        item.goodsnumber = _rows["goodsnumber"].ToString();
                        item.producedate = _rows["producedate"].ToString();
                        item.validdate = _rows["validdate"].ToString();
                        item.erpitemid = _rows["erpitemid"].ToString();
                        item.erpitemname = _rows["erpitemname"].ToString();
                        item.feedprocessid = _rows["feedprocessid"].ToString();
                        item.feedprocesscode = _rows["feedprocesscode"].ToString();
                        item.feedprocessname = _rows["feedprocessname"].ToString();
                        item.baseunitname = _rows["baseunitname"].ToString();
                        // baseqty is the raw base-unit quantity; auxunitqty next to it is produced
                        // in SQL by a scalar function fed with that quantity as text and the
                        // product id.
                        item.baseqty = _rows["baseqty"].ToString();
                        // The auxiliary quantity arrives already computed and is only copied as
                        // text.
                        item.auxunitqty = _rows["auxunitqty"].ToString();
                        item.comment = _rows["comment"].ToString();
                        
                        // Rows are added in RowNum order, so the list keeps the sort chosen for
                        // the page.
                        datalist.Add(item);

                    }
                    // The list and the total are set separately. The total counts all matching
                    // detail rows, not just those on this page.
                    dataresult.billdatalist = datalist;
                        // Success is returned even when the page is empty, for example when
                        // pagenum points past the last row.
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dataresult);

                    }
                    else
                    {
                        // Reached when the batch yields no tables at all; the response is returned
                        // as an ERROR with an empty body.
                        return new ExecuteResult(ResCodeEnum.ERROR, "", "", dataresult);
                    }

                }
                catch (Exception ex)
                {
                    // Only the exception message is logged, without the request or stack trace.
                    Logger.Error("指尖工厂接口：GetMaterialBillReport ,错误内容:" + ex.Message);
                    // The exception message is passed back in the result along with whatever
                    // dataresult held when the failure happened.
                    return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", dataresult);
                }
            
        }

    }
}
