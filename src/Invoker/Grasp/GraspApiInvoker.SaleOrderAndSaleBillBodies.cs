/*
 * Serves two paged queries that list the line items of ERP bills: one for orders and one for sales
 * bills, each filtered by a JSON request read from Param. Each method turns the filters that are
 * present into AND clauses with named parameters, and picks an ORDER BY from sortparam and
 * sorttype. It then wraps the select in row_number with TOP so that only one page comes back. The
 * query runs on the connection string for the requested dbname, and on page 1 a product sync
 * procedure runs first. Rows become string-only DTOs, product images are saved and looked up by
 * ptypeid and attached to each line, and any exception is logged and returned as an ERROR result
 * instead of being thrown.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Grasp;
using TelriDor.MiniAppService.Dto.Output.Grasp;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;

namespace TelriDor.MiniAppService.Invoker.Grasp
{
    public partial class GraspApiInvoker : BasicInvoker, IBasicInvoker
    {

        #region 微商城指尖ERP订单和购物车相关
        /// <summary>
        /// 销售订单 带出商品明细
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetSaleOrderBillBodyList()
        {
            // Created before the try so the ERROR result in the outer catch can still return it.
            // billdatalist is set only as the last step of the query block, so on failure the
            // caller gets the model as it was constructed.
            GetSaleOrderBillBodyListResModel data = new GetSaleOrderBillBodyListResModel();
            // Everything from parsing the request to building the result sits in this try, so a
            // bad JSON body, a non-numeric page value or a database error all end in the catch
            // below.
            try
            {
                //接收请求参数,并序列化
                GetSaleOrderBillBodyListReqModel prod = JsonConvert.DeserializeObject<GetSaleOrderBillBodyListReqModel>(Param.ToString());
                //以下为SQL拼接查询条件的部分
                string strTempCon = string.Empty;
                //订单时间开始
                if (!string.IsNullOrEmpty(prod.billdate_begin))
                {
                    // Each filter appends one AND clause that refers to a named parameter. The
                    // values are passed in the anonymous object further down whether or not their
                    // clause was added, so only the text appended here decides which filters take
                    // effect. A filter that is null or an empty string is skipped rather than
                    // matched against empty.
                    strTempCon += " and oindex.BillDate >= @billdate_begin";
                }
                //订单时间结束
                if (!string.IsNullOrEmpty(prod.billdate_end))
                {
                    strTempCon += " and oindex.BillDate <= @billdate_end";
                }
                //预计到货时间开始
                if (!string.IsNullOrEmpty(prod.arrivedate_begin))
                {
                    // The arrival-date bounds test the detail line's ReachDate, not the header, so
                    // one order can have some lines inside the range and others outside it.
                    strTempCon += " and odetail.ReachDate >= @arrivedate_begin";
                }
                //预计到货时间结束
                if (!string.IsNullOrEmpty(prod.arrivedate_end))
                {
                    strTempCon += " and odetail.ReachDate <= @arrivedate_end";
                }
                //客户erpbid数组
                if (prod.erpbids != null && prod.erpbids.Count > 0)
                {
                    // A list filter is added only when the list is non-null and has at least one
                    // entry. An empty list therefore means no restriction on that column, not a
                    // match on nothing.
                    strTempCon += " and oindex.DealBID in (@erpbids) ";
                }
                //客户erpbid数组
                if (prod.gathererpbids != null && prod.gathererpbids.Count > 0)
                {
                    // gathererpbids filters the header BID while erpbids filters DealBID, so both
                    // can be given and are combined with AND.
                    strTempCon += " and oindex.BID in (@gathererpbids) ";
                }
                //商品pid数组
                if (prod.erppids != null && prod.erppids.Count > 0)
                {
                    strTempCon += " and odetail.PID IN (@erppids)";
                }
                //售货员(业务员)eid数组
                if (prod.erpeids != null && prod.erpeids.Count > 0)
                {
                    strTempCon += " and oindex.EID IN (@erpeids) ";
                }
                //创建人uid数组
                if (prod.erpcreateuserids != null && prod.erpcreateuserids.Count > 0)
                {
                    strTempCon += " and oindex.Maker IN (@erpcreateuserids)";
                }
                //单据编号查询
                if (!string.IsNullOrEmpty(prod.billcode))
                {
                    // Text filters use LIKE, and their parameter values are wrapped in % on both
                    // sides below. So billcode "123" matches any code that contains 123.
                    strTempCon += " and oindex.BillCode like @billcode ";
                }
                //摘要查询
                if (!string.IsNullOrEmpty(prod.billexplain))
                {
                    strTempCon += " and oindex.Explain like @billexplain";
                }
                //备注查询
                if (!string.IsNullOrEmpty(prod.billcomment))
                {
                    strTempCon += " and oindex.Comment like @billcomment";
                }
                //订单明细备注查询
                if (!string.IsNullOrEmpty(prod.bodycomment))
                {
                    strTempCon += " and odetail.Remarks like @bodycomment";
                }
                //商品编码(或名称,或规格,或类型)查询
                if (!string.IsNullOrEmpty(prod.ptypesearch))
                {
                    // One search term is tested against five product columns with OR. The
                    // parentheses make it join the other conditions as a single AND term.
                    strTempCon += " and (p.PTypeCode LIKE @ptypesearch OR p.PTypeName LIKE @ptypesearch OR p.Standard LIKE @ptypesearch  OR p.Type LIKE @ptypesearch OR p.NamePy LIKE @ptypesearch)";
                }
                //以下是排序条件拼接
                string strOrderby = "";
                string strDefaultOrderby = string.Empty;
                // strDefaultOrderby stays empty only when sortparam is one identifier, possibly
                // dotted, such as oindex.BillDate, and then that column is used as given. The
                // regex allows no commas, spaces or brackets, so any other text, or the literal
                // Default, falls back to BillDate then detail ID.
                if (string.IsNullOrEmpty(prod.sortparam))
                {
                    strDefaultOrderby = " oindex.BillDate,odetail.ID ";
                }
                else
                {
                    if (prod.sortparam == "Default" || !Regex.IsMatch(prod.sortparam, @"^[A-Za-z_][A-Za-z0-9_\.]*$"))
                    {
                        strDefaultOrderby = " oindex.BillDate,odetail.ID ";
                    }
                }
                // A missing sorttype is treated as "0", which gives descending; any other value
                // gives ascending.
                if (string.IsNullOrEmpty(prod.sorttype))
                {
                    prod.sorttype = "0";
                }
                string strDirection = prod.sorttype == "0" ? " desc " : " asc";
                // The direction is placed after every column by replacing each comma. With the
                // default order and sorttype "0", " oindex.BillDate,odetail.ID " becomes "
                // oindex.BillDate desc ,odetail.ID ", and " desc " is appended at the end, so both
                // columns sort descending. A user column contains no comma, so it just gets the
                // direction appended.
                strOrderby = " order by  " + (strDefaultOrderby.Length > 0 ? strDefaultOrderby : prod.sortparam).Replace(",", strDirection + ",") + strDirection;
                //以下是SQL拼接分页条件的部分
                int rows = int.Parse(prod.pagesize) * (int.Parse(prod.pagenum));
                // pagesize and pagenum are parsed here, so a missing or non-numeric value throws
                // and the method returns ERROR. rows is the last row number of the page and
                // pagerow the count of rows skipped: pagesize 20 with pagenum 3 gives TOP 60 and
                // rownumber > 40, which is rows 41 to 60.
                int pagerow = int.Parse(prod.pagesize) * (int.Parse(prod.pagenum) - 1);
                // The inner select numbers rows in the chosen order and stops after rows; the
                // outer select drops the first pagerow. Only orders with BillType '300' and
                // IfAudit 1 or 4, whose header and line are neither stopped nor done, are listed.
                // The INNER JOINs drop lines whose product, active default unit or deal business
                // unit is not found. Because odetail columns are tested in the WHERE, headers
                // without lines drop out too, while the LEFT item join keeps lines that have no
                // item.
                string sql_string = string.Format(@"select *
                                    from (
                                    select top {0} row_number() over({1}) as rownumber,
                                        oindex.BillNumberId as billid,odetail.ID as detailid,oindex.Billcode,oindex.BillDate,odetail.PID as erppid,P.PTypeID,P.PTypeCode,P.PTypeName,P.Standard,P.Type,P.Area,P.ItemTypeID,
                                        odetail.GoodsNumber,odetail.ProduceDate,odetail.ValidDate,odetail.ItemID as erpitemid,REPLACE(it.FullName, 'я', ' ') as erpitemname,pu.SysID as baseunitid,u.UnitName as baseunitname,odetail.Qty as baseqty,b.FullName as btypename
                                        from Bill_OrderIndex oindex
                                        LEFT JOIN Bill_OrderBill odetail ON oindex.BillNumberId=odetail.BillNumberId
                                        INNER JOIN Aps_Bas_PType P ON odetail.PID=P.ErpPID
                                        LEFT JOIN Bas_PType_Item it ON it.ItemID=odetail.ItemID
                                        INNER JOIN Aps_Bas_PTypeUnit pu ON P.PTypeID =pu.PTypeID AND pu.IsDefault=1  AND pu.IsStop = 0
                                        INNER JOIN Aps_Bas_Unit u ON pu.UnitID=u.UnitID
                                        INNER JOIN Bas_Btype b ON b.BID = oindex.DealBID
                                    where 1=1 AND oindex.BillType='300' AND (oindex.IfAudit=1 OR  oindex.IfAudit=4) AND oindex.IsStop=0 AND odetail.IsStop=0 AND oindex.IsDone=0 AND odetail.IsDone=0 --已审核订单,无需审核，未中止明细
                                        {2}  
                                    ) temp_row
                                    where rownumber>{3};", rows, strOrderby, strTempCon, pagerow);
                // The connection string comes from the dbname in the request. The using disposes
                // the context on normal exit and also after the rollback in the catch below.
                using (IDbContext content = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(prod.dbname)))
                {
                    List<GetSaleOrderBillBodyList_billdatalist> list = new List<GetSaleOrderBillBodyList_billdatalist>();
                    try
                    {
                        #region
                        // The procedure runs only when pagenum is exactly the string "1", and then
                        // before the page query. A value such as "01" still parses as page 1 for
                        // paging but skips the procedure.
                        if (prod.pagenum == "1")
                        {
                            content.Execute("EXEC PR_Aps_PTypeInfoSync");
                        }
                        // The anonymous object supplies every parameter, including those whose
                        // clause was not added. An empty text filter becomes "%%" here, but that
                        // value goes unused because its clause was skipped above.
                        var dts = content.QueryDataTable(sql_string, new
                        {
                            billdate_begin = prod.billdate_begin,
                            billdate_end = prod.billdate_end,
                            arrivedate_begin = prod.arrivedate_begin,
                            arrivedate_end = prod.arrivedate_end,
                            erpbids = prod.erpbids,
                            gathererpbids = prod.gathererpbids,
                            erppids = prod.erppids,
                            erpeids = prod.erpeids,
                            erpcreateuserids = prod.erpcreateuserids,
                            billcode = "%" + prod.billcode + "%",
                            billexplain = "%" + prod.billexplain + "%",
                            billcomment = "%" + prod.billcomment + "%",
                            bodycomment = "%" + prod.bodycomment + "%",
                            ptypesearch = "%" + prod.ptypesearch + "%"
                        });
                        // Every column is read as a string, and DBNull becomes an empty string.
                        // DataTable column lookup falls back to ignoring case when there is no
                        // exact match, which is how "billcode" finds the Billcode column. billdate
                        // here is the raw date value turned into text, so its format follows the
                        // culture of the running process.
                        if (dts.Rows.Count > 0)
                        {
                            for (int i = 0; i < dts.Rows.Count; i++)
                            {
                                GetSaleOrderBillBodyList_billdatalist saleBillData = new GetSaleOrderBillBodyList_billdatalist();
                                saleBillData.billid = dts.Rows[i]["billid"].ToString();
                                saleBillData.detailid = dts.Rows[i]["detailid"].ToString();
                                saleBillData.billcode = dts.Rows[i]["billcode"].ToString();
                                saleBillData.billdate = dts.Rows[i]["billdate"].ToString();
                                saleBillData.erppid = dts.Rows[i]["erppid"].ToString();
                                saleBillData.ptypeid = dts.Rows[i]["ptypeid"].ToString();
                                saleBillData.ptypecode = dts.Rows[i]["ptypecode"].ToString();
                                saleBillData.ptypename = dts.Rows[i]["ptypename"].ToString();
                                saleBillData.standard = dts.Rows[i]["standard"].ToString();
                                saleBillData.type = dts.Rows[i]["type"].ToString();
                                saleBillData.area = dts.Rows[i]["Area"].ToString();
                                saleBillData.itemtypeid = dts.Rows[i]["ItemTypeID"].ToString();
                                saleBillData.goodsnumber = dts.Rows[i]["goodsnumber"].ToString();
                                saleBillData.producedate = dts.Rows[i]["producedate"].ToString();
                                saleBillData.validdate = dts.Rows[i]["validdate"].ToString();
                                saleBillData.erpitemid = dts.Rows[i]["erpitemid"].ToString();
                                saleBillData.erpitemname = dts.Rows[i]["erpitemname"].ToString();
                                saleBillData.baseunitid = dts.Rows[i]["baseunitid"].ToString();
                                saleBillData.baseunitname = dts.Rows[i]["baseunitname"].ToString();
                                saleBillData.baseqty = dts.Rows[i]["baseqty"].ToString();
                                saleBillData.btypename = dts.Rows[i]["btypename"].ToString();
                                list.Add(saleBillData);
                            }
                        }
                        // Images are handled only when at least one line came back. With an empty
                        // page, billdatalist is left as the result model was created.
                        if (list.Count > 0)
                        {

                            // Duplicate product ids are not removed when several lines share a
                            // product; the list is passed as built.
                            List<string> ptypeids = list.Select(t => { return t.ptypeid; }).ToList<string>();
                            //先存图片
                            Utils.SaveImageByDB(prod.dbname, ptypeids);
                            // The returned dictionary is keyed by ptypeid, and its values go into
                            // productimgsmallurl unchanged.
                            Dictionary<string, string> dictimg = Utils.GetPTypeImage(prod.dbname, ptypeids);
                            foreach (var item in list)
                            {
                                string imgbase64str = string.Empty;
                                // TryGetValue sets the out value to null when the key is absent. A
                                // product without an image therefore gets productimgsmallurl null,
                                // not the empty string it was initialised with.
                                dictimg.TryGetValue(item.ptypeid, out imgbase64str);
                                item.productimgsmallurl = imgbase64str;
                            }
                            data.billdatalist = list;
                        }
                        #endregion
                    }
                    catch (Exception)
                    {
                        // Any failure while syncing, querying or loading images ends here. After
                        // the rollback the exception is passed on, so the method returns ERROR.
                        content.Rollback();
                        throw;
                    }
                }
                // Reached only when nothing threw, and an empty page still returns SUCCESS.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", data);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace. The caller gets the
                // same message with the data object.
                Logger.Error("指尖工厂接口：GetSaleOrderBillBodyList ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", data);
            }
        }

        /// <summary>
        /// 销售单 带出商品明细
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetSaleBillBodyList()
        {
            // Works like the order listing above but reads sales bills, and builds its ORDER BY
            // directly instead of by comma replacement. data is created outside the try so the
            // ERROR result can return it.
            GetSaleBillBodyListResModel data = new GetSaleBillBodyListResModel();
            try
            {
                //接收请求参数,并序列化
                GetSaleBillBodyListReqModel prod = JsonConvert.DeserializeObject<GetSaleBillBodyListReqModel>(Param.ToString());
                //以下为SQL拼接查询条件的部分
                string strTempCon = string.Empty;
                //订单时间开始
                if (!string.IsNullOrEmpty(prod.billdate_begin))
                {
                    // Same filter pattern as the order listing, applied to the sale header and
                    // detail tables; there are no arrival-date filters here.
                    strTempCon += " and sale.BillDate >= @billdate_begin";
                }
                //订单时间结束
                if (!string.IsNullOrEmpty(prod.billdate_end))
                {
                    strTempCon += " and sale.BillDate <= @billdate_end";
                }
                //客户erpbid数组
                if (prod.erpbids != null && prod.erpbids.Count > 0)
                {
                    strTempCon += " and sale.DealBID in (@erpbids) ";
                }
                //客户erpbid数组
                if (prod.gathererpbids != null && prod.gathererpbids.Count > 0)
                {
                    strTempCon += " and sale.BID in (@gathererpbids) ";
                }
                //商品pid数组
                if (prod.erppids != null && prod.erppids.Count > 0)
                {
                    strTempCon += " and sdetail.PID IN (@erppids)";
                }
                //售货员(业务员)eid数组
                if (prod.erpeids != null && prod.erpeids.Count > 0)
                {
                    strTempCon += " and sale.EID IN (@erpeids) ";
                }
                //创建人uid数组
                if (prod.erpcreateuserids != null && prod.erpcreateuserids.Count > 0)
                {
                    strTempCon += " and sale.Maker IN (@erpcreateuserids)";
                }
                //单据编号查询
                if (!string.IsNullOrEmpty(prod.billcode))
                {
                    strTempCon += " and sale.BillCode like @billcode ";
                }
                //摘要查询
                if (!string.IsNullOrEmpty(prod.billexplain))
                {
                    strTempCon += " and sale.Explain like @billexplain";
                }
                //备注查询
                if (!string.IsNullOrEmpty(prod.billcomment))
                {
                    strTempCon += " and sale.Comment like @billcomment";
                }
                //订单明细备注查询
                if (!string.IsNullOrEmpty(prod.bodycomment))
                {
                    strTempCon += " and sdetail.Remarks like @bodycomment";
                }
                //商品编码(或名称,或规格,或类型)查询
                if (!string.IsNullOrEmpty(prod.ptypesearch))
                {
                    strTempCon += " and (p.PTypeCode LIKE @ptypesearch OR p.PTypeName LIKE @ptypesearch OR p.Standard LIKE @ptypesearch  OR p.Type LIKE @ptypesearch OR p.NamePy LIKE @ptypesearch)";
                }
                //以下是排序条件拼接
                string strOrderby = "";
                string strDefaultOrderby = string.Empty;
                // sorttype is defaulted before sortparam is examined, because both the default
                // ordering and the user ordering below need the direction.
                if (string.IsNullOrEmpty(prod.sorttype))
                {
                    prod.sorttype = "0";
                }
                // With no sortparam, or with Default or a value that is not one identifier, the
                // order is BillDate then detail ID, both in the chosen direction. sorttype "0"
                // gives desc and anything else gives asc.
                if (string.IsNullOrEmpty(prod.sortparam))
                {
                    if (prod.sorttype == "0")
                    {
                        strDefaultOrderby = " sale.BillDate desc,sdetail.ID desc";
                    }
                    else
                    {
                        strDefaultOrderby = " sale.BillDate asc,sdetail.ID asc";
                    }
                    strOrderby = " order by  " + strDefaultOrderby;
                }
                else
                {
                    if (prod.sortparam == "Default" || !Regex.IsMatch(prod.sortparam, @"^[A-Za-z_][A-Za-z0-9_\.]*$"))
                    {
                        if (prod.sorttype == "0")
                        {
                            strDefaultOrderby = " sale.BillDate desc,sdetail.ID desc";
                        }
                        else
                        {
                            strDefaultOrderby = " sale.BillDate asc,sdetail.ID asc";
                        }
                        strOrderby = " order by  " + strDefaultOrderby;
                    }
                    else
                    {
                        // A sortparam that passed the regex is a single column name, so the
                        // direction is appended once. For example, "sale.BillCode" with sorttype
                        // "1" gives " order by  sale.BillCode asc".
                        strOrderby = " order by  " + prod.sortparam + (prod.sorttype == "0" ? " desc " : " asc");
                    }
                }

                //以下是SQL拼接分页条件的部分
                int rows = int.Parse(prod.pagesize) * (int.Parse(prod.pagenum));
                // Paging works as in the order listing: pagesize 10 with pagenum 1 gives TOP 10
                // and rownumber > 0.
                int pagerow = int.Parse(prod.pagesize) * (int.Parse(prod.pagenum) - 1);
                // Only bills with BillType '11', IfAudit 1 or 4, RedWord '0' and Draft '0' are
                // listed. BillDate is converted with style 23 into yyyy-mm-dd text, so unlike the
                // order listing it carries no time part. The INNER JOINs drop lines that lack a
                // product, an active default unit or a deal business unit. A null PID fails the
                // product join, so bills without lines do not appear.
                string sql_string = string.Format(@"select *
                                    from (
                                    select top {0} row_number() over({1}) as rownumber,
                                       sale.BillNumberId as billid,sdetail.ID as detailid,sale.Billcode,CONVERT(varchar(10), sale.BillDate, 23) as BillDate,sdetail.PID as erppid,P.PTypeID,P.PTypeCode,P.PTypeName,P.Standard,P.Type,P.Area,P.ItemTypeID,
                                            sdetail.GoodsNumber,sdetail.ProduceDate,sdetail.ValidDate,sdetail.ItemID as erpitemid,REPLACE(it.FullName, 'я', ' ') as erpitemname,pu.SysID as baseunitid,u.UnitName as baseunitname,sdetail.Qty as baseqty,b.FullName as btypename
                                            from Bill_SaleIndex sale
                                            LEFT JOIN Bill_SaleBill sdetail ON sale.BillNumberId=sdetail.BillNumberId
                                            INNER JOIN Aps_Bas_PType P ON sdetail.PID=P.ErpPID
                                            LEFT JOIN Bas_PType_Item it ON it.ItemID=sdetail.ItemID
                                            INNER JOIN Aps_Bas_PTypeUnit pu ON P.PTypeID =pu.PTypeID AND pu.IsDefault=1 AND pu.IsStop = 0
                                            INNER JOIN Aps_Bas_Unit u ON pu.UnitID=u.UnitID
                                            INNER JOIN Bas_Btype b ON b.BID = sale.DealBID 
                                        where 1=1 AND sale.BillType='11' AND (sale.IfAudit=1 OR  sale.IfAudit=4) AND sale.RedWord='0' AND sale.Draft='0'
                                        {2}  
                                    ) temp_row
                                    where rownumber>{3};", rows, strOrderby, strTempCon, pagerow);
                using (IDbContext content = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(prod.dbname)))
                {
                    List<GetSaleBillBodyList_billdatalist> list = new List<GetSaleBillBodyList_billdatalist>();
                    try
                    {
                        #region
                        // As in the order listing, the sync procedure runs only for the exact page
                        // string "1", ahead of the query.
                        if (prod.pagenum == "1")
                        {
                            content.Execute("EXEC PR_Aps_PTypeInfoSync");
                        }
                        // No arrival-date values are passed, since this query has no such clauses.
                        var dts = content.QueryDataTable(sql_string, new 
                        {
                            billdate_begin = prod.billdate_begin,
                            billdate_end = prod.billdate_end,
                            erpbids = prod.erpbids,
                            gathererpbids= prod.gathererpbids,
                            erppids = prod.erppids,
                            erpeids = prod.erpeids,
                            erpcreateuserids = prod.erpcreateuserids,
                            billcode = "%" + prod.billcode + "%",
                            billexplain = "%" + prod.billexplain + "%",
                            billcomment = "%" + prod.billcomment + "%",
                            bodycomment = "%" + prod.bodycomment + "%",
                            ptypesearch = "%" + prod.ptypesearch + "%"
                        });
                        if (dts.Rows.Count > 0)
                        {
                            for (int i = 0; i < dts.Rows.Count; i++)
                            {
                                GetSaleBillBodyList_billdatalist saleBillData = new GetSaleBillBodyList_billdatalist();
                                saleBillData.billid = dts.Rows[i]["billid"].ToString();
                                saleBillData.detailid = dts.Rows[i]["detailid"].ToString();
                                saleBillData.billcode = dts.Rows[i]["billcode"].ToString();
                                // billdate here is already the yyyy-mm-dd text produced by the
                                // query.
                                saleBillData.billdate = dts.Rows[i]["billdate"].ToString();
                                saleBillData.erppid = dts.Rows[i]["erppid"].ToString();
                                saleBillData.ptypeid = dts.Rows[i]["ptypeid"].ToString();
                                saleBillData.ptypecode = dts.Rows[i]["ptypecode"].ToString();
                                saleBillData.ptypename = dts.Rows[i]["ptypename"].ToString();
                                saleBillData.standard = dts.Rows[i]["standard"].ToString();
                                saleBillData.type = dts.Rows[i]["type"].ToString();
                                saleBillData.area = dts.Rows[i]["Area"].ToString();
                                saleBillData.itemtypeid = dts.Rows[i]["ItemTypeID"].ToString();
                                saleBillData.goodsnumber = dts.Rows[i]["goodsnumber"].ToString();
                                saleBillData.producedate = dts.Rows[i]["producedate"].ToString();
                                saleBillData.validdate = dts.Rows[i]["validdate"].ToString();
                                saleBillData.erpitemid = dts.Rows[i]["erpitemid"].ToString();
                                saleBillData.erpitemname = dts.Rows[i]["erpitemname"].ToString();
                                saleBillData.baseunitid = dts.Rows[i]["baseunitid"].ToString();
                                saleBillData.baseunitname = dts.Rows[i]["baseunitname"].ToString();
                                saleBillData.baseqty = dts.Rows[i]["baseqty"].ToString();
                                saleBillData.btypename = dts.Rows[i]["btypename"].ToString();
                                list.Add(saleBillData);
                            }
                        }
                        // Image attachment mirrors the order listing: save, look up by ptypeid,
                        // and leave productimgsmallurl null for products that have no entry.
                        if (list.Count > 0)
                        {
                            List<string> ptypeids = list.Select(t => { return t.ptypeid; }).ToList<string>();
                            //先存图片
                            Utils.SaveImageByDB(prod.dbname, ptypeids);
                            Dictionary<string, string> dictimg = Utils.GetPTypeImage(prod.dbname, ptypeids);
                            foreach (var item in list)
                            {
                                string imgbase64str = string.Empty;
                                dictimg.TryGetValue(item.ptypeid, out imgbase64str);
                                item.productimgsmallurl = imgbase64str;
                            }
                            data.billdatalist = list;
                        }
                        #endregion
                    }
                    catch (Exception)
                    {
                        // A failure inside this block ends in a rollback, and the exception is
                        // passed on so the method returns ERROR.
                        content.Rollback();
                        throw;
                    }
                }
                // An empty page still returns SUCCESS, with billdatalist not assigned.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", data);
            }
            catch (Exception ex)
            {
                // Logs only the message, then returns it to the caller with ERROR and the data
                // object.
                Logger.Error("指尖工厂接口：GetSaleOrderBillBodyList ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", data);
            }
        }
        #endregion
    }
}
