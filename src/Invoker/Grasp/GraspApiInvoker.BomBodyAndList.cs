/*
 * Serves two read-only BOM queries. Each method deserializes the JSON in Param into a request
 * model, opens a database context for the connection named by model.dbname, and returns an
 * ExecuteResult. GetBOMBody resolves a single BOM (or, for the last level, a product) and maps its
 * component rows into GetBOMBody_basedata items. GetBOMList builds a paged SQL statement from the
 * query mode, search, sort and page fields, and returns audited BOM headers joined with product,
 * BOM type and item data. Every exception in either method is logged with the method name and
 * turned into a bare ERROR result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace TelriDor.MiniAppService.Invoker.Grasp
{
    public partial class GraspApiInvoker : Basic.BasicInvoker, Basic.IBasicInvoker
    {
        /// <summary>
        /// 获取物料BOM具体组成,此接口获取的是用于BOM详细信息卡片页的数据
        /// </summary>
        /// <returns></returns>
        public Dto.ExecuteResult GetBOMBody()
        {
            try
            {
                // Param is parsed fresh on each call, so malformed JSON or a missing dbname
                // surfaces as an exception and ends in the catch block's ERROR result.
                var model = Newtonsoft.Json.JsonConvert.DeserializeObject<Dto.Input.Grasp.GetBOMBodyReqModel>(Param.ToString());
                var result = new Dto.Output.Grasp.GetBOMBodyResModel();

                List<Dto.Output.Grasp.GetBOMBody_basedata> basedata = new List<Dto.Output.Grasp.GetBOMBody_basedata>();

                using (var db = Manger.Resolve<DbConnection.IDbContextFactory>().CreateDbContext(DbConnection.ConnectionUtils.GetConnectionString(model.dbname)))
                {
                    // Any bomleveltype other than "BomLevel" or "LastLevel" skips both branches
                    // and still returns SUCCESS with the result left as constructed.
                    if (model.bomleveltype == "BomLevel")
                    {

                        string bomid = string.Empty;
                        // An unrecognised querymode leaves bomid empty, and the detail query below
                        // then runs with an empty bomid.
                        if (model.querymode == "ByBomID")
                        {
                            bomid = model.bomid;
                        }
                        else if (model.querymode == "ByPType")
                        {
                            // When several BOMs exist for the product, the one with the highest
                            // bomid is chosen.
                            bomid = db.ExecuteScalar<string>("select TOP 1 bomid from Bas_BomIndex where PID=@pid ORDER BY Bomid desc;", new { pid = model.erppid }); ;
                            if (string.IsNullOrEmpty(bomid) && model.querymode == "ByPType")
                            {
                                return new Dto.ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR, "未找到Bom", "", result);
                            }
                        }

                        // Only components with a default, non-stopped unit are returned, because
                        // the inner join on Aps_Bas_PTypeUnit drops the rest. perbaseqty is the
                        // component quantity divided by the header quantity: 6 per BOM of quantity
                        // 2 gives 3. bomlevel is fixed at 1 because only direct children are read.
                        string basedatasql = @"select bomd.BomID,ShowOrder as sortnum,1 as bomlevel,bomd.PID as erppid,P.PTypeID,P.PTypeCode,P.PTypeName,P.Name,P.NamePy,P.Standard,P.Type,P.Area,P.ItemTypeID,pu.UnitID as baseunitid,Pu.ErpUID as baseerpuid,
                                                            dbo.FN_Aps_NumberClearZero(bomd.Qty) as baseqty,dbo.FN_Aps_NumberClearZero(bomd.Qty/bom.Qty) as perbaseqty,bomd.Remarks as comment
                                                            from Bas_BomDetail  bomd
                                                            INNER JOIN Bas_BomIndex bom ON bomd.BomID=bom.BomID
                                                            INNER JOIN Aps_Bas_PType P ON bomd.PID=P.ErpPID
                                                            INNER JOIN Aps_Bas_PTypeUnit pu ON P.PTypeID =pu.PTypeID AND pu.IsDefault=1 and pu.isStop=0
                                                            where bomd.BomID =@bomid";

                        var dt = db.QueryDataTable(basedatasql, new { bomid = bomid });
                        // With no component rows, basedatalist keeps whatever the result model was
                        // constructed with, and the call still reports SUCCESS.
                        if (dt.Rows.Count > 0)
                        {
                            List<Dto.Output.Grasp.GetBOMBody_basedata> data = new List<Dto.Output.Grasp.GetBOMBody_basedata>();
                            // Each column is copied as a string through ToString, so DBNull values
                            // become empty strings rather than nulls.
                            foreach (global::System.Data.DataRow r in dt.Rows)
                            {
                                Dto.Output.Grasp.GetBOMBody_basedata detail = new Dto.Output.Grasp.GetBOMBody_basedata();
                                detail.bomid = r["bomid"].ToString();
                                detail.sortnum = r["sortnum"].ToString();
                                detail.bomlevel = r["bomlevel"].ToString();
                                detail.erppid = r["erppid"].ToString();
                                detail.ptypeid = r["ptypeid"].ToString();
                                detail.ptypecode = r["ptypecode"].ToString();
                                detail.ptypename = r["ptypename"].ToString();
                                detail.name = r["name"].ToString();
                                detail.namepy = r["namepy"].ToString();
                                detail.standard = r["standard"].ToString();
                                detail.type = r["type"].ToString();
                                detail.area = r["area"].ToString();
                                detail.itemtypeid = r["itemtypeid"].ToString();
                                detail.baseunitid = r["baseunitid"].ToString();
                                detail.baseerpuid = r["baseerpuid"].ToString();
                                detail.baseqty = r["baseqty"].ToString();
                                detail.perbaseqty = r["perbaseqty"].ToString();
                                detail.comment = r["comment"].ToString();

                                data.Add(detail);
                            }
                            result.basedatalist = data;
                        }
                    }
                    else if (model.bomleveltype == "LastLevel")
                    {
                        string erppid = string.Empty;
                        if (model.querymode == "ByBomID")
                        {
                            // The bomid is only used to look up its parent product PID, and the
                            // last-level data is always fetched by product.
                            erppid = db.ExecuteScalar<string>("select TOP 1 PID from Bas_BomIndex where bomid=@bomid ORDER BY Bomid desc;", new { bomid = model.bomid });
                            if (string.IsNullOrEmpty(erppid) && model.querymode == "ByBomID")
                            {
                                return new Dto.ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR, "未找到Bom对应的商品", "", result);
                            }
                        }
                        else if (model.querymode == "ByPType")
                        {
                            erppid = model.erppid;
                        }
                        // The rows from GetPTypeErpBomDataLastLevel are copied field by field into
                        // the same output shape that the BomLevel branch produces, so callers see
                        // one format for both modes.
                        var data = GetPTypeErpBomDataLastLevel(db, erppid);
                        result.basedatalist = data.Select(p => new Dto.Output.Grasp.GetBOMBody_basedata()
                        {
                            bomid = p.bomid,
                            sortnum = p.sortnum,
                            bomlevel = p.bomlevel,
                            erppid = p.erppid,
                            ptypeid = p.ptypeid,
                            ptypecode = p.ptypecode,
                            ptypename = p.ptypename,
                            name = p.name,
                            namepy = p.namepy,
                            standard = p.standard,
                            type = p.type,
                            area = p.area,
                            itemtypeid = p.itemtypeid,
                            baseunitid = p.baseunitid,
                            baseerpuid = p.baseerpuid,
                            baseqty = p.baseqty,
                            perbaseqty = p.perbaseqty,
                            comment = p.comment
                        }).ToList();
                    }
                }
                // SUCCESS is returned even when no rows matched. Only the two explicit lookups
                // above report "not found" as ERROR.
                return new Dto.ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.SUCCESS, "成功", "", result);
            }
            catch (Exception ex)
            {
                // Only ex.Message is logged. The caller gets an ERROR code with no message text.
                Carpa.Logger.LoggerExtension.Error(Logger, "指尖工厂接口：GetBOMBody ,错误内容:" + ex.Message);
                return new Dto.ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR);
            }
        }
        /// <summary>
        /// 获取物料BOM信息列表，包括父件母件数据
        /// </summary>
        /// <returns></returns>
        public Dto.ExecuteResult GetBOMList()
        {
            try
            {
                var model = Newtonsoft.Json.JsonConvert.DeserializeObject<Dto.Input.Grasp.GetBOMListReqModel>(Param.ToString());
                var result = new Dto.Output.Grasp.GetBOMListResModel();
                // These two products give the TOP count and the row-number floor for the page. For
                // pagesize 20 and pagenum 3 they are 60 and 40, so rows 41 to 60 are returned. A
                // non-numeric page value makes int.Parse throw, and the call ends with ERROR.
                int stepNum = int.Parse(model.pagesize) * int.Parse(model.pagenum);

                int takeNum = int.Parse(model.pagesize) * (int.Parse(model.pagenum) - 1);

                string wherestr = string.Empty;
                string ordersql = "order by ";
                string datasql = string.Empty;

                // wherestr collects clauses that each begin with AND and are appended after "WHERE
                // 1=1 and bom.IfAudit=1", so any number of filters, including none, forms valid
                // SQL.
                if (model.querymode == "ByNormal")//普通
                {
                    //搜索

                    if (!string.IsNullOrEmpty(model.searchtype) && !string.IsNullOrEmpty(model.searchvalue))
                    {
                        // Search applies only when both searchtype and searchvalue are non-empty.
                        // "Default" matches the same pattern against product name, code and short
                        // name.
                        if (model.searchtype == "Default")
                        {
                            wherestr += " AND (p.ptypename like @searchvalue OR p.ptypecode like @searchvalue OR p.name like @searchvalue )";
                        }
                        else if (Regex.IsMatch(model.searchtype, @"^\w+$"))
                        {
                            model.searchtype = "BOM." + model.searchtype;
                            wherestr += " AND " + model.searchtype + "  like @searchvalue";
                        }
                    }


                }
                else if (model.querymode == "ByBomID")//根据识别码
                {
                    // A null or empty bomids list adds no ID filter, so this mode can return every
                    // audited BOM, narrowed only by the search.
                    if (model.bomids != null && model.bomids.Count > 0)
                    {
                        wherestr += " and bom.bomid in @bomids";
                    }

                    if (!string.IsNullOrEmpty(model.searchtype) && !string.IsNullOrEmpty(model.searchvalue))
                    {
                        if (model.searchtype == "Default")
                        {
                            wherestr += " AND (p.ptypename like @searchvalue OR p.ptypecode like @searchvalue OR p.name like @searchvalue )";
                        }
                        else if (Regex.IsMatch(model.searchtype, @"^\w+$"))
                        {
                            model.searchtype = "BOM." + model.searchtype;
                            wherestr += " AND " + model.searchtype + "  like @searchvalue";
                        }
                    }
                }
                else if (model.querymode == "ByPTypeID")//根据物料
                {
                    // The ByPTypeID mode ignores searchtype and searchvalue entirely. With an
                    // empty ptypeid it applies no filter.
                    if (!string.IsNullOrEmpty(model.ptypeid))
                    {
                        wherestr += " AND p.ptypeid =@ptypeid ";
                    }
                }

                if (!string.IsNullOrEmpty(model.sortparam))
                {
                    // "Default", or anything that is not a single word, falls back to sorting by
                    // bom.bomid ascending.
                    if (model.sortparam == "Default" || !Regex.IsMatch(model.sortparam, @"^\w+$"))
                    {
                        ordersql += " bom.bomid asc";
                    }
                    else
                    {
                        // Substring checks, not equality: any word containing "name" or "type" is
                        // sent to the product table, except words starting with "bom", which stay
                        // on the BOM table.
                        if (!model.sortparam.StartsWith("bom") && (model.sortparam.Contains("ptypecode") || model.sortparam.Contains("ptypename") ||
                            model.sortparam.Contains("name") || model.sortparam.Contains("namepy")
                            || model.sortparam.Contains("standard") || model.sortparam.Contains("type") || model.sortparam.Contains("area")))
                        {
                            // For example, "ptypename" becomes "p.ptypename" while "bomname"
                            // becomes "bom.bomname".
                            model.sortparam = "p." + model.sortparam;
                        }
                        else
                        {
                            model.sortparam = "bom." + model.sortparam;
                        }
                        ordersql += model.sortparam;
                        // A sorttype other than "0" or "1" appends no direction, so SQL Server's
                        // default ascending order applies.
                        if (model.sorttype == "0")
                        {
                            ordersql += " desc";
                        }
                        else if (model.sorttype == "1")
                        {
                            ordersql += " asc";
                        }
                    }
                }
                else
                {
                    ordersql += " bom.bomid asc"; //不设置排序，默认为识别码
                }


                // ordersql is used only inside ROW_NUMBER() OVER, so it decides which rows fall in
                // the page. The outer select has no ORDER BY of its own. createtime is formatted
                // with CONVERT style 120 (yyyy-mm-dd hh:mi:ss). erpitemname has 'я' characters
                // replaced by spaces and falls back to an empty string when no item row joins.
                datasql = string.Format(@"select bomid,bomcode,bomname,bomversion,bomtypeid,bomtypename,erppid,ptypeid,erpitemid,erpitemname,ptypecode,ptypename,name,namepy,standard,type,area,ItemTypeID,CONVERT(VARCHAR(20),createtime,120) AS createtime,comment 
                                    from (
                                        select top {0} row_number() over({1}) as rownumber,
                                            bom.bomid,bom.bomcode,bom.BomName,bom.bomversion,bom.bomtypeid,bomt.fullname as bomtypename,bom.createdate as createtime,bom.comment,
                                            bom.PID as erppid,P.PTypeID as ptypeid,bom.ItemID as erpitemid,ISNULL(REPLACE( pit.fullname ,'я', ' '),'') as erpitemname,P.PTypeCode as ptypecode,P.PTypeName as ptypename,p.name,p.namepy,p.standard,p.type,p.area,p.ItemTypeID
                                            from Bas_BomIndex bom
                                            INNER JOIN Aps_Bas_PType P ON bom.PID=P.ErpPID
                                            INNER JOIN Bas_BomType bomt ON bom.bomtypeid=bomt.bomtypeid
                                            LEFT JOIN Bas_PType_Item pit ON bom.ItemID=pit.ItemID
                                            WHERE 1=1 and bom.IfAudit=1 {2}
                                    ) temp_row
                                    where rownumber>{3};", stepNum, ordersql, wherestr, takeNum);

                 
                using (var db = Manger.Resolve<DbConnection.IDbContextFactory>().CreateDbContext(DbConnection.ConnectionUtils.GetConnectionString(model.dbname)))
                {

                    // searchvalue is wrapped in % for a contains match. It is bound even when no
                    // LIKE clause was added, which is harmless because the SQL then never
                    // references it.
                    List<Dto.Output.Grasp.GetBOMList_basedata> dbresult = db.Query<Dto.Output.Grasp.GetBOMList_basedata>(datasql, new { ptypeid = model.ptypeid, bomids = model.bomids, searchvalue = "%" + model.searchvalue + "%" }).ToList();

                    // An empty page leaves basedatalist as constructed, and the result still
                    // reports SUCCESS.
                    if (dbresult.Count > 0)
                    {
                        result.basedatalist = dbresult;
                    }
                }
                
                return new Dto.ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.SUCCESS, "成功", "", result);
            }
            catch (Exception ex)
            {
                Carpa.Logger.LoggerExtension.Error(Logger, "指尖工厂接口：GetBOMList ,错误内容:" + ex.Message);
                return new Dto.ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR);
            }
        }
    }
}
