/*
 * Looks up a product's bill of materials and returns a header plus a list of component rows as
 * strings. GetPTypeErpBomData reads the request from Param, opens a database context and picks a
 * source. With no source bill, a ManufactureTaskBill, or no sourcedetailid, it reads the newest
 * audited standard BOM: either its direct children, or, for "LastLevel", the flattened leaves
 * found by GetPTypeErpBomDataLastLevel. For a SaleOrder, the order line's BOMType selects the
 * standard BOM or an order-specific BOM tied to that line. Any exception is logged and turned into
 * an ERROR result.
 */
using Carpa.Logger;
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Grasp;
using TelriDor.MiniAppService.Dto.Output.Grasp;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace TelriDor.MiniAppService.Invoker.Grasp
{
    public partial class GraspApiInvoker : BasicInvoker, IBasicInvoker
    {
        #region 生产BOM视图相关


        /// <summary>
        /// 获取产品视图对应Bom清单数据
        /// reqModel.erppid
        /// reqModel.sourcebilltype="ManufactureTaskBill"、""、null
        /// reqModel.bomleveltype="BomLevel"[一级子件] 、"LastLevel"[末级子件]   
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetPTypeErpBomData()
        {

            // Created outside the try so the catch block can still return it, possibly with some
            // fields already filled.
            GetPTypeErpBomDataResModel resModel = new GetPTypeErpBomDataResModel();
            try
            {
                // The whole request comes from Param as JSON. dbname picks the connection string,
                // and the context is disposed when the using block ends, so no query can run after
                // it.
                GetPTypeErpBomDataReqModel reqModel = JsonConvert.DeserializeObject<GetPTypeErpBomDataReqModel>(Param.ToString());
                using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(reqModel.dbname)))
                {
                    // An empty sourcedetailid sends the request here whatever sourcebilltype says.
                    // Because of that, the SaleOrder branch below always has a non-empty
                    // sourcedetailid.
                    if (string.IsNullOrEmpty(reqModel.sourcebilltype) || reqModel.sourcebilltype == "ManufactureTaskBill" || string.IsNullOrEmpty(reqModel.sourcedetailid))
                    {

                        string wherestr = string.Empty;
                        // Only fixed text is appended to the SQL; the value itself is bound
                        // through @erppid. Without erppid there is no product filter, and the
                        // header query returns the newest audited BOM of any product.
                        if (!string.IsNullOrEmpty(reqModel.erppid))
                        {
                            wherestr = wherestr + " and bom.PID = @erppid ";
                        }

                        if (reqModel.bomleveltype == "BomLevel")
                        {
                            // Only audited BOMs count. TOP 1 with BomID descending picks the
                            // highest BomID, so a product with several audited BOMs gets the one
                            // added last by id. The inner join drops BOMs whose product has no
                            // Aps_Bas_PType row.
                            string sql_bom = @"select TOP 1 bom.bomid,bom.bomcode,bom.BomName,bom.PID as producterppid,P.PTypeID as productptypeid,P.PTypeName as productptypename,bom.bomversion,bom.Qty,bom.CreateDate as createtime,bom.Comment  from Bas_BomIndex bom
                                                INNER JOIN Aps_Bas_PType P ON bom.PID=P.ErpPID
                                                WHERE 1=1 and bom.IfAudit=1" + wherestr + @"   
                                                Order BY bom.BomID desc;";
                            var dt_bom = db.QueryDataTable(sql_bom, new { erppid = reqModel.erppid }, null, null, CommandType.Text);
                            // If no header row is found, bomproductdata keeps its constructed
                            // values. A DBNull column turns into an empty string through ToString.
                            if (dt_bom.Rows.Count > 0)
                            {
                                // Marks the header as coming from the standard BOM tables, as
                                // opposed to "OrderBom" in the order-specific path.
                                resModel.bomproductdata.bomsource = "StandardBom";
                                resModel.bomproductdata.bomid = dt_bom.Rows[0]["bomid"].ToString();
                                resModel.bomproductdata.bomcode = dt_bom.Rows[0]["bomcode"].ToString();
                                resModel.bomproductdata.bomname = dt_bom.Rows[0]["bomname"].ToString();
                                resModel.bomproductdata.producterppid = dt_bom.Rows[0]["producterppid"].ToString();
                                resModel.bomproductdata.productptypeid = dt_bom.Rows[0]["productptypeid"].ToString();
                                resModel.bomproductdata.productptypename = dt_bom.Rows[0]["productptypename"].ToString();
                                resModel.bomproductdata.bomversion = dt_bom.Rows[0]["bomversion"].ToString();
                                resModel.bomproductdata.qty = dt_bom.Rows[0]["qty"].ToString();
                                resModel.bomproductdata.createtime = dt_bom.Rows[0]["createtime"].ToString();
                                resModel.bomproductdata.comment = dt_bom.Rows[0]["Comment"].ToString();
                            }

                            // Reads only the direct children of one BOM, so bomlevel is the
                            // constant 1. perbaseqty is the component quantity per one unit of the
                            // BOM quantity: with header Qty 10 and detail Qty 25 it is 2.5 when
                            // the columns are decimal. A child needs a PType row and a default,
                            // non-stopped unit, otherwise the inner joins drop it. The flag
                            // columns are cast to one-character strings.
                            string sql_bomdetail = @"select bomd.BomID,ShowOrder as sortnum,1 as bomlevel,bomd.PID as erppid,P.PTypeID,P.PTypeCode,P.PTypeName,P.Name,P.NamePy,P.Standard,P.Type,P.Area,P.ItemTypeID,CAST(p.costmode AS VARCHAR(1)) as costmode,CAST(p.usebatch AS VARCHAR(1)) as usebatch,CAST(p.useserial AS VARCHAR(1)) as useserial,CAST(p.strictserial AS VARCHAR(1)) as strictserial,pu.UnitID as baseunitid,Pu.ErpUID as baseerpuid,
                                                            bomd.Qty as baseqty,bomd.Qty/bom.Qty as perbaseqty,bomd.Remarks as comment
                                                            from Bas_BomDetail  bomd
                                                            INNER JOIN Bas_BomIndex bom ON bomd.BomID=bom.BomID
                                                            INNER JOIN Aps_Bas_PType P ON bomd.PID=P.ErpPID
                                                            INNER JOIN Aps_Bas_PTypeUnit pu ON P.PTypeID =pu.PTypeID AND pu.IsDefault=1 and pu.isStop=0
                                                            where bomd.BomID =@bomid";
                            // The bomid comes from the header just read. If the header query found
                            // nothing, bomid still holds the model's initial value, and the result
                            // depends on that value.
                            var dt_bomdetail = db.QueryDataTable(sql_bomdetail, new { bomid = resModel.bomproductdata.bomid }, null, null, CommandType.Text);
                            // bomdetaillist is replaced only when rows exist; otherwise it keeps
                            // whatever the response model was built with.
                            if (dt_bomdetail.Rows.Count > 0)
                            {
                                List<GetPTypeErpBomData_bomdetail> datalist = new List<GetPTypeErpBomData_bomdetail>();
                                // Each row is copied column by column as text; sortnum carries the
                                // BOM's ShowOrder.
                                foreach (DataRow row in dt_bomdetail.Rows)
                                {
                                    GetPTypeErpBomData_bomdetail detail = new GetPTypeErpBomData_bomdetail();
                                    detail.bomid = row["bomid"].ToString();
                                    detail.sortnum = row["sortnum"].ToString();
                                    detail.bomlevel = row["bomlevel"].ToString();
                                    detail.erppid = row["erppid"].ToString();
                                    detail.ptypeid = row["ptypeid"].ToString();
                                    detail.ptypecode = row["ptypecode"].ToString();
                                    detail.ptypename = row["ptypename"].ToString();
                                    detail.name = row["name"].ToString();
                                    detail.namepy = row["namepy"].ToString();
                                    detail.standard = row["standard"].ToString();
                                    detail.type = row["type"].ToString();
                                    detail.area = row["area"].ToString();
                                    detail.itemtypeid = row["itemtypeid"].ToString();
                                    detail.costmode = row["costmode"].ToString();
                                    detail.usebatch = row["usebatch"].ToString();
                                    detail.useserial = row["useserial"].ToString();
                                    detail.strictserial = row["strictserial"].ToString();
                                    detail.baseunitid = row["baseunitid"].ToString();
                                    detail.baseerpuid = row["baseerpuid"].ToString();
                                    detail.baseqty = row["baseqty"].ToString();
                                    detail.perbaseqty = row["perbaseqty"].ToString();
                                    detail.comment = row["comment"].ToString();
                                    datalist.Add(detail);
                                }
                                resModel.bomdetaillist = datalist;
                            }
                        }
                        else if (reqModel.bomleveltype == "LastLevel")
                        {
                            // In this mode only bomdetaillist is filled. The header in
                            // bomproductdata is left unset, and the list holds leaf components
                            // gathered across all BOM levels.
                            resModel.bomdetaillist = GetPTypeErpBomDataLastLevel(db, reqModel.erppid);
                        }
                        else
                        {
                            // Any bomleveltype other than the two supported values ends here. The
                            // catch below turns the exception into an ERROR result carrying this
                            // message.
                            throw new Exception("参数bomleveltype不正确");
                        }
                    }
                    else if (reqModel.sourcebilltype == "SaleOrder")
                    {
                        // sourcedetailid is treated as the ID of an order line in Bill_OrderBill.
                        // Its BOMType column decides whether the standard BOM or an order-specific
                        // BOM is used.
                        string ordersql = "select BOMTYpe from Bill_OrderBill where ID = @sourcedetailid";
                        var dt = db.QueryDataTable(ordersql, new { sourcedetailid = reqModel.sourcedetailid }, null, null, CommandType.Text);
                        if (dt.Rows.Count > 0)
                        {
                            string bomtype = dt.Rows[0]["bomtype"].ToString();
                            // Type "1" repeats the standard BomLevel lookup. bomleveltype is not
                            // consulted here, so even "LastLevel" returns only direct children.
                            if (bomtype == "1")
                            {
                                string wherestr = string.Empty;
                                if (!string.IsNullOrEmpty(reqModel.erppid))
                                {
                                    wherestr = wherestr + " and bom.PID = @erppid ";
                                }
                                string sql_bom = @"select TOP 1 bom.bomid,bom.bomcode,bom.BomName,bom.PID as producterppid,P.PTypeID as productptypeid,P.PTypeName as productptypename,bom.bomversion,bom.Qty,bom.CreateDate as createtime,bom.Comment  from Bas_BomIndex bom
                                                INNER JOIN Aps_Bas_PType P ON bom.PID=P.ErpPID
                                                WHERE 1=1 and bom.IfAudit=1" + wherestr + @"   
                                                Order BY bom.BomID desc;";
                                var dt_bom = db.QueryDataTable(sql_bom, new { erppid = reqModel.erppid }, null, null, CommandType.Text);
                                if (dt_bom.Rows.Count > 0)
                                {
                                    resModel.bomproductdata.bomsource = "StandardBom";
                                    resModel.bomproductdata.bomid = dt_bom.Rows[0]["bomid"].ToString();
                                    resModel.bomproductdata.bomcode = dt_bom.Rows[0]["bomcode"].ToString();
                                    resModel.bomproductdata.bomname = dt_bom.Rows[0]["bomname"].ToString();
                                    resModel.bomproductdata.producterppid = dt_bom.Rows[0]["producterppid"].ToString();
                                    resModel.bomproductdata.productptypeid = dt_bom.Rows[0]["productptypeid"].ToString();
                                    resModel.bomproductdata.productptypename = dt_bom.Rows[0]["productptypename"].ToString();
                                    resModel.bomproductdata.bomversion = dt_bom.Rows[0]["bomversion"].ToString();
                                    resModel.bomproductdata.qty = dt_bom.Rows[0]["qty"].ToString();
                                    resModel.bomproductdata.createtime = dt_bom.Rows[0]["createtime"].ToString();
                                    resModel.bomproductdata.comment = dt_bom.Rows[0]["Comment"].ToString();
                                }
                                // This variant selects fewer flag columns than the standard
                                // BomLevel query. costmode, useserial and strictserial stay unset
                                // on the items, and area is selected but not copied.
                                string sql_bomdetail = @"select bomd.BomID,ShowOrder as sortnum,1 as bomlevel,bomd.PID as erppid,P.PTypeID,P.PTypeCode,P.PTypeName,P.Name,P.NamePy,P.Standard,P.Type,P.Area,P.ItemTypeID,CAST(p.usebatch AS VARCHAR(1)) as usebatch,pu.UnitID as baseunitid,Pu.ErpUID as baseerpuid,
                                                            bomd.Qty as baseqty,bomd.Qty/bom.Qty as perbaseqty,bomd.Remarks as comment
                                                            from Bas_BomDetail  bomd
                                                            INNER JOIN Bas_BomIndex bom ON bomd.BomID=bom.BomID
                                                            INNER JOIN Aps_Bas_PType P ON bomd.PID=P.ErpPID
                                                            INNER JOIN Aps_Bas_PTypeUnit pu ON P.PTypeID =pu.PTypeID AND pu.IsDefault=1 and pu.isStop=0
                                                            where bomd.BomID =@bomid";
                                var dt_bomdetail = db.QueryDataTable(sql_bomdetail,
                                    new
                                    {
                                        bomid = resModel.bomproductdata.bomid
                                    },
                                    null, null, CommandType.Text);
                                if (dt_bomdetail.Rows.Count > 0)
                                {
                                    List<GetPTypeErpBomData_bomdetail> datalist = new List<GetPTypeErpBomData_bomdetail>();
                                    foreach (DataRow row in dt_bomdetail.Rows)
                                    {
                                        GetPTypeErpBomData_bomdetail detail = new GetPTypeErpBomData_bomdetail();
                                        detail.bomid = row["bomid"].ToString();
                                        detail.sortnum = row["sortnum"].ToString();
                                        detail.bomlevel = row["bomlevel"].ToString();
                                        detail.erppid = row["erppid"].ToString();
                                        detail.ptypeid = row["ptypeid"].ToString();
                                        detail.ptypecode = row["ptypecode"].ToString();
                                        detail.ptypename = row["ptypename"].ToString();
                                        detail.name = row["name"].ToString();
                                        detail.namepy = row["namepy"].ToString();
                                        detail.standard = row["standard"].ToString();
                                        detail.type = row["type"].ToString();
                                        detail.itemtypeid = row["itemtypeid"].ToString();
                                        detail.usebatch = row["usebatch"].ToString();
                                        detail.baseunitid = row["baseunitid"].ToString();
                                        detail.baseerpuid = row["baseerpuid"].ToString();
                                        detail.baseqty = row["baseqty"].ToString();
                                        detail.perbaseqty = row["perbaseqty"].ToString();
                                        detail.comment = row["comment"].ToString();
                                        datalist.Add(detail);
                                    }
                                    resModel.bomdetaillist = datalist;
                                }
                            }
                            // Type "2" reads the BOM stored for this order line. Any other BOMType
                            // value fills nothing, and the request still ends with SUCCESS and an
                            // empty model.
                            if (bomtype == "2")
                            {
                                string wherestr = string.Empty;
                                string wherestr2 = string.Empty;
                                if (!string.IsNullOrEmpty(reqModel.erppid))
                                {
                                    wherestr = wherestr + " and ob.PID = @erppid ";
                                }
                                // Always restricts the order BOM to OrderBillType 300, whatever
                                // other filters are given.
                                wherestr = wherestr + " and bom.OrderBillType = 300";
                                if (!string.IsNullOrEmpty(reqModel.sourcebillid))
                                {
                                    wherestr = wherestr + " and bom.OrderBillNumberID = @sourcebillid";
                                }
                                if (!string.IsNullOrEmpty(reqModel.sourcedetailid))
                                {
                                    // Always appended in this branch, since an empty
                                    // sourcedetailid was already routed to the standard path.
                                    wherestr = wherestr + " and bom.OrderBillID = @sourcedetailid";
                                }


                                // Header filters are copied into the detail filter whatever
                                // bomleveltype is. "BomLevel" keeps level-1 rows only.
                                // "LastLevel" keeps every row whose level is not 0, so it covers
                                // all non-root levels, not just leaves. Any other value adds no
                                // level filter.
                                if (!string.IsNullOrEmpty(reqModel.bomleveltype))
                                {
                                    if (reqModel.bomleveltype == "BomLevel")
                                    {
                                        wherestr2 = wherestr2 + " and bomd.Level = 1";
                                    }
                                    if (reqModel.bomleveltype == "LastLevel")
                                    {
                                        wherestr2 = wherestr2 + " and bomd.Level <> 0";
                                    }
                                }
                                // The detail filter is the level condition followed by the header
                                // conditions. Both queries use the aliases bom and ob, so the same
                                // fragments are valid in each.
                                wherestr2 = wherestr2 + wherestr;


                                // There is no TOP or ORDER BY here, and only the first returned
                                // row is used for the header. Quantity and comment come from the
                                // order line (ob), not from the BOM index.
                                string sql_bom = @"SELECT  bom.bomid,bom.BomCode,bom.BomName,ob.PID as producterppid,P.PTypeID as productptypeid,P.PTypeName as productptypename,bom.bomversion,ob.qty,bom.CreateDate as createtime,ob.Remarks as comment  
                                                            FROM Bas_OrderBomIndex bom
                                                            INNER JOIN Bill_OrderBill ob ON bom.OrderBillNumberID=ob.BillNumberID and bom.OrderBillID=ob.ID
                                                            INNER JOIN Aps_Bas_PType P ON ob.PID=P.ErpPID
                                                            WHERE 1=1 and bom.IfAudit=1" + wherestr;
                                // Each @ name that appears in the built SQL has a matching
                                // property here, so whatever filters were appended can be bound.
                                var dt_bom = db.QueryDataTable(sql_bom, new { erppid = reqModel.erppid, sourcebilltype = reqModel.sourcebilltype, sourcebillid = reqModel.sourcebillid, sourcedetailid = reqModel.sourcedetailid }, null, null, CommandType.Text);
                                if (dt_bom.Rows.Count > 0)
                                {
                                    resModel.bomproductdata.bomsource = "OrderBom";
                                    resModel.bomproductdata.bomid = dt_bom.Rows[0]["bomid"].ToString();
                                    resModel.bomproductdata.bomcode = dt_bom.Rows[0]["bomcode"].ToString();
                                    resModel.bomproductdata.bomname = dt_bom.Rows[0]["bomname"].ToString();
                                    resModel.bomproductdata.producterppid = dt_bom.Rows[0]["producterppid"].ToString();
                                    resModel.bomproductdata.productptypeid = dt_bom.Rows[0]["productptypeid"].ToString();
                                    resModel.bomproductdata.productptypename = dt_bom.Rows[0]["productptypename"].ToString();
                                    resModel.bomproductdata.bomversion = dt_bom.Rows[0]["bomversion"].ToString();
                                    resModel.bomproductdata.qty = dt_bom.Rows[0]["qty"].ToString();
                                    resModel.bomproductdata.createtime = dt_bom.Rows[0]["createtime"].ToString();
                                    resModel.bomproductdata.comment = dt_bom.Rows[0]["comment"].ToString();
                                }
                                else
                                {
                                    // If no audited order BOM matches, the detail query never
                                    // runs, and the caller gets ERROR with an empty model.
                                    throw new Exception("未找到对应订单BOM数据,可能是订单BOM未审核;或者 传入的商品erppid 和sourcedetailid 可能不匹配");
                                }

                                // sortnum is DetailID minus one, so DetailID 1 gives 0, and
                                // bomlevel is the stored Level instead of a constant. perbaseqty
                                // divides by the order line quantity: order Qty 4 and detail Qty
                                // 12 give 3. The inner join on bomd.PID removes the empty rows the
                                // LEFT JOIN would keep for a BOM without details. The unit join
                                // checks IsDefault only, not isStop.
                                string sql_bomdetail = @"SELECT bom.bomid,(bomd.DetailID-1) as sortnum,bomd.Level as bomlevel,bomd.PID as erppid,P.PTypeID,P.PTypeCode,P.PTypeName,P.Name,P.NamePy,P.Standard,P.Type,P.Area,P.ItemTypeID,CAST(p.usebatch AS VARCHAR(1)) as usebatch,pu.UnitID as baseunitid,Pu.ErpUID as baseerpuid,
                                                            bomd.Qty as baseqty, bomd.Qty/ob.Qty as perbaseqty,bomd.Remark AS comment
                                                            FROM Bas_OrderBomIndex bom
                                                            LEFT JOIN Bas_OrderBomDetail bomd ON bom.BomID=bomd.BomID
                                                            INNER JOIN Bill_OrderBill ob ON bom.OrderBillNumberID=ob.BillNumberID and bom.OrderBillID=ob.ID
                                                            INNER JOIN Aps_Bas_PType P ON bomd.PID=P.ErpPID
                                                            INNER JOIN Aps_Bas_PTypeUnit pu ON P.PTypeID =pu.PTypeID AND pu.IsDefault=1
                                                            WHERE 1=1 " + wherestr2;
                                // This uses the same filters as the header but returns detail rows
                                // for every matching order BOM. If several headers match, the list
                                // can mix their components while bomproductdata shows just the
                                // first.
                                var dt_bomdetail = db.QueryDataTable(sql_bomdetail,
                                    new
                                    {
                                        erppid = reqModel.erppid,
                                        sourcebilltype = reqModel.sourcebilltype,
                                        sourcebillid = reqModel.sourcebillid,
                                        sourcedetailid = reqModel.sourcedetailid
                                    }, null, null, CommandType.Text);
                                if (dt_bomdetail.Rows.Count > 0)
                                {
                                    List<GetPTypeErpBomData_bomdetail> datalist = new List<GetPTypeErpBomData_bomdetail>();
                                    // Unlike the BOMType "1" loop, area is copied here; costmode,
                                    // useserial and strictserial stay unset.
                                    foreach (DataRow row in dt_bomdetail.Rows)
                                    {
                                        GetPTypeErpBomData_bomdetail detail = new GetPTypeErpBomData_bomdetail();
                                        detail.bomid = row["bomid"].ToString();
                                        detail.sortnum = row["sortnum"].ToString();
                                        detail.bomlevel = row["bomlevel"].ToString();
                                        detail.erppid = row["erppid"].ToString();
                                        detail.ptypeid = row["ptypeid"].ToString();
                                        detail.ptypecode = row["ptypecode"].ToString();
                                        detail.ptypename = row["ptypename"].ToString();
                                        detail.name = row["name"].ToString();
                                        detail.namepy = row["namepy"].ToString();
                                        detail.standard = row["standard"].ToString();
                                        detail.type = row["type"].ToString();
                                        detail.area = row["area"].ToString();
                                        detail.itemtypeid = row["itemtypeid"].ToString();
                                        detail.usebatch = row["usebatch"].ToString();
                                        detail.baseunitid = row["baseunitid"].ToString();
                                        detail.baseerpuid = row["baseerpuid"].ToString();
                                        detail.baseqty = row["baseqty"].ToString();
                                        detail.perbaseqty = row["perbaseqty"].ToString();
                                        detail.comment = row["comment"].ToString();
                                        datalist.Add(detail);
                                    }
                                    resModel.bomdetaillist = datalist;
                                }
                            }
                        }
                        else
                        {
                            // Raised when no order line has this ID. The catch below reports it as
                            // ERROR.
                            throw new Exception("未找到对应订单数据,请检查传入的sourcedetailid");
                        }

                    }
                }
                // SUCCESS is also returned when no branch filled anything, for example a
                // sourcebilltype other than SaleOrder with a sourcedetailid given.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", resModel);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace or the request.
                LoggerExtension.Error(Logger, "指尖工厂接口：GetPTypeErpBomData ,错误内容:" + ex.Message);
                // The response model goes back even on error, so it may carry a header filled
                // before a later query failed.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", resModel);
            }
        }

        /// <summary>
        /// 获取产品对应BOM清单末级子件
        /// </summary>
        /// <param name="db">数据库链接</param>
        /// <param name="erppid">产品pid编码</param>
        /// <returns></returns>
        public static List<GetPTypeErpBomData_bomdetail> GetPTypeErpBomDataLastLevel(IDbContext db, string erppid)
        {
            // Each call builds its own list. The caller reads an empty result as "this part has no
            // BOM", which makes it a leaf.
            var datalist = new List<GetPTypeErpBomData_bomdetail>();
            // Picks the same BOM as the header query above: audited, highest BomID. Here the PID
            // filter is always applied, because each call looks at exactly one part.
            string sql_bom = @"select TOP 1 bom.bomid from Bas_BomIndex bom
                                                INNER JOIN Aps_Bas_PType P ON bom.PID=P.ErpPID
                                                WHERE 1=1 and bom.IfAudit=1  and bom.PID = @erppid   
                                                Order BY bom.BomID desc;";
            // A null or empty bomid skips all detail work, and the method returns the empty list.
            string bomid = db.QuerySingle<string>(sql_bom, new { erppid = erppid });

            if (!string.IsNullOrEmpty(bomid))
            {
                // The same child query as the standard BomLevel path, without the flag columns, so
                // usebatch and the other flags stay unset. bomlevel is hard-coded to 1, so items
                // from deeper levels also report 1.
                string sql_bomdetail = @"select bomd.BomID,ShowOrder as sortnum,1 as bomlevel,bomd.PID as erppid,P.PTypeID,P.PTypeCode,P.PTypeName,P.Name,P.NamePy,P.Standard,P.Type,P.Area,P.ItemTypeID,pu.UnitID as baseunitid,Pu.ErpUID as baseerpuid,
                                                            bomd.Qty as baseqty,bomd.Qty/bom.Qty as perbaseqty,bomd.Remarks as comment
                                                            from Bas_BomDetail  bomd
                                                            INNER JOIN Bas_BomIndex bom ON bomd.BomID=bom.BomID
                                                            INNER JOIN Aps_Bas_PType P ON bomd.PID=P.ErpPID
                                                            INNER JOIN Aps_Bas_PTypeUnit pu ON P.PTypeID =pu.PTypeID AND pu.IsDefault=1 and pu.isStop=0
                                                            where bomd.BomID =@bomid";
                var dt_bomdetail = db.QueryDataTable(sql_bomdetail, new { bomid = bomid }, null, null, CommandType.Text);
                if (dt_bomdetail.Rows.Count > 0)
                {
                    // This is a depth-first walk. Take product A with children B and C, where B
                    // has its own BOM with D and E, and C has none. The result is D and E (bomid
                    // of B's BOM) followed by C (bomid of A's BOM).
                    foreach (DataRow row in dt_bomdetail.Rows)
                    {
                        string tmpERPPID = row["erppid"].ToString();
                        // Every child costs at least one more header query, and children that have
                        // their own BOM add further queries, so deep or wide trees mean many round
                        // trips on the same context.
                        var alist = GetPTypeErpBomDataLastLevel(db, tmpERPPID);
                        // A child whose own BOM returns no rows after the inner joins also yields
                        // an empty list here, so it is kept as a leaf, just like a part with no
                        // BOM.
                        if (alist.Count == 0)
                        {
                            GetPTypeErpBomData_bomdetail detail = new GetPTypeErpBomData_bomdetail();
                            detail.bomid = row["bomid"].ToString();
                            detail.sortnum = row["sortnum"].ToString();
                            detail.bomlevel = row["bomlevel"].ToString();
                            detail.erppid = row["erppid"].ToString();
                            detail.ptypeid = row["ptypeid"].ToString();
                            detail.ptypecode = row["ptypecode"].ToString();
                            detail.ptypename = row["ptypename"].ToString();
                            detail.name = row["name"].ToString();
                            detail.namepy = row["namepy"].ToString();
                            detail.standard = row["standard"].ToString();
                            detail.type = row["type"].ToString();
                            detail.area = row["area"].ToString();
                            detail.itemtypeid = row["itemtypeid"].ToString();
                            detail.baseunitid = row["baseunitid"].ToString();
                            detail.baseerpuid = row["baseerpuid"].ToString();
                            detail.baseqty = row["baseqty"].ToString();
                            detail.perbaseqty = row["perbaseqty"].ToString();
                            detail.comment = row["comment"].ToString();
                            datalist.Add(detail);
                        }
                        else
                        {
                            // Leaves from the sub-BOM are appended as returned, with the
                            // quantities from their own BOM. Nothing merges duplicates, so a part
                            // reached through two branches appears twice.
                            foreach (var item in alist)
                            {
                                datalist.Add(item);
                            }
                        }

                    }
                }
            }
            // The order follows the database's row order at each level, because the child query
            // has no ORDER BY.
            return datalist;
        }
        #endregion


    }
}
