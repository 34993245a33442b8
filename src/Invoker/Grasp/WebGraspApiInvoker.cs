/*
 * Answers five web queries against a database picked per request: a product's BOM header and
 * components, stock rows by goods number, and paged line lists of sale orders, sale bills and
 * manufacture task bills. Invoke matches the lowercased method name to one handler. Each handler
 * deserializes the JSON in Param into its own request model, opens a context on ZTDBName, runs SQL
 * assembled from the optional filters, and copies DataTable rows into string-valued output models.
 * Every handler catches its own exceptions, logs them and returns an ERROR ExecuteResult. The
 * three paged lists share one batch that fills a temp table, returns a count and then one page,
 * and drops the table.
 */
using Carpa.Logger;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Grasp;
using TelriDor.MiniAppService.Dto.Input.Grasp.Web;
using TelriDor.MiniAppService.Dto.Output.Grasp;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Carpa.Dependency;
using Utils = TelriDor.MiniAppService.Common.Utils;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using TelriDor.MiniAppService.Common;
using System.Security.Cryptography;

namespace TelriDor.MiniAppService.Invoker.Grasp
{
    /// <summary>
    /// MethodName, Param, Manger and Logger used below are inherited from BasicInvoker, since this
    /// class declares no fields of its own; Invoke is the dispatch entry point, though each handler
    /// is public and can be called directly.
    /// </summary>
    public class WebGraspApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Adds no state; serviceType, methodName and param go straight to BasicInvoker, and param
        /// must later produce, through ToString, JSON that fits the request model of whichever
        /// handler runs.
        /// </summary>
        public WebGraspApiInvoker(Type serviceType, string methodName, object param) : base(serviceType, methodName, param)
        {
        }

        /// <summary>
        /// Sends the call to exactly one handler by comparing the lowercased MethodName with five
        /// fixed lowercase names, so "WebGetSaleBillBodyList" and "webgetsalebillbodylist" reach
        /// the same method.
        /// </summary>
        public ExecuteResult Invoke()
        {
            // Starts as an ERROR result holding only the code; this is what the caller receives
            // when no case matches.
            var executeResult = new ExecuteResult(ResCodeEnum.ERROR);
            // A null MethodName throws here, outside every handler's try block, so that exception
            // reaches the caller instead of becoming an ERROR result.
            switch (MethodName.ToLower())
            {
                case "webgetptypeerpbomdata":
                    executeResult = WebGetPTypeErpBomData();
                    break;
                case "webgetptypegoodsnumber":
                    executeResult = WebGetPTypeGoodsNumber();
                    break;
                case "webgetsaleorderbillbodylist":
                    executeResult = WebGetSaleOrderBillBodyList();
                    break;
                case "webgetsalebillbodylist":
                    executeResult = WebGetSaleBillBodyList();
                    break;
                case "webgetmanufacturetaskbillbodylist":
                    executeResult = WebGetManufactureTaskBillBodyList();
                    break;
            }
            return executeResult;
        }

        /// <summary>
        /// Returns a BOM's product header and component lines by one of three routes. No source
        /// bill type, a ManufactureTaskBill source or no sourcedetailid selects the standard BOM,
        /// where bomleveltype picks direct components or the last-level helper. A SaleOrder source
        /// lets the order line's BOMType choose between the standard BOM and that line's order BOM.
        /// Any other sourcebilltype matches neither branch and returns success with the result as
        /// first built.
        /// </summary>
        public ExecuteResult WebGetPTypeErpBomData()
        {
            // Built before the try so the catch can return whatever was filled in before a
            // failure, together with the error message.
            var result = new GetPTypeErpBomDataResModel();
            try
            {
                // A null or malformed Param makes this throw, and the catch turns that into an
                // ERROR result.
                WebGetPTypeErpBomDataReqModel requestParam = JsonConvert.DeserializeObject<WebGetPTypeErpBomDataReqModel>(Param.ToString());
                // ZTDBName selects the database; the using block disposes the context on every
                // exit, throws included.
                using (var ctx = Manger.Resolve<IDbContextFactory>().CreateDbContext(requestParam.ZTDBName))
                {
                    // sourcedetailid is needed only to look up the order line, so without it the
                    // standard BOM is used even when sourcebilltype is SaleOrder.
                    if ((string.IsNullOrEmpty(requestParam.sourcebilltype)) || (requestParam.sourcebilltype == "ManufactureTaskBill") || (string.IsNullOrEmpty(requestParam.sourcedetailid)))//不传单据类型,按标准BOM获取
                    {
                        string bomWhere = string.Empty;
                        // Without erppid no product filter is added, so the TOP 1 query below
                        // returns the newest audited BOM of any product.
                        if (!string.IsNullOrEmpty(requestParam.erppid))
                        {
                            bomWhere += " and bom.PID = @erppid ";
                        }
                        // Only the exact, case-sensitive values "BomLevel" and "LastLevel" are
                        // accepted; any other value, null included, reaches the throw below.
                        if (requestParam.bomleveltype == "BomLevel")
                        {
                            //有下级商品的商品bomdata
                            string sqlBom = @"select TOP 1 bom.bomid,bom.bomcode,bom.BomName,bom.PID as producterppid,P.PTypeID as productptypeid,P.PTypeName as productptypename,bom.bomversion,bom.Qty,bom.CreateDate as createtime,bom.Comment  from Bas_BomIndex bom
                                                INNER JOIN Aps_Bas_PType P ON bom.PID=P.ErpPID
                                                WHERE 1=1 and bom.IfAudit=1" + bomWhere + @"   
                                                Order BY bom.BomID desc;";//取最新的BOM
                            // TOP 1 with BomID descending means that among several audited BOMs of
                            // one product the largest BomID wins: BomIDs 12 and 17 give 17. erppid
                            // is passed even when bomWhere does not reference it.
                            var queryBom = ctx.QueryDataTable(sqlBom, new { erppid = requestParam.erppid });
                            // When no BOM matches, the header stays as constructed, yet the detail
                            // query below still runs with whatever bomid the model then holds.
                            if (queryBom.Rows.Count > 0)
                            {
                                result.bomproductdata.bomsource = "StandardBom";
                                result.bomproductdata.bomid = queryBom.Rows[0]["bomid"].ToString();
                                result.bomproductdata.bomcode = queryBom.Rows[0]["bomcode"].ToString();
                                result.bomproductdata.bomname = queryBom.Rows[0]["bomname"].ToString();
                                result.bomproductdata.producterppid = queryBom.Rows[0]["producterppid"].ToString();
                                result.bomproductdata.productptypeid = queryBom.Rows[0]["productptypeid"].ToString();
                                result.bomproductdata.productptypename = queryBom.Rows[0]["productptypename"].ToString();
                                result.bomproductdata.bomversion = queryBom.Rows[0]["bomversion"].ToString();
                                // This header quantity is the divisor for every component's
                                // perbaseqty in the detail query.
                                result.bomproductdata.qty = queryBom.Rows[0]["qty"].ToString();
                                result.bomproductdata.createtime = queryBom.Rows[0]["createtime"].ToString();
                                result.bomproductdata.comment = queryBom.Rows[0]["Comment"].ToString();
                            }
                            //BOM下级数据
                            string sqlBomDetail = @"select bomd.BomID,ShowOrder as sortnum,1 as bomlevel,bomd.PID as erppid,P.PTypeID,P.PTypeCode,P.PTypeName,P.Name,P.NamePy,P.Standard,P.Type,P.Area,P.ItemTypeID,CAST(p.costmode AS VARCHAR(1)) as costmode,CAST(p.usebatch AS VARCHAR(1)) as usebatch,CAST(p.useserial AS VARCHAR(1)) as useserial,CAST(p.strictserial AS VARCHAR(1)) as strictserial,pu.UnitID as baseunitid,Pu.ErpUID as baseerpuid,
                                                            bomd.Qty as baseqty,bomd.Qty/bom.Qty as perbaseqty,bomd.Remarks as comment
                                                            from Bas_BomDetail  bomd
                                                            INNER JOIN Bas_BomIndex bom ON bomd.BomID=bom.BomID
                                                            INNER JOIN Aps_Bas_PType P ON bomd.PID=P.ErpPID
                                                            INNER JOIN Aps_Bas_PTypeUnit pu ON P.PTypeID =pu.PTypeID AND pu.IsDefault=1 and pu.isStop=0
                                                            where bomd.BomID =@bomid";
                            // Keyed on the bomid just read, so the header must be filled first;
                            // the inner joins drop any component whose product has no
                            // Aps_Bas_PType row or no default, non-stopped unit.
                            var queryBomDetail = ctx.QueryDataTable(sqlBomDetail, new { bomid = result.bomproductdata.bomid });
                            if (queryBomDetail.Rows.Count > 0)
                            {
                                var listbomdetail = new List<GetPTypeErpBomData_bomdetail>();
                                // Every column is copied as text via ToString, so a database NULL
                                // arrives as an empty string rather than null.
                                foreach (DataRow item in queryBomDetail.Rows)
                                {
                                    var bomdetail = new GetPTypeErpBomData_bomdetail();
                                    bomdetail.bomid = item["bomid"].ToString();
                                    bomdetail.sortnum = item["sortnum"].ToString();
                                    // bomlevel is the constant 1 from the SQL, because this route
                                    // lists only the BOM's direct components.
                                    bomdetail.bomlevel = item["bomlevel"].ToString();
                                    bomdetail.erppid = item["erppid"].ToString();
                                    bomdetail.ptypeid = item["ptypeid"].ToString();
                                    bomdetail.ptypecode = item["ptypecode"].ToString();
                                    bomdetail.ptypename = item["ptypename"].ToString();
                                    bomdetail.name = item["name"].ToString();
                                    bomdetail.namepy = item["namepy"].ToString();
                                    bomdetail.standard = item["standard"].ToString();
                                    bomdetail.type = item["type"].ToString();
                                    bomdetail.area = item["area"].ToString();
                                    bomdetail.itemtypeid = item["itemtypeid"].ToString();
                                    bomdetail.costmode = item["costmode"].ToString();
                                    bomdetail.usebatch = item["usebatch"].ToString();
                                    bomdetail.useserial = item["useserial"].ToString();
                                    bomdetail.strictserial = item["strictserial"].ToString();
                                    bomdetail.baseunitid = item["baseunitid"].ToString();
                                    bomdetail.baseerpuid = item["baseerpuid"].ToString();
                                    bomdetail.baseqty = item["baseqty"].ToString();
                                    // perbaseqty is component quantity per unit of product,
                                    // computed in SQL as bomd.Qty/bom.Qty: a BOM built for 2 units
                                    // that uses 6 of a part gives 3.
                                    bomdetail.perbaseqty = item["perbaseqty"].ToString();
                                    bomdetail.comment = item["comment"].ToString();
                                    listbomdetail.Add(bomdetail);
                                }
                                // Assigned only when detail rows exist; otherwise the output
                                // carries the model's own default for bomdetaillist.
                                result.bomdetaillist = listbomdetail;
                            }
                        }
                        else if (requestParam.bomleveltype == "LastLevel")
                        {
                            // Delegates to GraspApiInvoker with the same open context and erppid;
                            // only bomdetaillist is set, so bomproductdata stays as constructed on
                            // this route.
                            result.bomdetaillist = GraspApiInvoker.GetPTypeErpBomDataLastLevel(ctx, requestParam.erppid);
                        }
                        else
                        {
                            // Thrown inside the try, so the caller receives an ERROR result whose
                            // message is this text.
                            throw new Exception("参数bomleveltype不正确");
                        }
                    }
                    else if (requestParam.sourcebilltype == "SaleOrder")//商品订单的订单BOM
                    {
                        //1 先确定是订单BOM还是标准BOM
                        string sqlBomType = "select BOMTYpe from Bill_OrderBill where ID = @sourcedetailid";
                        // sourcedetailid is the ID of a Bill_OrderBill row; that order line's
                        // BOMType decides which kind of BOM is returned.
                        var queryBomType = ctx.QueryDataTable(sqlBomType, new { sourcedetailid = requestParam.sourcedetailid });
                        // An ID with no order line reaches the throw at the end of this branch.
                        if (queryBomType.Rows.Count > 0)
                        {
                            var bomType = queryBomType.Rows[0]["bomtype"].ToString();
                            // Type "1" takes the standard BOM path and always returns the
                            // one-level component list, whatever bomleveltype says; a BOMType
                            // other than "1" or "2" matches neither block and returns success with
                            // an empty result.
                            if (bomType == "1")
                            {
                                string bomWhere = string.Empty;
                                if (!string.IsNullOrEmpty(requestParam.erppid))
                                {
                                    bomWhere += " and bom.PID = @erppid ";
                                }
                                //有下级商品的商品bomdata
                                string sqlBom = @"select TOP 1 bom.bomid,bom.bomcode,bom.BomName,bom.PID as producterppid,P.PTypeID as productptypeid,P.PTypeName as productptypename,bom.bomversion,bom.Qty,bom.CreateDate as createtime,bom.Comment  from Bas_BomIndex bom
                                                INNER JOIN Aps_Bas_PType P ON bom.PID=P.ErpPID
                                                WHERE 1=1 and bom.IfAudit=1" + bomWhere + @"   
                                                Order BY bom.BomID desc;";//取最新的BOM
                                // Same newest-audited-BOM lookup as the standard route: erppid
                                // narrows it to one product, otherwise the latest BOM of any
                                // product is taken.
                                var queryBom = ctx.QueryDataTable(sqlBom, new { erppid = requestParam.erppid });
                                if (queryBom.Rows.Count > 0)
                                {
                                    result.bomproductdata.bomsource = "StandardBom";
                                    result.bomproductdata.bomid = queryBom.Rows[0]["bomid"].ToString();
                                    result.bomproductdata.bomcode = queryBom.Rows[0]["bomcode"].ToString();
                                    result.bomproductdata.bomname = queryBom.Rows[0]["bomname"].ToString();
                                    result.bomproductdata.producterppid = queryBom.Rows[0]["producterppid"].ToString();
                                    result.bomproductdata.productptypeid = queryBom.Rows[0]["productptypeid"].ToString();
                                    result.bomproductdata.productptypename = queryBom.Rows[0]["productptypename"].ToString();
                                    result.bomproductdata.bomversion = queryBom.Rows[0]["bomversion"].ToString();
                                    result.bomproductdata.qty = queryBom.Rows[0]["qty"].ToString();
                                    result.bomproductdata.createtime = queryBom.Rows[0]["createtime"].ToString();
                                    result.bomproductdata.comment = queryBom.Rows[0]["Comment"].ToString();
                                }
                                //BOM下级数据
                                string sqlBomDetail = @"select bomd.BomID,ShowOrder as sortnum,1 as bomlevel,bomd.PID as erppid,P.PTypeID,P.PTypeCode,P.PTypeName,P.Name,P.NamePy,P.Standard,P.Type,P.Area,P.ItemTypeID,CAST(p.usebatch AS VARCHAR(1)) as usebatch,pu.UnitID as baseunitid,Pu.ErpUID as baseerpuid,
                                                            bomd.Qty as baseqty,bomd.Qty/bom.Qty as perbaseqty,bomd.Remarks as comment
                                                            from Bas_BomDetail  bomd
                                                            INNER JOIN Bas_BomIndex bom ON bomd.BomID=bom.BomID
                                                            INNER JOIN Aps_Bas_PType P ON bomd.PID=P.ErpPID
                                                            INNER JOIN Aps_Bas_PTypeUnit pu ON P.PTypeID =pu.PTypeID AND pu.IsDefault=1 and pu.isStop=0
                                                            where bomd.BomID =@bomid";
                                // This select carries fewer product columns than the standard
                                // route's, with no costmode, useserial, strictserial or Area, and
                                // the mapping below reads only what it selects.
                                var queryBomDetail = ctx.QueryDataTable(sqlBomDetail, new { bomid = result.bomproductdata.bomid });
                                if (queryBomDetail.Rows.Count > 0)
                                {
                                    var listbomdetail = new List<GetPTypeErpBomData_bomdetail>();
                                    foreach (DataRow item in queryBomDetail.Rows)
                                    {
                                        // Reading a column that the select does not return would
                                        // throw at run time, so any field added here needs its
                                        // column added to sqlBomDetail above as well.
                                        var bomdetail = new GetPTypeErpBomData_bomdetail();
                                        bomdetail.bomid = item["bomid"].ToString();
                                        bomdetail.sortnum = item["sortnum"].ToString();
                                        bomdetail.bomlevel = item["bomlevel"].ToString();
                                        bomdetail.erppid = item["erppid"].ToString();
                                        bomdetail.ptypeid = item["ptypeid"].ToString();
                                        bomdetail.ptypecode = item["ptypecode"].ToString();
                                        bomdetail.ptypename = item["ptypename"].ToString();
                                        bomdetail.name = item["name"].ToString();
                                        bomdetail.namepy = item["namepy"].ToString();
                                        bomdetail.standard = item["standard"].ToString();
                                        bomdetail.type = item["type"].ToString();
                                        bomdetail.itemtypeid = item["itemtypeid"].ToString();
                                        bomdetail.usebatch = item["usebatch"].ToString();
                                        bomdetail.baseunitid = item["baseunitid"].ToString();
                                        bomdetail.baseerpuid = item["baseerpuid"].ToString();
                                        bomdetail.baseqty = item["baseqty"].ToString();
                                        bomdetail.perbaseqty = item["perbaseqty"].ToString();
                                        bomdetail.comment = item["comment"].ToString();
                                        listbomdetail.Add(bomdetail);
                                    }
                                    result.bomdetaillist = listbomdetail;
                                }
                            }
                            // Tested after the "1" block rather than as an else; bomType holds one
                            // value, so at most one of the two blocks runs.
                            if (bomType == "2")//订单BOM的数据
                            {
                                string orderbomWhere = string.Empty;
                                string showByLevelWhere = string.Empty;
                                if (!string.IsNullOrEmpty(requestParam.erppid))
                                {
                                    orderbomWhere += " and ob.PID = @erppid ";
                                }
                                // Always appended, so both the order BOM header and detail only
                                // match rows whose OrderBillType is 300.
                                orderbomWhere += " and bom.OrderBillType = 300";
                                // sourcebillid and sourcedetailid narrow the match to one order
                                // bill and one line; sourcedetailid is always non-empty here,
                                // because an empty one took the first branch.
                                if (!string.IsNullOrEmpty(requestParam.sourcebillid))
                                {
                                    orderbomWhere += " and bom.OrderBillNumberID = @sourcebillid";
                                }
                                if (!string.IsNullOrEmpty(requestParam.sourcedetailid))
                                {
                                    orderbomWhere += " and bom.OrderBillID = @sourcedetailid";
                                }
                                // The level filter is meant for the detail query only; the header
                                // query below uses orderbomWhere alone, so the header is found the
                                // same way for either level type.
                                if (!string.IsNullOrEmpty(requestParam.bomleveltype))
                                {
                                    if (requestParam.bomleveltype == "BomLevel")
                                    {
                                        //按BomLevel,仅显示商品的一级下级BOM
                                        showByLevelWhere += " and bomd.Level = 1";
                                    }
                                    if (requestParam.bomleveltype == "LastLevel")
                                    {
                                        //按末级BOM,显示商品的所有级别的末级BOM
                                        showByLevelWhere += " and bomd.Level <> 0";
                                    }
                                }
                                // The order filters built above reach the detail query through
                                // this line, whatever bomleveltype is. A bomleveltype other than
                                // "BomLevel" or "LastLevel" adds no level filter.
                                showByLevelWhere += orderbomWhere;
                                //获取订单BOM的父级数据
                                string sqlOrderBom = @"SELECT  bom.bomid,bom.BomCode,bom.BomName,ob.PID as producterppid,P.PTypeID as productptypeid,P.PTypeName as productptypename,bom.bomversion,ob.qty,bom.CreateDate as createtime,ob.Remarks as comment  
                                                            FROM Bas_OrderBomIndex bom
                                                            INNER JOIN Bill_OrderBill ob ON bom.OrderBillNumberID=ob.BillNumberID and bom.OrderBillID=ob.ID
                                                            INNER JOIN Aps_Bas_PType P ON ob.PID=P.ErpPID
                                                            WHERE 1=1 and bom.IfAudit=1" + orderbomWhere;
                                // Has no TOP, so if several audited order BOMs match, the header
                                // takes whichever row the database returns first.
                                var queryOrderBom = ctx.QueryDataTable(sqlOrderBom, new { erppid = requestParam.erppid, sourcebilltype = requestParam.sourcebilltype, sourcebillid = requestParam.sourcebillid, sourcedetailid = requestParam.sourcedetailid });
                                if (queryOrderBom.Rows.Count > 0)
                                {
                                    // bomsource marks this header as coming from the order BOM
                                    // tables, in contrast to "StandardBom" on the other routes.
                                    result.bomproductdata.bomsource = "OrderBom";
                                    result.bomproductdata.bomid = queryOrderBom.Rows[0]["bomid"].ToString();
                                    result.bomproductdata.bomcode = queryOrderBom.Rows[0]["bomcode"].ToString();
                                    result.bomproductdata.bomname = queryOrderBom.Rows[0]["bomname"].ToString();
                                    result.bomproductdata.producterppid = queryOrderBom.Rows[0]["producterppid"].ToString();
                                    result.bomproductdata.productptypeid = queryOrderBom.Rows[0]["productptypeid"].ToString();
                                    result.bomproductdata.productptypename = queryOrderBom.Rows[0]["productptypename"].ToString();
                                    result.bomproductdata.bomversion = queryOrderBom.Rows[0]["bomversion"].ToString();
                                    result.bomproductdata.qty = queryOrderBom.Rows[0]["qty"].ToString();
                                    result.bomproductdata.createtime = queryOrderBom.Rows[0]["createtime"].ToString();
                                    result.bomproductdata.comment = queryOrderBom.Rows[0]["comment"].ToString();
                                }
                                else
                                {
                                    // Unlike the standard route, a missing header stops here, so
                                    // the detail query never runs without a matching order BOM.
                                    throw new Exception("未找到对应订单BOM数据,可能是订单BOM未审核;或者 传入的商品erppid 和sourcedetailid 可能不匹配");
                                }
                                //获取订单BOM下级数据
                                string sqlOrderBomDetail = @"SELECT bom.bomid,(bomd.DetailID-1) as sortnum,bomd.Level as bomlevel,bomd.PID as erppid,P.PTypeID,P.PTypeCode,P.PTypeName,P.Name,P.NamePy,P.Standard,P.Type,P.Area,P.ItemTypeID,CAST(p.usebatch AS VARCHAR(1)) as usebatch,pu.UnitID as baseunitid,Pu.ErpUID as baseerpuid,
                                                            bomd.Qty as baseqty, bomd.Qty/ob.Qty as perbaseqty,bomd.Remark AS comment
                                                            FROM Bas_OrderBomIndex bom
                                                            LEFT JOIN Bas_OrderBomDetail bomd ON bom.BomID=bomd.BomID
                                                            INNER JOIN Bill_OrderBill ob ON bom.OrderBillNumberID=ob.BillNumberID and bom.OrderBillID=ob.ID
                                                            INNER JOIN Aps_Bas_PType P ON bomd.PID=P.ErpPID
                                                            INNER JOIN Aps_Bas_PTypeUnit pu ON P.PTypeID =pu.PTypeID AND pu.IsDefault=1
                                                            WHERE 1=1 " + showByLevelWhere;
                                // It joins through the same order bill as the header query, with
                                // the same filters, so its rows belong to that order line.
                                var queryOrderBomDetail = ctx.QueryDataTable(sqlOrderBomDetail, new { erppid = requestParam.erppid, sourcebilltype = requestParam.sourcebilltype, sourcebillid = requestParam.sourcebillid, sourcedetailid = requestParam.sourcedetailid });
                                if (queryOrderBomDetail.Rows.Count > 0)
                                {
                                    var listbomdetail = new List<GetPTypeErpBomData_bomdetail>();
                                    foreach (DataRow item in queryOrderBomDetail.Rows)
                                    {
                                        var bomdetail = new GetPTypeErpBomData_bomdetail();
                                        bomdetail.bomid = item["bomid"].ToString();
                                        // sortnum is DetailID minus 1 in the SQL, so DetailID 1
                                        // becomes 0; bomlevel comes from the stored Level rather
                                        // than a constant, so LastLevel can return several depths.
                                        bomdetail.sortnum = item["sortnum"].ToString();
                                        bomdetail.bomlevel = item["bomlevel"].ToString();
                                        bomdetail.erppid = item["erppid"].ToString();
                                        bomdetail.ptypeid = item["ptypeid"].ToString();
                                        bomdetail.ptypecode = item["ptypecode"].ToString();
                                        bomdetail.ptypename = item["ptypename"].ToString();
                                        bomdetail.name = item["name"].ToString();
                                        bomdetail.namepy = item["namepy"].ToString();
                                        bomdetail.standard = item["standard"].ToString();
                                        bomdetail.type = item["type"].ToString();
                                        bomdetail.area = item["area"].ToString();
                                        bomdetail.itemtypeid = item["itemtypeid"].ToString();
                                        bomdetail.usebatch = item["usebatch"].ToString();
                                        bomdetail.baseunitid = item["baseunitid"].ToString();
                                        bomdetail.baseerpuid = item["baseerpuid"].ToString();
                                        bomdetail.baseqty = item["baseqty"].ToString();
                                        // Here the divisor is the order line's quantity ob.Qty,
                                        // not a BOM header quantity: an order line of 4 units
                                        // using 12 of a component gives 3.
                                        bomdetail.perbaseqty = item["perbaseqty"].ToString();
                                        bomdetail.comment = item["comment"].ToString();
                                        listbomdetail.Add(bomdetail);
                                    }
                                    result.bomdetaillist = listbomdetail;
                                }
                            }
                        }
                        else
                        {
                            // Reached only on the SaleOrder route when no Bill_OrderBill row has
                            // the given ID.
                            throw new Exception("未找到对应订单数据,请检查传入的sourcedetailid");
                        }
                    }
                }
                // Every route that does not throw ends here, including those that fill nothing, so
                // an empty result still comes back as SUCCESS.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", result);
            }
            catch (Exception ex)
            {
                // Logs only the message, not the stack trace, then returns the partly filled
                // result with the error.
                LoggerExtension.Error(base.Logger, "指尖工厂接口：GetPTypeErpBomData ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", result);
            }
        }

        /// <summary>
        /// Lists stock rows with positive quantity from Main_GoodsStocks_Qty, each with goods
        /// number, production and validity dates, item and quantity. erpitemid, erppid and erpkid
        /// are optional filters combined with AND; with none given, every positive-stock row comes
        /// back.
        /// </summary>
        public ExecuteResult WebGetPTypeGoodsNumber()
        {
            var result = new GetPTypeGoodsNumberResModel();
            try
            {
                WebGetPTypeGoodsNumberReqModel requestParam = JsonConvert.DeserializeObject<WebGetPTypeGoodsNumberReqModel>(Param.ToString());
                string where = string.Empty;
                // Fixed ordering by product, so rows of one product arrive together.
                string orderby = "order by GSQ.PID";
                // Each filter is added only for a non-empty value, and its value travels as the
                // parameter of the same name.
                if (!string.IsNullOrEmpty(requestParam.erpitemid))
                {
                    where += " and GSQ.ItemID=@erpitemid";
                }
                if (!string.IsNullOrEmpty(requestParam.erppid))
                {
                    where += " and GSQ.PID=@erppid";
                }
                if (!string.IsNullOrEmpty(requestParam.erpkid))
                {
                    where += " and GSQ.KID=@erpkid";
                }
                // Assembled before the context opens; only the filter fragments vary. The left
                // join keeps stock rows whose ItemID has no Bas_PType_Item entry, which then map
                // to an empty item id and name. Quantity passes through the database function
                // FN_Aps_NumberClearZero before it is returned.
                string sql = @"select 
                            GSQ.PID as erppid,GSQ.KID as erpkid,GSQ.GoodsNumber,GSQ.ProduceDate,GSQ.ValidDate,
                            IT.ItemTypeID as erpitemid,IT.FullName as erpitemname,
                            dbo.FN_Aps_NumberClearZero(GSQ.Qty) as stockbaseqty 
                        from Main_GoodsStocks_Qty GSQ
                        left join Bas_PType_Item IT ON IT.ItemID=gsq.ItemID
                        where 1=1 AND GSQ.Qty>0 " + where + @"
                        " + orderby + ";";
                using (var ctx = Manger.Resolve<IDbContextFactory>().CreateDbContext(requestParam.ZTDBName))
                {
                    List<GetPTypeGoodsNumber_goodsnumber> stocks = new List<GetPTypeGoodsNumber_goodsnumber>();
                    var query_stocks = ctx.QueryDataTable(sql, new { erppid = requestParam.erppid, erpkid = requestParam.erpkid, erpitemid = requestParam.erpitemid });
                    if (query_stocks.Rows.Count > 0)
                    {
                        // Copies six of the selected columns into each output row, in the order
                        // the query returned them.
                        for (int i = 0; i < query_stocks.Rows.Count; i++)
                        {
                            var stock = new GetPTypeGoodsNumber_goodsnumber();
                            stock.goodsnumber = query_stocks.Rows[i]["goodsnumber"].ToString();
                            stock.producedate = query_stocks.Rows[i]["producedate"].ToString();
                            stock.validdate = query_stocks.Rows[i]["validdate"].ToString();
                            stock.erpitemid = query_stocks.Rows[i]["erpitemid"].ToString();
                            stock.erpitemname = query_stocks.Rows[i]["erpitemname"].ToString();
                            // stockbaseqty is the text of whatever FN_Aps_NumberClearZero
                            // returned, not the raw Qty column.
                            stock.stockbaseqty = query_stocks.Rows[i]["stockbaseqty"].ToString();
                            stocks.Add(stock);
                        }
                    }
                    // Assigned even when nothing matched, so the caller gets an empty list rather
                    // than the model's default.
                    result.goodsnumberlist = stocks;
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", result);
            }
            catch (Exception ex)
            {
                // Logs only the message; the caller receives the result as it stood when the
                // exception occurred.
                LoggerExtension.Error(base.Logger, "指尖工厂接口：GetPTypeGoodsNumber ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", result);
            }
        }

        /// <summary>
        /// 获取销售订单主表+明细内容
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetSaleOrderBillBodyList()
        {
            // Serves open sale-order lines page by page: BillType '300', IfAudit 1 or 4, header
            // and line neither stopped nor done. Optional filters narrow the set, sorttype picks
            // the direction and pagenum/pagesize pick the page. The reply is an anonymous object
            // with the total as text and the page's lines, each carrying a product image value.
            try
            {
                // Shares its request model with WebGetSaleBillBodyList, so both accept the same
                // JSON.
                WebGetSaleOrderBillBodyListReqModel requestParam = JsonConvert.DeserializeObject<WebGetSaleOrderBillBodyListReqModel>(Param.ToString());

                //定义执行SQL存储
                DataTable[] query = new DataTable[2];
                // Kept as text because it is copied straight from the count result set and
                // returned as a string.
                string totalCount = "0";
                DataTable pageData = new DataTable();
                string PTYPE_SQL = String.Empty;

                // 构建WHERE条件
                var whereConditions = new List<string>();

                // Each non-empty filter adds one condition string. The list is joined with AND and
                // follows the fixed conditions, while the parameter object below supplies every
                // placeholder whether or not its condition was added.
                if (!string.IsNullOrEmpty(requestParam.billdate_begin))
                    whereConditions.Add("oindex.BillDate >= @billdate_begin");

                if (!string.IsNullOrEmpty(requestParam.billdate_end))
                    whereConditions.Add("oindex.BillDate <= @billdate_end");

                if (!string.IsNullOrEmpty(requestParam.arrivedate_begin))
                    whereConditions.Add("odetail.ReachDate >= @arrivedate_begin");

                if (!string.IsNullOrEmpty(requestParam.arrivedate_end))
                    whereConditions.Add("odetail.ReachDate <= @arrivedate_end");

                // List filters pass one comma-joined string and split it in SQL: it becomes XML
                // with one X element per value, and nodes('X') yields one row each. For erpbids
                // ["5","8"] the parameter "5,8" becomes <X>5</X><X>8</X>, so the IN list is 5 and
                // 8. An empty or null list adds no condition.
                if (requestParam.erpbids != null && requestParam.erpbids.Count > 0)
                    whereConditions.Add(@"oindex.DealBID IN (
                SELECT Split.a.value('.', 'NVARCHAR(100)') 
                FROM (SELECT CAST('<X>'+REPLACE(@erpbids,',','</X><X>')+'</X>' AS XML) AS Val) t 
                CROSS APPLY t.Val.nodes('X') AS Split(a)
            )");

                // gathererpbids filters on the header's BID column, while erpbids filters on
                // DealBID; both can be applied at once.
                if (requestParam.gathererpbids != null && requestParam.gathererpbids.Count > 0)
                    whereConditions.Add(@"oindex.BID IN (
                SELECT Split.a.value('.', 'NVARCHAR(100)') 
                FROM (SELECT CAST('<X>'+REPLACE(@gathererpbids,',','</X><X>')+'</X>' AS XML) AS Val) t 
                CROSS APPLY t.Val.nodes('X') AS Split(a)
            )");

                // erppids tests the line's PID, so it keeps matching lines rather than whole
                // orders.
                if (requestParam.erppids != null && requestParam.erppids.Count > 0)
                    whereConditions.Add(@"odetail.PID IN (
                SELECT Split.a.value('.', 'NVARCHAR(100)') 
                FROM (SELECT CAST('<X>'+REPLACE(@erppids,',','</X><X>')+'</X>' AS XML) AS Val) t 
                CROSS APPLY t.Val.nodes('X') AS Split(a)
            )");

                // erpeids and erpcreateuserids use the same split on the header's EID and Maker
                // columns.
                if (requestParam.erpeids != null && requestParam.erpeids.Count > 0)
                    whereConditions.Add(@"oindex.EID IN (
                SELECT Split.a.value('.', 'NVARCHAR(100)') 
                FROM (SELECT CAST('<X>'+REPLACE(@erpeids,',','</X><X>')+'</X>' AS XML) AS Val) t 
                CROSS APPLY t.Val.nodes('X') AS Split(a)
            )");

                if (requestParam.erpcreateuserids != null && requestParam.erpcreateuserids.Count > 0)
                    whereConditions.Add(@"oindex.Maker IN (
                SELECT Split.a.value('.', 'NVARCHAR(100)') 
                FROM (SELECT CAST('<X>'+REPLACE(@erpcreateuserids,',','</X><X>')+'</X>' AS XML) AS Val) t 
                CROSS APPLY t.Val.nodes('X') AS Split(a)
            )");

                // Text filters are substring matches, because the parameter object wraps each
                // value in %: billcode "SO12" matches any code containing it. A null value yields
                // "%%" as the parameter, but its condition is never added.
                if (!string.IsNullOrEmpty(requestParam.billcode))
                    whereConditions.Add("oindex.BillCode LIKE @billcode");

                if (!string.IsNullOrEmpty(requestParam.billexplain))
                    whereConditions.Add("oindex.Explain LIKE @billexplain");

                if (!string.IsNullOrEmpty(requestParam.billcomment))
                    whereConditions.Add("oindex.Comment LIKE @billcomment");

                if (!string.IsNullOrEmpty(requestParam.bodycomment))
                    whereConditions.Add("odetail.Remarks LIKE @bodycomment");

                // One search term is tested against the product's code, name, Standard, Type and
                // NamePy; a match in any of them keeps the line.
                if (!string.IsNullOrEmpty(requestParam.ptypesearch))
                    whereConditions.Add("(p.PTypeCode LIKE @ptypesearch OR p.PTypeName LIKE @ptypesearch OR p.Standard LIKE @ptypesearch OR p.Type LIKE @ptypesearch OR p.NamePy LIKE @ptypesearch)");

                // 最终WHERE语句
                string whereClause = whereConditions.Count > 0
                    ? "AND " + string.Join(" AND ", whereConditions)
                    : "";

                // 排序
                string sortOrder = requestParam.sorttype == "0" ? "DESC" : "ASC";
                // sorttype "0" gives descending and any other value, null included, ascending. The
                // same ORDER BY drives ROW_NUMBER, so RowIndex numbers the filtered lines in
                // display order, with line ID breaking ties on the same date, and paging slices by
                // RowIndex.
                string orderByClause = "ORDER BY oindex.BillDate " + sortOrder + ",odetail.ID " + sortOrder;

                // ========== 合并后的SQL：先创建临时表，再同时查询总数和数据 ==========
                PTYPE_SQL = string.Format(@"
            SELECT 
                ROW_NUMBER() OVER ({0}) AS RowIndex,
                oindex.BillNumberId AS billid,
                odetail.ID AS detailid,
                oindex.Billcode,
                oindex.BillDate,
                odetail.PID AS erppid,
                P.PTypeID,
                P.PTypeCode,
                P.PTypeName,
                P.Standard,
                P.Type,
                P.Area,
                P.ItemTypeID,
                odetail.GoodsNumber,
                odetail.ProduceDate,
                odetail.ValidDate,
                odetail.ItemID AS erpitemid,
                REPLACE(it.FullName, 'я', ' ') AS erpitemname,
                pu.SysID AS baseunitid,
                u.UnitName AS baseunitname,
                odetail.Qty AS baseqty,
                odetail.ReachDate,
                oindex.CreateDate,
                b.FullName AS btypename
            INTO #TempSaleOrderBody
            FROM Bill_OrderIndex oindex
            LEFT JOIN Bill_OrderBill odetail ON oindex.BillNumberId = odetail.BillNumberId
            INNER JOIN Aps_Bas_PType P ON odetail.PID = P.ErpPID
            LEFT JOIN Bas_PType_Item it ON it.ItemID = odetail.ItemID
            INNER JOIN Aps_Bas_PTypeUnit pu ON P.PTypeID = pu.PTypeID AND pu.IsDefault = 1 AND pu.IsStop = 0
            INNER JOIN Aps_Bas_Unit u ON pu.UnitID = u.UnitID
            INNER JOIN Bas_BType b ON oindex.DealBID = b.BID
            WHERE 
                1=1 
                AND oindex.BillType = '300' 
                AND (oindex.IfAudit = 1 OR oindex.IfAudit = 4) 
                AND oindex.IsStop = 0 
                AND odetail.IsStop = 0 
                AND oindex.IsDone = 0 
                AND odetail.IsDone = 0
                {1}

            SELECT COUNT(*) AS total FROM #TempSaleOrderBody;

            SELECT * 
            FROM #TempSaleOrderBody 
            WHERE RowIndex BETWEEN ((@Page - 1) * @PageSize + 1) AND (@Page * @PageSize);

            DROP TABLE #TempSaleOrderBody;", orderByClause, whereClause);

                // 构建参数
                var param = new
                {
                    billdate_begin = requestParam.billdate_begin,
                    billdate_end = requestParam.billdate_end,
                    arrivedate_begin = requestParam.arrivedate_begin,
                    arrivedate_end = requestParam.arrivedate_end,
                    erpbids = requestParam.erpbids != null ? string.Join(",", requestParam.erpbids) : "",
                    gathererpbids = requestParam.gathererpbids != null ? string.Join(",", requestParam.gathererpbids) : "",
                    erppids = requestParam.erppids != null ? string.Join(",", requestParam.erppids) : "",
                    erpeids = requestParam.erpeids != null ? string.Join(",", requestParam.erpeids) : "",
                    erpcreateuserids = requestParam.erpcreateuserids != null ? string.Join(",", requestParam.erpcreateuserids) : "",
                    billcode = "%" + requestParam.billcode + "%",
                    billexplain = "%" + requestParam.billexplain + "%",
                    billcomment = "%" + requestParam.billcomment + "%",
                    bodycomment = "%" + requestParam.bodycomment + "%",
                    ptypesearch = "%" + requestParam.ptypesearch + "%",
                    Page = int.TryParse(requestParam.pagenum, out int page) ? page : 1,
                    PageSize = int.TryParse(requestParam.pagesize, out int pageSize) ? pageSize : 20
                };

                // Page and PageSize fall back to 1 and 20 when pagenum or pagesize is not an
                // integer. The batch keeps RowIndex from (Page-1)*PageSize+1 to Page*PageSize, so
                // page 3 of size 20 returns rows 41 through 60.
                using (var ctx = Manger.Resolve<IDbContextFactory>().CreateDbContext(requestParam.ZTDBName))
                {
                    // 每次页码为1时执行分类同步
                    if (requestParam.pagenum == "1")
                    {
                        // Runs only when pagenum is exactly the string "1"; a missing pagenum
                        // still pages as page 1 but skips this procedure. It runs on the same
                        // context before the batch whose joins read Aps_Bas_PType and its units.
                        ctx.Execute("EXEC PR_Aps_PTypeInfoSync");
                    }
                    // 一次性执行所有SQL，只创建一次临时表
                    query = ctx.ExecuteProcedureEx(PTYPE_SQL, param, null, null, CommandType.Text, true);

                    // 检查返回的结果集数量
                    if (query.Length >= 2 && query[0].Rows.Count > 0 && query[1].Rows.Count > 0)
                    {
                        // SELECT INTO returns no rows, so query[0] is the count and query[1] the
                        // page. Both need rows to get here: a pagenum past the last page returns
                        // an empty page and falls through to the total "0" reply, even when the
                        // count is larger.
                        totalCount = query[0].Rows[0]["total"].ToString();
                        pageData = query[1];
                        var result = new GetSaleOrderBillBodyListResModel();

                        // 处理分页数据
                        var billdatalist = new List<GetSaleOrderBillBodyList_billdatalist>();
                        // DataRow lookups by column name ignore case, so "billid" and "PTypeID"
                        // both find their columns.
                        foreach (DataRow item in pageData.Rows)
                        {
                            var model = new GetSaleOrderBillBodyList_billdatalist
                            {
                                billid = item["billid"].ToString(),
                                detailid = item["detailid"].ToString(),
                                billcode = item["billcode"].ToString(),
                                billdate = item["billdate"].ToString(),
                                erppid = item["erppid"].ToString(),
                                ptypeid = item["PTypeID"].ToString(),
                                ptypecode = item["PTypeCode"].ToString(),
                                ptypename = item["PTypeName"].ToString(),
                                standard = item["Standard"].ToString(),
                                type = item["Type"].ToString(),
                                area = item["Area"].ToString(),
                                itemtypeid = item["ItemTypeID"].ToString(),
                                goodsnumber = item["GoodsNumber"].ToString(),
                                producedate = item["ProduceDate"].ToString(),
                                validdate = item["ValidDate"].ToString(),
                                erpitemid = item["erpitemid"].ToString(),
                                erpitemname = item["erpitemname"].ToString(),
                                baseunitid = item["baseunitid"].ToString(),
                                baseunitname = item["baseunitname"].ToString(),
                                baseqty = item["baseqty"].ToString(),
                                ReachDate = item["ReachDate"].ToString(),
                                CreateDate = item["CreateDate"].ToString(),
                                btypename = item["btypename"].ToString()
                            };
                            billdatalist.Add(model);
                        }

                        if (billdatalist.Count > 0)
                        {
                            // Runs once per page with one ptypeid per line, repeated when several
                            // lines share a product; both image calls use DBName, not the ZTDBName
                            // the lines were read from.
                            var List_PTypeID = billdatalist.Select(t => t.ptypeid).ToList();
                            //保存ptype图片到数据库
                            Common.Utils.SaveImageByDB(requestParam.DBName, List_PTypeID);
                            //查询缩略图是否有数据，无数据则进行转换
                            Dictionary<string, string> ptypeimg = Common.Utils.GetPTypeImage(requestParam.DBName, List_PTypeID);

                            foreach (var item in billdatalist)
                            {
                                // Lines whose product has no entry in the returned dictionary get
                                // an empty string rather than null.
                                item.productimgsmallurl = ptypeimg.TryGetValue(item.ptypeid, out string s) ? s : "";
                            }
                        }
                        result.billdatalist = billdatalist;
                        // Returns an anonymous object rather than the result model, so the output
                        // has exactly two fields, total and billdatalist.
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", new { total = totalCount, billdatalist = result.billdatalist });
                    }

                    // Reached when either result set is empty: success, total "0" and an empty
                    // list.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", new { total = "0", billdatalist = new List<GetSaleOrderBillBodyList_billdatalist>() });
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception text with stack trace, while the caller receives only
                // the message and the same shape as the no-data reply.
                LoggerExtension.Error(base.Logger, "指尖工厂接口：WebGetSaleOrderBillBodyList ,错误内容:" + ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", new { total = "0", billdatalist = new List<GetSaleOrderBillBodyList_billdatalist>() });
            }
        }

        /// <summary>
        /// Pages audited sale bills (BillType '11', IfAudit 1 or 4, RedWord and Draft '0') in the
        /// same way WebGetSaleOrderBillBodyList pages order lines. It offers no arrival-date
        /// filters, returns BillDate as date-only text, and its lines carry no ReachDate.
        /// </summary>
        public ExecuteResult WebGetSaleBillBodyList()
        {
            try
            {
                WebGetSaleOrderBillBodyListReqModel requestParam = JsonConvert.DeserializeObject<WebGetSaleOrderBillBodyListReqModel>(Param.ToString());

                //定义执行SQL存储
                DataTable[] query = new DataTable[2];
                string totalCount = "0";
                DataTable pageData = new DataTable();
                string PTYPE_SQL = String.Empty;

                // 构建WHERE条件
                var whereConditions = new List<string>();

                // Dates are compared against the header's BillDate, as the sale-order list does
                // with its own header.
                if (!string.IsNullOrEmpty(requestParam.billdate_begin))
                    whereConditions.Add("sale.BillDate >= @billdate_begin");

                if (!string.IsNullOrEmpty(requestParam.billdate_end))
                    whereConditions.Add("sale.BillDate <= @billdate_end");

                // erpbids tests sale.DealBID and gathererpbids sale.BID, with the same
                // comma-to-XML split as the order list: ["3"] becomes <X>3</X> and matches only 3.
                if (requestParam.erpbids != null && requestParam.erpbids.Count > 0)
                    whereConditions.Add(@"sale.DealBID IN (
                SELECT Split.a.value('.', 'NVARCHAR(100)') 
                FROM (SELECT CAST('<X>'+REPLACE(@erpbids,',','</X><X>')+'</X>' AS XML) AS Val) t 
                CROSS APPLY t.Val.nodes('X') AS Split(a)
            )");

                if (requestParam.gathererpbids != null && requestParam.gathererpbids.Count > 0)
                    whereConditions.Add(@"sale.BID IN (
                SELECT Split.a.value('.', 'NVARCHAR(100)') 
                FROM (SELECT CAST('<X>'+REPLACE(@gathererpbids,',','</X><X>')+'</X>' AS XML) AS Val) t 
                CROSS APPLY t.Val.nodes('X') AS Split(a)
            )");

                // erppids tests the line's PID, so a bill with mixed products keeps only the
                // matching lines.
                if (requestParam.erppids != null && requestParam.erppids.Count > 0)
                    whereConditions.Add(@"sdetail.PID IN (
                SELECT Split.a.value('.', 'NVARCHAR(100)') 
                FROM (SELECT CAST('<X>'+REPLACE(@erppids,',','</X><X>')+'</X>' AS XML) AS Val) t 
                CROSS APPLY t.Val.nodes('X') AS Split(a)
            )");

                if (requestParam.erpeids != null && requestParam.erpeids.Count > 0)
                    whereConditions.Add(@"sale.EID IN (
                SELECT Split.a.value('.', 'NVARCHAR(100)') 
                FROM (SELECT CAST('<X>'+REPLACE(@erpeids,',','</X><X>')+'</X>' AS XML) AS Val) t 
                CROSS APPLY t.Val.nodes('X') AS Split(a)
            )");

                if (requestParam.erpcreateuserids != null && requestParam.erpcreateuserids.Count > 0)
                    whereConditions.Add(@"sale.Maker IN (
                SELECT Split.a.value('.', 'NVARCHAR(100)') 
                FROM (SELECT CAST('<X>'+REPLACE(@erpcreateuserids,',','</X><X>')+'</X>' AS XML) AS Val) t 
                CROSS APPLY t.Val.nodes('X') AS Split(a)
            )");

                // Substring matches on bill code, explain, comment and line remarks, each
                // parameter wrapped in % below.
                if (!string.IsNullOrEmpty(requestParam.billcode))
                    whereConditions.Add("sale.BillCode LIKE @billcode");

                if (!string.IsNullOrEmpty(requestParam.billexplain))
                    whereConditions.Add("sale.Explain LIKE @billexplain");

                if (!string.IsNullOrEmpty(requestParam.billcomment))
                    whereConditions.Add("sale.Comment LIKE @billcomment");

                if (!string.IsNullOrEmpty(requestParam.bodycomment))
                    whereConditions.Add("sdetail.Remarks LIKE @bodycomment");

                // The product search term is tested against code, name, Standard, Type and NamePy,
                // any one match being enough.
                if (!string.IsNullOrEmpty(requestParam.ptypesearch))
                    whereConditions.Add("(p.PTypeCode LIKE @ptypesearch OR p.PTypeName LIKE @ptypesearch OR p.Standard LIKE @ptypesearch OR p.Type LIKE @ptypesearch OR p.NamePy LIKE @ptypesearch)");

                // 最终WHERE语句
                string whereClause = whereConditions.Count > 0
                    ? "AND " + string.Join(" AND ", whereConditions)
                    : "";

                // 排序
                string sortOrder = requestParam.sorttype == "0" ? "DESC" : "ASC";
                // Direction and row numbering follow the same rule as the order list: "0" is
                // descending, anything else ascending, ties broken by line ID.
                string orderByClause = "ORDER BY sale.BillDate " + sortOrder + ",sdetail.ID " + sortOrder;

                // ========== 合并后的SQL：先创建临时表，再同时查询总数和数据 ==========
                PTYPE_SQL = string.Format(@"
            SELECT 
                ROW_NUMBER() OVER ({0}) AS RowIndex,
                sale.BillNumberId AS billid,
                sdetail.ID AS detailid,
                sale.Billcode,
                CONVERT(varchar(10), sale.BillDate, 23) AS BillDate,
                sdetail.PID AS erppid,
                P.PTypeID,
                P.PTypeCode,
                P.PTypeName,
                P.Standard,
                P.Type,
                P.Area,
                P.ItemTypeID,
                sdetail.GoodsNumber,
                sdetail.ProduceDate,
                sdetail.ValidDate,
                sdetail.ItemID AS erpitemid,
                REPLACE(it.FullName, 'я', ' ') AS erpitemname,
                pu.SysID AS baseunitid,
                u.UnitName AS baseunitname,
                sdetail.Qty AS baseqty,
                sale.CreateDate,
                b.FullName AS btypename
            INTO #TempSaleBody
            FROM Bill_SaleIndex sale
            LEFT JOIN Bill_SaleBill sdetail ON sale.BillNumberId = sdetail.BillNumberId
            INNER JOIN Aps_Bas_PType P ON sdetail.PID = P.ErpPID
            LEFT JOIN Bas_PType_Item it ON it.ItemID = sdetail.ItemID
            INNER JOIN Aps_Bas_PTypeUnit pu ON P.PTypeID = pu.PTypeID AND pu.IsDefault = 1 AND pu.IsStop = 0
            INNER JOIN Aps_Bas_Unit u ON pu.UnitID = u.UnitID
            INNER JOIN Bas_BType b ON sale.DealBID = b.BID
            WHERE 
                1=1 
                AND sale.BillType = '11' 
                AND (sale.IfAudit = 1 OR sale.IfAudit = 4) 
                AND sale.RedWord = '0' 
                AND sale.Draft = '0'
                {1}

            SELECT COUNT(*) AS total FROM #TempSaleBody;

            SELECT * 
            FROM #TempSaleBody 
            WHERE RowIndex BETWEEN ((@Page - 1) * @PageSize + 1) AND (@Page * @PageSize);

            DROP TABLE #TempSaleBody;", orderByClause, whereClause);

                // 构建参数
                var param = new
                {
                    billdate_begin = requestParam.billdate_begin,
                    billdate_end = requestParam.billdate_end,
                    erpbids = requestParam.erpbids != null ? string.Join(",", requestParam.erpbids) : "",
                    gathererpbids = requestParam.gathererpbids != null ? string.Join(",", requestParam.gathererpbids) : "",
                    erppids = requestParam.erppids != null ? string.Join(",", requestParam.erppids) : "",
                    erpeids = requestParam.erpeids != null ? string.Join(",", requestParam.erpeids) : "",
                    erpcreateuserids = requestParam.erpcreateuserids != null ? string.Join(",", requestParam.erpcreateuserids) : "",
                    billcode = "%" + requestParam.billcode + "%",
                    billexplain = "%" + requestParam.billexplain + "%",
                    billcomment = "%" + requestParam.billcomment + "%",
                    bodycomment = "%" + requestParam.bodycomment + "%",
                    ptypesearch = "%" + requestParam.ptypesearch + "%",
                    Page = int.TryParse(requestParam.pagenum, out int page) ? page : 1,
                    PageSize = int.TryParse(requestParam.pagesize, out int pageSize) ? pageSize : 20
                };

                // Same paging arithmetic: page 2 with pagesize 50 keeps RowIndex 51 through 100,
                // and unparsable values fall back to 1 and 20.
                using (var ctx = Manger.Resolve<IDbContextFactory>().CreateDbContext(requestParam.ZTDBName))
                {
                    // 每次页码为1时执行分类同步
                    if (requestParam.pagenum == "1")
                    {
                        // Like the order list, this runs only for the literal pagenum "1" and
                        // before the batch.
                        ctx.Execute("EXEC PR_Aps_PTypeInfoSync");
                    }
                    // 一次性执行所有SQL，只创建一次临时表
                    query = ctx.ExecuteProcedureEx(PTYPE_SQL, param, null, null, CommandType.Text, true);

                    // 检查返回的结果集数量
                    if (query.Length >= 2 && query[0].Rows.Count > 0 && query[1].Rows.Count > 0)
                    {
                        // The count is the first result set and the page the second; an empty page
                        // falls through to the total "0" reply.
                        totalCount = query[0].Rows[0]["total"].ToString();
                        pageData = query[1];
                        var result = new GetSaleOrderBillBodyListResModel();

                        // 处理分页数据
                        var billdatalist = new List<GetSaleOrderBillBodyList_billdatalist>();
                        foreach (DataRow item in pageData.Rows)
                        {
                            // Reuses the sale-order line model; ReachDate is not in this select
                            // and stays unset, while BillDate is already yyyy-mm-dd text from
                            // CONVERT style 23, with no time part.
                            var model = new GetSaleOrderBillBodyList_billdatalist
                            {
                                billid = item["billid"].ToString(),
                                detailid = item["detailid"].ToString(),
                                billcode = item["billcode"].ToString(),
                                billdate = item["BillDate"].ToString(),
                                erppid = item["erppid"].ToString(),
                                ptypeid = item["PTypeID"].ToString(),
                                ptypecode = item["PTypeCode"].ToString(),
                                ptypename = item["PTypeName"].ToString(),
                                standard = item["Standard"].ToString(),
                                type = item["Type"].ToString(),
                                area = item["Area"].ToString(),
                                itemtypeid = item["ItemTypeID"].ToString(),
                                goodsnumber = item["goodsnumber"].ToString(),
                                producedate = item["ProduceDate"].ToString(),
                                validdate = item["ValidDate"].ToString(),
                                erpitemid = item["erpitemid"].ToString(),
                                erpitemname = item["erpitemname"].ToString(),
                                baseunitid = item["baseunitid"].ToString(),
                                baseunitname = item["baseunitname"].ToString(),
                                baseqty = item["baseqty"].ToString(),
                                CreateDate = item["CreateDate"].ToString(),
                                btypename = item["btypename"].ToString()
                            };
                            billdatalist.Add(model);
                        }

                        if (billdatalist.Count > 0)
                        {
                            // Image lookup once per page with all the page's ptypeids, on DBName
                            // rather than ZTDBName.
                            var List_PTypeID = billdatalist.Select(t => t.ptypeid).ToList();
                            //保存ptype图片到数据库
                            Common.Utils.SaveImageByDB(requestParam.DBName, List_PTypeID);
                            //查询缩略图是否有数据，无数据则进行转换
                            Dictionary<string, string> ptypeimg = Common.Utils.GetPTypeImage(requestParam.DBName, List_PTypeID);

                            foreach (var item in billdatalist)
                            {
                                // Products absent from the image dictionary get an empty string.
                                item.productimgsmallurl = ptypeimg.TryGetValue(item.ptypeid, out string s) ? s : "";
                            }
                        }
                        result.billdatalist = billdatalist;
                        // Anonymous reply with exactly total and billdatalist, total being the
                        // count as text.
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", new { total = totalCount, billdatalist = result.billdatalist });
                    }

                    // No rows in count or page: success with total "0" and an empty list.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", new { total = "0", billdatalist = new List<GetSaleBillBodyList_billdatalist>() });
                }
            }
            catch (Exception ex)
            {
                // Full exception text goes to the log; the caller receives the message and an
                // empty list.
                LoggerExtension.Error(base.Logger, "指尖工厂接口：WebGetSaleBillBodyList ,错误内容:" + ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", new { total = "0", billdatalist = new List<GetSaleBillBodyList_billdatalist>() });
            }
        }

        /// <summary>
        /// 获取生产任务单主表+明细内容
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetManufactureTaskBillBodyList()
        {
            // Pages audited (IfAudit 1), non-stopped manufacture task bills from
            // Bill_SelfMadeOrderIndex with their product lines, using the same temp-table batch as
            // the sale lists. Filters cover bill dates, self-made types, products, WID, makers and
            // text fields, with no partner filters. A selfmadetypes list containing "0" applies no
            // type filter, so ["0","2"] returns every type while ["1","2"] keeps those two.
            try
            {
                WebGetManufactureTaskBillBodyListReqModel requestParam = JsonConvert.DeserializeObject<WebGetManufactureTaskBillBodyListReqModel>(Param.ToString());

                //定义执行SQL存储
                DataTable[] query = new DataTable[2];
                string totalCount = "0";
                DataTable pageData = new DataTable();
                string PTYPE_SQL = String.Empty;

                // 构建WHERE条件
                var whereConditions = new List<string>();

                // Dates are compared against the task header's BillDate; an empty bound adds no
                // condition.
                if (!string.IsNullOrEmpty(requestParam.billdate_begin))
                    whereConditions.Add("task.BillDate >= @billdate_begin");

                if (!string.IsNullOrEmpty(requestParam.billdate_end))
                    whereConditions.Add("task.BillDate <= @billdate_end");

                // 自制类型筛选（当不包含"0"即"全部"时才添加条件）
                if (requestParam.selfmadetypes != null && requestParam.selfmadetypes.Count > 0 && !requestParam.selfmadetypes.Contains("0"))
                    whereConditions.Add(@"detail.SelfMadeType IN (
                SELECT Split.a.value('.', 'NVARCHAR(100)') 
                FROM (SELECT CAST('<X>'+REPLACE(@selfmadetypes,',','</X><X>')+'</X>' AS XML) AS Val) t 
                CROSS APPLY t.Val.nodes('X') AS Split(a)
            )");

                // erppids tests the product line's PID with the usual comma-to-XML split.
                if (requestParam.erppids != null && requestParam.erppids.Count > 0)
                    whereConditions.Add(@"detail.PID IN (
                SELECT Split.a.value('.', 'NVARCHAR(100)') 
                FROM (SELECT CAST('<X>'+REPLACE(@erppids,',','</X><X>')+'</X>' AS XML) AS Val) t 
                CROSS APPLY t.Val.nodes('X') AS Split(a)
            )");

                // erpwids tests the header's WID column, one value per X element.
                if (requestParam.erpwids != null && requestParam.erpwids.Count > 0)
                    whereConditions.Add(@"task.WID IN (
                SELECT Split.a.value('.', 'NVARCHAR(100)') 
                FROM (SELECT CAST('<X>'+REPLACE(@erpwids,',','</X><X>')+'</X>' AS XML) AS Val) t 
                CROSS APPLY t.Val.nodes('X') AS Split(a)
            )");

                if (requestParam.erpcreateuserids != null && requestParam.erpcreateuserids.Count > 0)
                    whereConditions.Add(@"task.Maker IN (
                SELECT Split.a.value('.', 'NVARCHAR(100)') 
                FROM (SELECT CAST('<X>'+REPLACE(@erpcreateuserids,',','</X><X>')+'</X>' AS XML) AS Val) t 
                CROSS APPLY t.Val.nodes('X') AS Split(a)
            )");

                // Substring matches on the task's code, explain and comment and on line remarks,
                // each parameter wrapped in %.
                if (!string.IsNullOrEmpty(requestParam.billcode))
                    whereConditions.Add("task.BillCode LIKE @billcode");

                if (!string.IsNullOrEmpty(requestParam.billexplain))
                    whereConditions.Add("task.Explain LIKE @billexplain");

                if (!string.IsNullOrEmpty(requestParam.billcomment))
                    whereConditions.Add("task.Comment LIKE @billcomment");

                if (!string.IsNullOrEmpty(requestParam.bodycomment))
                    whereConditions.Add("detail.Remarks LIKE @bodycomment");

                // The product search term is tested against code, name, Standard, Type and NamePy,
                // any one match being enough.
                if (!string.IsNullOrEmpty(requestParam.ptypesearch))
                    whereConditions.Add("(p.PTypeCode LIKE @ptypesearch OR p.PTypeName LIKE @ptypesearch OR p.Standard LIKE @ptypesearch OR p.Type LIKE @ptypesearch OR p.NamePy LIKE @ptypesearch)");

                // 最终WHERE语句
                string whereClause = whereConditions.Count > 0
                    ? "AND " + string.Join(" AND ", whereConditions)
                    : "";

                // 排序
                string sortOrder = requestParam.sorttype == "0" ? "DESC" : "ASC";
                // "0" sorts descending and any other value ascending, by task date then line ID;
                // ROW_NUMBER uses the same order for paging.
                string orderByClause = "ORDER BY task.BillDate " + sortOrder + ",detail.ID " + sortOrder;

                // ========== 合并后的SQL：先创建临时表，再同时查询总数和数据 ==========
                PTYPE_SQL = string.Format(@"
            SELECT 
                ROW_NUMBER() OVER ({0}) AS RowIndex,
                task.BillNumberID AS billid,
                detail.ID AS detailid,
                task.BillCode,
                task.BillDate,
                detail.PID AS erppid,
                P.PTypeID,
                P.PTypeCode,
                P.PTypeName,
                P.Standard,
                P.Type,
                P.Area,
                P.ItemTypeID,
                detail.GoodsNumber,
                '' as ProduceDate,
                '' as ValidDate,
                detail.ItemID AS erpitemid,
                REPLACE(it.FullName, 'я', ' ') AS erpitemname,
                pu.SysID AS baseunitid,
                u.UnitName AS baseunitname,
                detail.Qty AS baseqty
            INTO #TempManufactureTaskBody
            FROM Bill_SelfMadeOrderIndex task
            LEFT JOIN Bill_SelfMadeTaskBill_Product detail ON task.BillNumberID = detail.BillNumberID
            INNER JOIN Aps_Bas_PType P ON detail.PID = P.ErpPID
            LEFT JOIN Bas_PType_Item it ON it.ItemID = detail.ItemID
            INNER JOIN Aps_Bas_PTypeUnit pu ON P.PTypeID = pu.PTypeID AND pu.IsDefault = 1 AND pu.IsStop = 0
            INNER JOIN Aps_Bas_Unit u ON pu.UnitID = u.UnitID
            WHERE 
                1=1 
                AND task.IfAudit = 1 
                AND task.IsStop = 0 
                AND detail.IsStop = 0
                {1}

            SELECT COUNT(*) AS total FROM #TempManufactureTaskBody;

            SELECT * 
            FROM #TempManufactureTaskBody 
            WHERE RowIndex BETWEEN ((@Page - 1) * @PageSize + 1) AND (@Page * @PageSize);

            DROP TABLE #TempManufactureTaskBody;", orderByClause, whereClause);

                // 构建参数
                var param = new
                {
                    billdate_begin = requestParam.billdate_begin,
                    billdate_end = requestParam.billdate_end,
                    selfmadetypes = requestParam.selfmadetypes != null ? string.Join(",", requestParam.selfmadetypes) : "",
                    erppids = requestParam.erppids != null ? string.Join(",", requestParam.erppids) : "",
                    erpwids = requestParam.erpwids != null ? string.Join(",", requestParam.erpwids) : "",
                    erpcreateuserids = requestParam.erpcreateuserids != null ? string.Join(",", requestParam.erpcreateuserids) : "",
                    billcode = "%" + requestParam.billcode + "%",
                    billexplain = "%" + requestParam.billexplain + "%",
                    billcomment = "%" + requestParam.billcomment + "%",
                    bodycomment = "%" + requestParam.bodycomment + "%",
                    ptypesearch = "%" + requestParam.ptypesearch + "%",
                    Page = int.TryParse(requestParam.pagenum, out int page) ? page : 1,
                    PageSize = int.TryParse(requestParam.pagesize, out int pageSize) ? pageSize : 20
                };

                // Page and PageSize default to 1 and 20 on unparsable input; page 1 of size 20
                // keeps RowIndex 1 through 20.
                using (var ctx = Manger.Resolve<IDbContextFactory>().CreateDbContext(requestParam.ZTDBName))
                {
                    // 每次页码为1时执行分类同步
                    if (requestParam.pagenum == "1")
                    {
                        // Runs only when pagenum is the literal "1", before the batch, on the same
                        // context.
                        ctx.Execute("EXEC PR_Aps_PTypeInfoSync");
                    }
                    // 一次性执行所有SQL，只创建一次临时表
                    query = ctx.ExecuteProcedureEx(PTYPE_SQL, param, null, null, CommandType.Text, true);

                    // 检查返回的结果集数量
                    if (query.Length >= 2 && query[0].Rows.Count > 0 && query[1].Rows.Count > 0)
                    {
                        // First result set is the count, second the page; both need rows to reach
                        // this point.
                        totalCount = query[0].Rows[0]["total"].ToString();
                        pageData = query[1];
                        var result = new GetManufactureTaskBillBodyListResModel();

                        // 处理分页数据
                        var billdatalist = new List<GetManufactureTaskBillBodyList_billdata>();
                        foreach (DataRow item in pageData.Rows)
                        {
                            // ProduceDate and ValidDate come from the constant '' columns in the
                            // select, so they are always empty strings on this list.
                            var model = new GetManufactureTaskBillBodyList_billdata
                            {
                                billid = item["billid"].ToString(),
                                detailid = item["detailid"].ToString(),
                                billcode = item["billcode"].ToString(),
                                billdate = item["billdate"].ToString(),
                                erppid = item["erppid"].ToString(),
                                ptypeid = item["PTypeID"].ToString(),
                                ptypecode = item["PTypeCode"].ToString(),
                                ptypename = item["PTypeName"].ToString(),
                                standard = item["Standard"].ToString(),
                                type = item["Type"].ToString(),
                                area = item["Area"].ToString(),
                                itemtypeid = item["ItemTypeID"].ToString(),
                                goodsnumber = item["goodsnumber"].ToString(),
                                producedate = item["ProduceDate"].ToString(),
                                validdate = item["ValidDate"].ToString(),
                                erpitemid = item["erpitemid"].ToString(),
                                erpitemname = item["erpitemname"].ToString(),
                                baseunitid = item["baseunitid"].ToString(),
                                baseunitname = item["baseunitname"].ToString(),
                                baseqty = item["baseqty"].ToString()
                            };
                            billdatalist.Add(model);
                        }

                        if (billdatalist.Count > 0)
                        {
                            // Image values are looked up once per page on DBName, with one ptypeid
                            // per line, duplicates included.
                            var List_PTypeID = billdatalist.Select(t => t.ptypeid).ToList();
                            //保存ptype图片到数据库
                            Common.Utils.SaveImageByDB(requestParam.DBName, List_PTypeID);
                            //查询缩略图是否有数据，无数据则进行转换
                            Dictionary<string, string> ptypeimg = Common.Utils.GetPTypeImage(requestParam.DBName, List_PTypeID);

                            foreach (var item in billdatalist)
                            {
                                // Lines whose product has no image entry get an empty string.
                                item.productimgsmallurl = ptypeimg.TryGetValue(item.ptypeid, out string s) ? s : "";
                            }
                        }
                        result.billdatalist = billdatalist;
                        // Anonymous reply with the count as text and the mapped lines.
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", new { total = totalCount, billdatalist = result.billdatalist });
                    }

                    // An empty count or page gives success with total "0" and an empty list.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", new { total = "0", billdatalist = new List<GetManufactureTaskBillBodyList_billdata>() });
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception text; the caller receives the message and the empty-list
                // shape.
                LoggerExtension.Error(base.Logger, "指尖工厂接口：GetManufactureTaskBillBodyList ,错误内容:" + ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", new { total = "0", billdatalist = new List<GetManufactureTaskBillBodyList_billdata>() });
            }
        }

    }
}
