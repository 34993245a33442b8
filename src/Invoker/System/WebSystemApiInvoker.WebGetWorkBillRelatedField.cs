/*
 * Looks up, for one bill, the current values of the fields that work-order user-defined settings
 * are linked to, and returns each value keyed by its user-defined ID. The JSON request in Param
 * gives the account database name, the bill type, the bill ID and the detail ID. The method first
 * reads the matching configuration rows. It then runs one small query per row against the bill's
 * index, head user-defined or body user-defined table, chosen by bill type and field location.
 * Column names taken from configuration pass through QuoteColumnName before going into SQL, while
 * the bill and detail IDs are sent as parameters.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Dto.Output;
using TelriDor.MiniAppService.Dto.Output.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// Web系统设置API调用器
    /// </summary>
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 作业单单据获取关联
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetWorkBillRelatedField()
        {
            // Any failure below, such as bad JSON, an unknown database or a configured column that
            // does not exist, ends in the catch. The catch logs the exception and returns ERROR
            // with empty strings in place of data.
            try
            {


                // Param holds the raw request and must deserialize to
                // WebGetWorkBillRelatedFieldReqModel. ZTDBName selects the database, and BillType,
                // BillID and DetailID drive the queries below.
                var model = JsonConvert.DeserializeObject<WebGetWorkBillRelatedFieldReqModel>(Param.ToString());

                // Stays empty when no configuration row matches or when the bill type is not one
                // of the three handled here, so the caller then gets SUCCESS with an empty list.
                List<WebGetWorkBillRelatedFieldResModel> resData = new List<WebGetWorkBillRelatedFieldResModel>();
                DataTable dt = new DataTable();
                // Returns only configuration rows for the requested bill type whose field location
                // and field ID also appear in WorkUserDefinedAssociationView for the same
                // association object; the view's value column is compared with the field ID.
                string sql = @"SELECT * FROM dbo.Aps_Sys_UserDefinedConfig_WorkOrder suw WHERE AssociationObject = @type  AND EXISTS (select 1 from WorkUserDefinedAssociationView where suw.AssociationObject=AssociationObject and  suw.AssociationBillFieldLocation=AssociationBillFieldLocation and suw.AssociationBillFieldID=value)";
                // The context is disposed at the end of this using block, so every per-field query
                // below runs inside it, and the result is built before the block closes.
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>()
                    .CreateDbContext(model.ZTDBName))
                {
                    // The bill type is bound as the @type parameter instead of being joined into
                    // the SQL text.
                    dt = dbContext.QueryDataTable(sql, new { type = model.BillType });
                    if (dt.Rows.Count > 0)
                    {
                        // sqlstr is shared across loop iterations and cleared after each query. A
                        // row whose location matches no branch therefore runs no query instead of
                        // reusing the previous row's SQL.
                        string sqlstr = "";
                        string value = "";
                        // The three bill-type branches follow the same steps and differ only in
                        // table names and in which header ID columns are turned into names.
                        if (model.BillType == "SaleOrder")
                        {
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                // For header fields, known ID columns are joined to their master
                                // tables so that the readable FullName is returned instead of the
                                // raw ID. Any other field ID is read as a column straight from the
                                // index table.
                                if (dt.Rows[i]["AssociationBillFieldLocation"].ToString() == "HeadOther")
                                {
                                    switch (dt.Rows[i]["AssociationBillFieldID"].ToString())
                                    {
                                        case "DealBID":
                                            sqlstr = "SELECT b.FullName FROM Bill_OrderIndex oi INNER JOIN Bas_BType b ON oi.DealBID = b.BID WHERE oi.BillNumberId = @id";
                                            break;
                                        case "DID":
                                            sqlstr = "SELECT d.FullName FROM Bill_OrderIndex oi INNER JOIN Bas_Department d ON oi.DID = d.DID WHERE oi.BillNumberId = @id";
                                            break;
                                        case "KID":
                                            sqlstr = "SELECT s.FullName FROM Bill_OrderIndex oi INNER JOIN Bas_Stock s ON oi.KID = s.KID WHERE oi.BillNumberId = @id";
                                            break;
                                        case "EID":
                                            sqlstr = "SELECT e.FullName FROM Bill_OrderIndex oi INNER JOIN Bas_Employee e ON oi.EID = e.EID WHERE oi.BillNumberId = @id";
                                            break;
                                        case "BillDate":
                                            // Style 23 formats the date as yyyy-mm-dd, which is
                                            // exactly ten characters, matching the varchar(10)
                                            // length.
                                            sqlstr = "SELECT CONVERT(varchar(10), BillDate, 23) FROM Bill_OrderIndex WHERE BillNumberId = @id";
                                            break;
                                        default:
                                            // The field ID comes from configuration and becomes a
                                            // column name. It is bracket-quoted rather than passed
                                            // as a parameter because SQL parameters cannot name
                                            // columns.
                                            sqlstr = $"SELECT {QuoteColumnName(dt.Rows[i]["AssociationBillFieldID"])} FROM Bill_OrderIndex WHERE BillNumberId = @id";
                                            break;
                                    }
                                }
                                // A HeadOther row fails both checks here, so the query chosen by
                                // the switch above is kept.
                                if (dt.Rows[i]["AssociationBillFieldLocation"].ToString() == "HeadUserDefined")
                                {
                                    sqlstr = $"SELECT {QuoteColumnName(dt.Rows[i]["AssociationBillFieldID"])} FROM Bill_OrderIndex_UserDefine WHERE BillNumberID = @id";
                                }
                                else if (dt.Rows[i]["AssociationBillFieldLocation"].ToString() == "BodyUserDefined")
                                {
                                    // Body user-defined values are stored per detail line, found
                                    // by the ID column together with the bill number.
                                    sqlstr = $"SELECT {QuoteColumnName(dt.Rows[i]["AssociationBillFieldID"])} FROM Bill_OrderBill_UserDefine WHERE BillNumberID = @id AND ID = @detailid";
                                }

                                // Both parameters are always passed, but only the BodyUserDefined
                                // queries use @detailid. When no row matches, the default value
                                // (null) is stored as the field value; a location with no query
                                // also stores null.
                                value = string.IsNullOrEmpty(sqlstr) ? null : dbContext.QueryFirstOrDefault<string>(sqlstr, new { id = model.BillID, detailid = model.DetailID });
                                sqlstr = "";
                                // One result entry is added for each configuration row, in the
                                // order the first query returned them, even when its value is
                                // null.
                                resData.Add(new WebGetWorkBillRelatedFieldResModel()
                                {
                                    userdefinedid = dt.Rows[i]["UserDefinedID"].ToString(),
                                    userdefinedvalue = value,
                                });
                            }
                        }
                        else if (model.BillType == "SaleBill")
                        {
                            // Sale bills go through the same steps over the sale index tables.
                            // Here the warehouse field is KOutID, which is still joined to
                            // Bas_Stock on KID.
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                if (dt.Rows[i]["AssociationBillFieldLocation"].ToString() == "HeadOther")
                                {
                                    switch (dt.Rows[i]["AssociationBillFieldID"].ToString())
                                    {
                                        case "DealBID":
                                            sqlstr = "SELECT b.FullName FROM Bill_SaleIndex oi INNER JOIN Bas_BType b ON oi.DealBID = b.BID WHERE oi.BillNumberId = @id";
                                            break;
                                        case "DID":
                                            sqlstr = "SELECT d.FullName FROM Bill_SaleIndex oi INNER JOIN Bas_Department d ON oi.DID = d.DID WHERE oi.BillNumberId = @id";
                                            break;
                                        case "KOutID":
                                            sqlstr = "SELECT s.FullName FROM Bill_SaleIndex oi INNER JOIN Bas_Stock s ON oi.KOutID = s.KID WHERE oi.BillNumberId = @id";
                                            break;
                                        case "EID":
                                            sqlstr = "SELECT e.FullName FROM Bill_SaleIndex oi INNER JOIN Bas_Employee e ON oi.EID = e.EID WHERE oi.BillNumberId = @id";
                                            break;
                                        case "BillDate":
                                            sqlstr = "SELECT CONVERT(varchar(10), BillDate, 23) FROM Bill_SaleIndex WHERE BillNumberId = @id";
                                            break;
                                        default:
                                            sqlstr = $"SELECT {QuoteColumnName(dt.Rows[i]["AssociationBillFieldID"])} FROM Bill_SaleIndex WHERE BillNumberId = @id";
                                            break;
                                    }
                                }
                                if (dt.Rows[i]["AssociationBillFieldLocation"].ToString() == "HeadUserDefined")
                                {
                                    sqlstr = $"SELECT {QuoteColumnName(dt.Rows[i]["AssociationBillFieldID"])} FROM Bill_SaleIndex_UserDefine WHERE BillNumberID = @id";
                                }
                                else if (dt.Rows[i]["AssociationBillFieldLocation"].ToString() == "BodyUserDefined")
                                {
                                    sqlstr = $"SELECT {QuoteColumnName(dt.Rows[i]["AssociationBillFieldID"])} FROM Bill_SaleBill_UserDefine WHERE BillNumberID = @id AND ID = @detailid";
                                }

                                value = string.IsNullOrEmpty(sqlstr) ? null : dbContext.QueryFirstOrDefault<string>(sqlstr, new { id = model.BillID, detailid = model.DetailID });
                                sqlstr = "";
                                resData.Add(new WebGetWorkBillRelatedFieldResModel()
                                {
                                    userdefinedid = dt.Rows[i]["UserDefinedID"].ToString(),
                                    userdefinedvalue = value,
                                });
                            }
                        }
                        else if (model.BillType == "ManufactureTaskBill")
                        {
                            // Manufacture task bills read from the self-made order tables and
                            // resolve a workshop ID through Bas_Workshop. They have no
                            // trading-unit or warehouse case, so those field IDs fall to the
                            // default column read.
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                if (dt.Rows[i]["AssociationBillFieldLocation"].ToString() == "HeadOther")
                                {
                                    switch (dt.Rows[i]["AssociationBillFieldID"].ToString())
                                    {
                                        case "WID":
                                            sqlstr = "SELECT w.FullName FROM Bill_SelfMadeOrderIndex oi INNER JOIN dbo.Bas_Workshop w ON oi.WID = w.WID WHERE BillNumberID = @id";
                                            break;
                                        case "DID":
                                            sqlstr = "SELECT d.FullName FROM Bill_SelfMadeOrderIndex oi INNER JOIN Bas_Department d ON oi.DID = d.DID WHERE oi.BillNumberId = @id";
                                            break;
                                        case "EID":
                                            sqlstr = "SELECT e.FullName FROM Bill_SelfMadeOrderIndex oi INNER JOIN Bas_Employee e ON oi.EID = e.EID WHERE oi.BillNumberId = @id";
                                            break;
                                        case "BillDate":
                                            sqlstr = "SELECT CONVERT(varchar(10), BillDate, 23) FROM Bill_SelfMadeOrderIndex WHERE BillNumberId = @id";
                                            break;
                                        default:
                                            sqlstr = $"SELECT {QuoteColumnName(dt.Rows[i]["AssociationBillFieldID"])} FROM Bill_SelfMadeOrderIndex WHERE BillNumberId = @id";
                                            break;
                                    }
                                }
                                if (dt.Rows[i]["AssociationBillFieldLocation"].ToString() == "HeadUserDefined")
                                {
                                    sqlstr = $"SELECT {QuoteColumnName(dt.Rows[i]["AssociationBillFieldID"])} FROM Bill_SelfMadeOrderIndex_UserDefine WHERE BillNumberID = @id";
                                }
                                else if (dt.Rows[i]["AssociationBillFieldLocation"].ToString() == "BodyUserDefined")
                                {
                                    // The body table here is named SelfMadeTaskBill while the
                                    // index is SelfMadeOrderIndex; both are keyed by BillNumberID.
                                    sqlstr = $"SELECT {QuoteColumnName(dt.Rows[i]["AssociationBillFieldID"])} FROM Bill_SelfMadeTaskBill_UserDefine WHERE BillNumberID = @id AND ID = @detailid";
                                }

                                value = string.IsNullOrEmpty(sqlstr) ? null : dbContext.QueryFirstOrDefault<string>(sqlstr, new { id = model.BillID, detailid = model.DetailID });
                                sqlstr = "";
                                resData.Add(new WebGetWorkBillRelatedFieldResModel()
                                {
                                    userdefinedid = dt.Rows[i]["UserDefinedID"].ToString(),
                                    userdefinedvalue = value,
                                });
                            }
                        }
                    }
                    // The data payload is an anonymous object whose userdefinedfield property
                    // holds the list. Each entry pairs userdefinedid with its value as a string or
                    // null.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new
                    {
                        userdefinedfield = resData
                    });
                }
            }
            catch (Exception ex) { Logger.Error(ex.ToString()); return new ExecuteResult(ResCodeEnum.ERROR, "", "", ""); }
        }

        /// <summary>
        /// Builds a bracket-quoted SQL Server identifier and doubles each closing bracket inside
        /// the name so it cannot end the identifier early; for example a]b becomes [a]]b]. A null
        /// field ID yields [], which the database rejects as a column name, so that query throws
        /// and the caller's catch handles it.
        /// </summary>
        private static string QuoteColumnName(object fieldId)
        {
            return "[" + (fieldId?.ToString() ?? "").Replace("]", "]]") + "]";
        }
    }
}
