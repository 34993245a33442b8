/*
 * Three read-only endpoints look up user-defined field values for a bill in the database named by
 * the request. Each one parses `Param` as JSON into its request model and opens a database context
 * for `dbname`. Each returns an `ExecuteResult` that carries a result model.
 * `GetWorkOrderCallBillAssociationUserDefinedData` first reads association settings for a bill
 * type, then runs one query per setting against that bill's head, head user-defined or detail
 * user-defined table. `GetBillBodyUserDefinedList` reads one detail row and maps each displayed
 * user-defined column definition to its `ud<ShowOrder>` column. `GetPTypeItemList` lists the items
 * of a product's item type. Any exception is logged and returned as an ERROR result instead of
 * being thrown.
 */
using Carpa;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Grasp;
using TelriDor.MiniAppService.Dto.Output.Grasp;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.Grasp
{
    public partial class GraspApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Builds one entry per association setting row, in the order the settings query returns
        /// them. Only `SaleOrder`, `SaleBill` and `ManufactureTaskBill` produce entries; any other
        /// `billtype` falls through all branches and returns SUCCESS with an empty list.
        /// </summary>
        public ExecuteResult GetWorkOrderCallBillAssociationUserDefinedData()
        {
            // Created before the try block so that the catch handler can also return it.
            GetBillBodyUserDefinedListResModel result = new GetBillBodyUserDefinedListResModel();
            List<GetBillBodyUserDefinedList_usedefined> usedefinedlist = new List<GetBillBodyUserDefinedList_usedefined>();
            try
            {
                GetBillBodyUserDefinedListReqModel reqModel = JsonConvert.DeserializeObject<GetBillBodyUserDefinedListReqModel>(Param.ToString());
                global::System.Data.DataTable dtuserdefinedset = new global::System.Data.DataTable();
                // The EXISTS clause keeps only setting rows whose object and field location match
                // a row of `WorkUserDefinedAssociationView` and whose field ID equals that row's
                // `value` column.
                var sql = @"SELECT * FROM dbo.Aps_Sys_UserDefinedConfig_WorkOrder suw WHERE AssociationObject = @type  AND EXISTS (select 1 from WorkUserDefinedAssociationView where suw.AssociationObject=AssociationObject and  suw.AssociationBillFieldLocation=AssociationBillFieldLocation and suw.AssociationBillFieldID=value)";
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(reqModel.dbname)))
                {
                    dtuserdefinedset = dbContext.QueryDataTable(sql, new { type = reqModel.billtype });
                    // With no matching settings, no per-field queries run and the list stays
                    // empty.
                    if (dtuserdefinedset.Rows.Count > 0)
                    {
                        string sql2 = "";
                        string res = "";
                        if (reqModel.billtype == "SaleOrder")//对应管家婆销售订单
                        {
                            for (int i = 0; i < dtuserdefinedset.Rows.Count; i++)
                            {
                                // `AssociationBillFieldLocation` picks the table: `HeadOther`
                                // reads the bill head, `HeadUserDefined` reads its head
                                // user-defined table, and `BodyUserDefined` reads one detail row
                                // chosen by `detailid`.
                                if (dtuserdefinedset.Rows[i]["AssociationBillFieldLocation"].ToString() == "HeadOther")
                                {
                                    // The named foreign-key fields return the linked record's
                                    // `FullName` through a join instead of the raw ID. `BillDate`
                                    // is formatted with `CONVERT` style 23, which gives
                                    // yyyy-mm-dd.
                                    switch (dtuserdefinedset.Rows[i]["AssociationBillFieldID"].ToString())
                                    {
                                        case "DealBID":
                                            sql2 = "SELECT b.FullName FROM Bill_OrderIndex oi INNER JOIN Bas_BType b ON oi.DealBID = b.BID WHERE oi.BillNumberId = @id"; break;
                                        case "DID":
                                            sql2 = "SELECT d.FullName FROM Bill_OrderIndex oi INNER JOIN Bas_Department d ON oi.DID = d.DID WHERE oi.BillNumberId = @id"; break;
                                        case "KID":
                                            sql2 = "SELECT s.FullName FROM Bill_OrderIndex oi INNER JOIN Bas_Stock s ON oi.KID = s.KID WHERE oi.BillNumberId = @id"; break;
                                        case "EID":
                                            sql2 = "SELECT e.FullName FROM Bill_OrderIndex oi INNER JOIN Bas_Employee e ON oi.EID = e.EID WHERE oi.BillNumberId = @id"; break;
                                        case "BillDate":
                                            sql2 = "SELECT CONVERT(varchar(10), BillDate, 23) FROM Bill_OrderIndex WHERE BillNumberId = @id"; break;
                                        default:
                                            // Any other head field ID is read as a column of the
                                            // head table. Column names cannot be passed as SQL
                                            // parameters, so the ID is bracket-quoted and
                                            // concatenated into the query.
                                            sql2 = "SELECT " + QuoteColumnName(dtuserdefinedset.Rows[i]["AssociationBillFieldID"].ToString()) + " FROM Bill_OrderIndex WHERE BillNumberId = @id"; break;
                                    }
                                }
                                else if (dtuserdefinedset.Rows[i]["AssociationBillFieldLocation"].ToString() == "HeadUserDefined")
                                {
                                    // This query uses only `@id`; the head user-defined table has
                                    // one row per bill, so `detailid` is not needed here.
                                    sql2 = "SELECT " + QuoteColumnName(dtuserdefinedset.Rows[i]["AssociationBillFieldID"].ToString()) + " FROM Bill_OrderIndex_UserDefine WHERE BillNumberID = @id";
                                }
                                else if (dtuserdefinedset.Rows[i]["AssociationBillFieldLocation"].ToString() == "BodyUserDefined")
                                {
                                    //注意订单表身字段自定义：管家婆设计的是ORM3.1，表  Bill_OrderBill_UserDefine 
                                    //因此Bill_OrderBill_Entity BID字段重复弄成了ORM4.0 ，只能用ID
                                    sql2 = "SELECT " + QuoteColumnName(dtuserdefinedset.Rows[i]["AssociationBillFieldID"].ToString()) + " FROM Bill_OrderBill_UserDefine WHERE BillNumberID = @id AND ID = @detailid";
                                }
                                // Runs the query for this setting and keeps its single value. The
                                // same anonymous object supplies both `@id` and `@detailid`,
                                // including for queries that reference only `@id`.
                                res = dbContext.QueryFirstOrDefault<string>(sql2, new { id = reqModel.billid, detailid = reqModel.detailid });
                                // The type is fixed to `association`, whereas
                                // `GetBillBodyUserDefinedList` reports the column's data type
                                // name.
                                usedefinedlist.Add(new GetBillBodyUserDefinedList_usedefined()
                                {
                                    userdefinedid = dtuserdefinedset.Rows[i]["UserDefinedID"].ToString(),
                                    userdefinedtype = "association",
                                    userdefinedvalue = res
                                });
                            }
                        }
                        else if (reqModel.billtype == "SaleBill")//对应管家婆销售出库单
                        {
                            // Follows the same pattern against the `Bill_SaleIndex` tables. Here
                            // the stock field is `KOutID`, joined to `Bas_Stock.KID`, so a `KID`
                            // field ID goes to the default column read.
                            for (int i = 0; i < dtuserdefinedset.Rows.Count; i++)
                            {
                                if (dtuserdefinedset.Rows[i]["AssociationBillFieldLocation"].ToString() == "HeadOther")
                                {
                                    switch (dtuserdefinedset.Rows[i]["AssociationBillFieldID"].ToString())
                                    {
                                        case "DealBID":
                                            sql2 = "SELECT b.FullName FROM Bill_SaleIndex oi INNER JOIN Bas_BType b ON oi.DealBID = b.BID WHERE oi.BillNumberId = @id"; break;
                                        case "DID":
                                            sql2 = "SELECT d.FullName FROM Bill_SaleIndex oi INNER JOIN Bas_Department d ON oi.DID = d.DID WHERE oi.BillNumberId = @id"; break;
                                        case "KOutID":
                                            sql2 = "SELECT s.FullName FROM Bill_SaleIndex oi INNER JOIN Bas_Stock s ON oi.KOutID = s.KID WHERE oi.BillNumberId = @id"; break;
                                        case "EID":
                                            sql2 = "SELECT e.FullName FROM Bill_SaleIndex oi INNER JOIN Bas_Employee e ON oi.EID = e.EID WHERE oi.BillNumberId = @id"; break;
                                        case "BillDate":
                                            sql2 = "SELECT CONVERT(varchar(10), BillDate, 23) FROM Bill_SaleIndex WHERE BillNumberId = @id"; break;
                                        default:
                                            sql2 = "SELECT " + QuoteColumnName(dtuserdefinedset.Rows[i]["AssociationBillFieldID"].ToString()) + " FROM Bill_SaleIndex WHERE BillNumberId = @id"; break;
                                    }
                                }
                                else if (dtuserdefinedset.Rows[i]["AssociationBillFieldLocation"].ToString() == "HeadUserDefined")
                                {
                                    sql2 = "SELECT " + QuoteColumnName(dtuserdefinedset.Rows[i]["AssociationBillFieldID"].ToString()) + " FROM Bill_SaleIndex_UserDefine WHERE BillNumberID = @id";
                                }
                                else if (dtuserdefinedset.Rows[i]["AssociationBillFieldLocation"].ToString() == "BodyUserDefined")
                                {
                                    // Detail values for sale bills come from
                                    // `Bill_SaleBill_UserDefine`, again matched by both bill
                                    // number and detail `ID`.
                                    sql2 = "SELECT " + QuoteColumnName(dtuserdefinedset.Rows[i]["AssociationBillFieldID"].ToString()) + " FROM Bill_SaleBill_UserDefine WHERE BillNumberID = @id AND ID = @detailid";
                                }
                                res = dbContext.QueryFirstOrDefault<string>(sql2, new { id = reqModel.billid, detailid = reqModel.detailid });
                                usedefinedlist.Add(new GetBillBodyUserDefinedList_usedefined()
                                {
                                    userdefinedid = dtuserdefinedset.Rows[i]["UserDefinedID"].ToString(),
                                    userdefinedtype = "association",
                                    userdefinedvalue = res
                                });
                            }
                        }
                        else if (reqModel.billtype == "ManufactureTaskBill")//对应管家婆生产任务单
                        {
                            // For manufacturing task bills the head is `Bill_SelfMadeOrderIndex`.
                            // `WID` resolves to a workshop name, and there are no `DealBID` or
                            // stock cases, so those IDs get a direct column read.
                            for (int i = 0; i < dtuserdefinedset.Rows.Count; i++)
                            {
                                if (dtuserdefinedset.Rows[i]["AssociationBillFieldLocation"].ToString() == "HeadOther")
                                {
                                    switch (dtuserdefinedset.Rows[i]["AssociationBillFieldID"].ToString())
                                    {
                                        case "WID":
                                            sql2 = "SELECT w.FullName FROM Bill_SelfMadeOrderIndex oi INNER JOIN dbo.Bas_Workshop w ON oi.WID = w.WID WHERE BillNumberID = @id"; break;
                                        case "DID":
                                            sql2 = "SELECT d.FullName FROM Bill_SelfMadeOrderIndex oi INNER JOIN Bas_Department d ON oi.DID = d.DID WHERE oi.BillNumberId = @id"; break;
                                        case "EID":
                                            sql2 = "SELECT e.FullName FROM Bill_SelfMadeOrderIndex oi INNER JOIN Bas_Employee e ON oi.EID = e.EID WHERE oi.BillNumberId = @id"; break;
                                        case "BillDate":
                                            sql2 = "SELECT CONVERT(varchar(10), BillDate, 23) FROM Bill_SelfMadeOrderIndex WHERE BillNumberId = @id"; break;
                                        default:
                                            sql2 = "SELECT " + QuoteColumnName(dtuserdefinedset.Rows[i]["AssociationBillFieldID"].ToString()) + " FROM Bill_SelfMadeOrderIndex WHERE BillNumberId = @id"; break;
                                    }
                                }
                                else if (dtuserdefinedset.Rows[i]["AssociationBillFieldLocation"].ToString() == "HeadUserDefined")
                                {
                                    sql2 = "SELECT " + QuoteColumnName(dtuserdefinedset.Rows[i]["AssociationBillFieldID"].ToString()) + " FROM Bill_SelfMadeOrderIndex_UserDefine WHERE BillNumberID = @id";
                                }
                                else if (dtuserdefinedset.Rows[i]["AssociationBillFieldLocation"].ToString() == "BodyUserDefined")
                                {
                                    //注意，管家婆生产任务单的明细表是Bill_SelfMadeTaskBill_UserDefine 。不是dbo.Bill_SelfMadeBill_Entity
                                    sql2 = "SELECT " + QuoteColumnName(dtuserdefinedset.Rows[i]["AssociationBillFieldID"].ToString()) + " FROM Bill_SelfMadeTaskBill_UserDefine WHERE BillNumberID = @id AND ID = @detailid";
                                }
                                res = dbContext.QueryFirstOrDefault<string>(sql2, new { id = reqModel.billid, detailid = reqModel.detailid });
                                usedefinedlist.Add(new GetBillBodyUserDefinedList_usedefined()
                                {
                                    userdefinedid = dtuserdefinedset.Rows[i]["UserDefinedID"].ToString(),
                                    userdefinedtype = "association",
                                    userdefinedvalue = res
                                });
                            }
                        }
                    }
                }
                // Reached for every bill type that raised no exception, including unsupported
                // ones, which leaves the list empty.
                result.usedefinedlist = usedefinedlist;
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", result);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The caller receives the same message with
                // an ERROR code and whatever `result` holds at that point.
                Logger.Error("指尖工厂接口：GetPTypeErpBomData ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", result);
            }
        }

        /// <summary>
        /// Turns a field ID into one bracketed SQL Server identifier. Doubling every `]` keeps the
        /// name from closing the bracket early; for example, `a]b` becomes `[a]]b]`. A null name
        /// throws, and the caller's catch turns that into an ERROR result.
        /// </summary>
        private static string QuoteColumnName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// 获取单据表身自定义字段
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetBillBodyUserDefinedList()
        {
            // The list is assigned to `result` only when both the detail row and the column
            // definitions exist, so the early SUCCESS returns carry a null `usedefinedlist`.
            GetBillBodyUserDefinedListResModel result = new GetBillBodyUserDefinedListResModel();
            List<GetBillBodyUserDefinedList_usedefined> usedefinedlist = new List<GetBillBodyUserDefinedList_usedefined>();
            try
            {
                GetBillBodyUserDefinedListReqModel reqModel = JsonConvert.DeserializeObject<GetBillBodyUserDefinedListReqModel>(Param.ToString());
                string sql = string.Empty;

                //根据单据类型判断用途等标识
                string btype = string.Empty;
                string billdetailname = string.Empty;
                // `btype` is the `BillType` code used to find the column configuration module, and
                // `billdetailname` is the detail user-defined table. `billdetailname` is
                // concatenated into SQL, so it must come only from these fixed literals.
                if (reqModel.billtype == "SaleOrder")//销售订单
                {
                    btype = "300";
                    billdetailname = "Bill_OrderBill_UserDefine";
                }
                else if (reqModel.billtype == "ManufactureTaskBill") //生产任务单
                {
                    btype = "701";
                    billdetailname = "Bill_SelfMadeTaskBill_UserDefine";
                }
                else
                {
                    // `SaleBill` is not accepted here, although the association method above
                    // supports it.
                    return new ExecuteResult(ResCodeEnum.ERROR, "单据类型错误,必须传入指定类型的单据类型：SaleOrder ，ManufactureTaskBill", "", result);
                }

                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(reqModel.dbname)))
                {
                    //查询出管家婆表身指定的自定义字段
                    sql = @"select * from " + billdetailname + " WHERE BillNumberID=@billid and ID=@detailid";
                    // Reads the single detail row identified by bill number and detail `ID`; only
                    // `Rows[0]` is used below.
                    global::System.Data.DataTable dtuserdefinedset = dbContext.QueryDataTable(sql, new { billid = reqModel.billid, detailid = reqModel.detailid });
                    // A missing detail row is not an error: SUCCESS is returned with no list.
                    if (dtuserdefinedset.Rows.Count > 0)
                    {
                        // `DetailPart=1` limits the definitions to body (detail) fields, and
                        // `IsDisplay=1` drops hidden ones. `ShowOrder` links each definition to
                        // its `ud` column.
                        var sql2 = @"SELECT  A.DefaultName,A.ShowOrder,B.DataTypeEngName from Sys_Column_UserDefine A
                                            INNER JOIN Sys_Column_UserDefine_DataType B ON A.DataTypeID=B.DataTypeID
                                            WHERE  A.ConfigModuleID IN (SELECT ConfigModuleID FROM Sys_Column_ConfigMoudle WHERE BillType=@BillType)
                                            AND A.DetailPart=1 AND A.IsDisplay=1";
                        global::System.Data.DataTable dtuserdefined = dbContext.QueryDataTable(sql2, new { BillType = btype });
                        if (dtuserdefined.Rows.Count > 0)
                        {
                            foreach (global::System.Data.DataRow dr in dtuserdefined.Rows)
                            {
                                GetBillBodyUserDefinedList_usedefined itemdata = new GetBillBodyUserDefinedList_usedefined();
                                // `DataRow` column lookup falls back to a case-insensitive match,
                                // so the lowercase `showorder` finds the `ShowOrder` column.
                                string showorder = dr["showorder"].ToString();
                                string showorderdbname = "ud" + showorder;
                                // For example, `ShowOrder` 3 reads column `ud3` and reports ID
                                // `UserDefined03`, while 12 reads `ud12` and reports
                                // `UserDefined12`. `PadLeft` pads to at most two characters.
                                itemdata.userdefinedid = "UserDefined" + showorder.PadLeft(2, '0');
                                itemdata.userdefinedtype = dr["datatypeengname"].ToString().ToLower();
                                // If the detail table has no `ud<ShowOrder>` column, the indexer
                                // throws and the whole call returns ERROR.
                                itemdata.userdefinedvalue = dtuserdefinedset.Rows[0][showorderdbname].ToString();
                                usedefinedlist.Add(itemdata);
                            }
                            result.usedefinedlist = usedefinedlist;
                        }
                        else
                        {
                            // The detail row exists but no displayed body fields are configured.
                            // This still counts as SUCCESS, with an explanatory message and no
                            // list.
                            return new ExecuteResult(ResCodeEnum.SUCCESS, "管家婆自定义字段设置未设置字段", "", result);
                        }
                    }
                    else
                    {
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", result);
                    }
                }

                // Reached after the list has been filled from the column definitions.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", result);
            }
            catch (Exception ex)
            {
                Logger.Error("指尖工厂接口：GetPTypeErpBomData ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", result);
            }
        }

        /// <summary>
        /// 获取物料对照信息
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetPTypeItemList()
        {
            // Returns every item belonging to the item type of the product given by `erppid`.
            GetPTypeItemListResModel result = new GetPTypeItemListResModel();
            try
            {
                GetPTypeItemListReqModel reqModel = JsonConvert.DeserializeObject<GetPTypeItemListReqModel>(Param.ToString());
                // The joins go product → its item type → all items of that type, so a product
                // whose item type has no matching rows yields an empty list. Every `я` character
                // in an item's `FullName` is replaced with a space before it is returned.
                string sql = @" SELECT bpi.ItemID AS itemid,REPLACE( bpi.FullName ,'я', ' ')AS itemname ,bpi.ItemTypeID AS itemtypeid,bpt.FullName AS itemtypename,bpi.IsCombined FROM Bas_PType bp
									        INNER JOIN Bas_PType_ItemType bpt ON bp.ItemTypeid=bpt.ItemTypeID
									        INNER JOIN Bas_PType_Item bpi ON bpt.ItemTypeID=bpi.ItemTypeID
									        WHERE bp.PID=@erppid";
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(reqModel.dbname)))
                {
                    // `ToList` reads all rows while the context is still open, before the `using`
                    // block disposes it.
                    result.itemdatalist = dbContext.Query<GetPTypeItemList_itemdata>(sql, new { erppid = reqModel.erppid }).ToList();
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", result);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; `result` is returned with its item list
                // still unset when the failure happens before the query completes.
                Logger.Error("指尖工厂接口：GetPTypeErpBomData ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", result);
            }
        }
    }
}
