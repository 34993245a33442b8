/*
 * Two request handlers for work orders live here: one returns a page of open work orders with
 * optional filters, search and sorting, and the other returns the reported and ERP-generated
 * completion totals of one work order. Both read the JSON text of Param into a request model. Both
 * open a database context through a factory resolved from Manger, using the connection string
 * chosen by reqdata.dbname. Results go back wrapped in ExecuteResult with SUCCESS or ERROR.
 * Quantity columns are cast to VARCHAR and passed through dbo.FN_Aps_NumberClearZero before they
 * are returned.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Builds one paged SQL query by appending optional filter fragments to a fixed base query,
        /// then enriches each returned row with an ERP item name. Every exception inside the try is
        /// turned into an ERROR result carrying the exception message.
        /// </summary>
        public ExecuteResult GetWorkOrderSelector()
        {
            try
            {
                GetWorkOrderSelectorReqModel reqdata = JsonConvert.DeserializeObject<GetWorkOrderSelectorReqModel>(Param.ToString());
                var rdt = new GetWorkOrderSelectorResModel();
                string ext = string.Empty;
                // The page bounds are 1-based and inclusive, so pagenum 3 with pagesize 20 gives
                // rows 41 to 60. A non-numeric pagenum or pagesize throws a FormatException, and
                // the catch below turns it into an ERROR result.
                int pagebegin = (int.Parse(reqdata.pagenum) - 1) * int.Parse(reqdata.pagesize) + 1;
                int pageend = int.Parse(reqdata.pagenum) * int.Parse(reqdata.pagesize);
                // Only "Overdue" and "Normal" add a filter; any other value leaves PlanEndTime
                // unfiltered. Rows with a NULL PlanEndTime match neither comparison.
                if (reqdata.billoverdue == "Overdue")
                {
                    ext += " AND bill.PlanEndTime<GETDATE() ";
                }
                else if (reqdata.billoverdue == "Normal")
                {
                    ext += " AND bill.PlanEndTime>GETDATE() ";
                }

                // Maps state names to the numeric BillState codes 0, 1, 9 and 10. Unknown names
                // are skipped, and a null billstatelist throws inside the try.
                List<int> states = new List<int>();
                if (reqdata.billstatelist.Count > 0)
                {
                    foreach (var state in reqdata.billstatelist)
                    {
                        switch (state)
                        {
                            case "NotStarted":
                                states.Add(0);
                                break;
                            case "Running":
                                states.Add(1);
                                break;
                            case "Finished":
                                states.Add(9);
                                break;
                            case "Canceled":
                                states.Add(10);
                                break;
                        }
                    }
                }
                // The IN clause is added only when at least one name was recognised. The base
                // WHERE already excludes states 9 and 10, so asking only for Finished or Canceled
                // returns no rows.
                if (states.Count > 0)
                {
                    ext += " AND bill.BillState in @states ";
                }

                // Priority names map to the codes 0, 2 and 3, and the SQL CASE below maps them
                // back. An empty or unknown name adds no priority filter.
                string priority = string.Empty;
                switch (reqdata.billpriority)
                {
                    case "Normal":
                        priority = "0";
                        break;
                    case "Queue":
                        priority = "2";
                        break;
                    case "Urgency":
                        priority = "3";
                        break;
                }
                if (!string.IsNullOrEmpty(priority))
                {
                    ext += " AND bill.BillPriority=@priority ";
                }
                string searchext = string.Empty;
                // Every recognised search type adds a "column LIKE @searchvalue or " term, and the
                // terms are grouped into one parenthesised OR block. All terms share the single
                // searchvalue parameter.
                if (reqdata.searchtypelist.Count > 0 && !string.IsNullOrEmpty(reqdata.searchvalue))
                {
                    searchext += "AND(";
                    for (var i = 0; i < reqdata.searchtypelist.Count; i++)
                    {
                        if (reqdata.searchtypelist[i].searchtype == "BillCode")
                        {
                            searchext += " bill.BillCode LIKE @searchvalue or ";
                        }
                        if (reqdata.searchtypelist[i].searchtype == "PTypeCode")
                        {
                            searchext += " p.PTypeCode LIKE @searchvalue or ";
                        }
                        if (reqdata.searchtypelist[i].searchtype == "PTypeName")
                        {
                            searchext += " p.PTypeName LIKE @searchvalue or ";
                        }
                        if (reqdata.searchtypelist[i].searchtype == "NamePy")
                        {
                            searchext += " p.NamePy LIKE @searchvalue or ";
                        }
                        if (reqdata.searchtypelist[i].searchtype == "Standard")
                        {
                            searchext += " p.Standard LIKE @searchvalue or ";
                        }
                        if (reqdata.searchtypelist[i].searchtype == "Type")
                        {
                            searchext += " p.Type LIKE @searchvalue or ";
                        }
                        if (reqdata.searchtypelist[i].searchtype == "Comment")
                        {
                            searchext += " bill.Comment LIKE @searchvalue or ";
                        }
                    }
                    // Each term ends in "or ", so removing the last three characters drops the
                    // trailing "or " before the group is closed.
                    searchext = searchext.Remove(searchext.Length - 3);
                    searchext += " )";
                }
                // ProductCode and ProductStandard map to product columns. Any other non-empty name
                // made only of letters, digits and underscores is used as a column of bill. The
                // character check keeps the concatenated ORDER BY text to an identifier shape.
                // Everything else falls back to bill.BillDate.
                string sortstr = string.Empty;
                List<string> arrstr = new List<string> { "ProductCode", "ProductStandard" };
                if (arrstr.Contains(reqdata.sortparam))
                {
                    if (reqdata.sortparam == "ProductCode")
                    {
                        sortstr = "p.PTypeCode";
                    }
                    if (reqdata.sortparam == "ProductStandard")
                    {
                        sortstr = "p.Standard";
                    }
                }
                else if (!string.IsNullOrEmpty(reqdata.sortparam) && reqdata.sortparam.All(c => char.IsLetterOrDigit(c) || c == '_'))
                {
                    sortstr = "bill." + reqdata.sortparam;
                }
                else
                {
                    sortstr = "bill.BillDate";
                }
                // Urgent orders (priority 3) always sort first, and the chosen column decides
                // order within each group. A sorttype of "0" sorts descending and any other value
                // ascending. For example, sortparam "BillCode" with sorttype "1" gives
                // "...desc,bill.BillCode asc".
                string orderby = " order by  CASE WHEN bill.BillPriority=3 THEN '1' ELSE '0' end desc," + sortstr + (reqdata.sorttype == "0" ? " desc " : " asc");
                // ROW_NUMBER numbers the filtered rows in the computed order, and the outer query
                // keeps ids between pageBegin and pageEnd. The base WHERE keeps only non-deleted
                // orders that are not Finished or Canceled. The inner join drops orders with no
                // matching product, while the left joins keep orders whose creator or updater has
                // no user row. productimgsmallurl and billoverdue are always returned as empty
                // strings.
                var sql = @" SELECT * FROM(
                                    SELECT ROW_NUMBER() OVER (" + orderby + @") AS id,bill.BillID,bill.BillCode,bill.BillDate AS Data,bill.ProductPTypeID AS productptypeid,p.PTypeCode AS productptypecode,p.PTypeName AS productptypename,p.Standard,p.Type,p.area,
                                    bill.GoodsNumber,bill.ProduceDate,
                                    dbo.FN_Aps_NumberClearZero(CAST(bill.ValidDate AS VARCHAR(100))) AS ValidDate, 
                                    dbo.FN_Aps_NumberClearZero(CAST(bill.PlanBaseQty AS VARCHAR(100))) AS PlanBaseQty,
                                    dbo.FN_Aps_NumberClearZero(CAST(bill.GoodBaseQty AS VARCHAR(100))) AS GoodBaseQty,
                                    dbo.FN_Aps_NumberClearZero(CAST(bill.DefectsBaseQty AS VARCHAR(100))) AS DefectsBaseQty,
                                    bill.erpitemid AS erpitemid,----从 bin里面获取方便对接其他系列 bpl.FullName AS erpitemname,
                                    bill.PlanBeginTime,bill.PlanEndTime,bill.RealityBeginTime,bill.RealityEndTime,
                                    '' AS productimgsmallurl,
                                    '' AS billoverdue,
                                    CASE
                                    WHEN bill.BillPriority = '0' THEN 'Normal'
                                    WHEN bill.BillPriority = '2' THEN 'Queue'
                                    WHEN bill.BillPriority = '3' THEN 'Urgency'
                                    ELSE '' END AS billpriority,
                                    CASE
                                    WHEN bill.BillState = '0' THEN 'NotStarted'
                                    WHEN bill.BillState = '1' THEN 'Running'
                                    WHEN bill.BillState = '9' THEN 'Finished'
                                    WHEN bill.BillState = '10' THEN 'Canceled'
                                    ELSE '' END AS billstate,bill.TaskQty,bill.ProcessQty,bill.CreateLoginID,createuser.UserName AS createloginname,bill.CreateTime,
                                    bill.UpdateLoginID,updateuser.UserName AS updateloginname,bill.UpdateTime,bill.Comment
                                    FROM dbo.Aps_Bill_WorkOrderIndex bill
                                    INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = bill.ProductPTypeID
                                    LEFT JOIN dbo.Aps_Sys_User createuser ON bill.CreateLoginID = createuser.LoginID
                                    LEFT JOIN dbo.Aps_Sys_User updateuser ON bill.UpdateLoginID = updateuser.LoginID
                                    where 1=1 and bill.Deleted='0' AND bill.BillState !='9' AND bill.BillState !='10' " + ext + searchext + @"
                                    ) a WHERE a.id BETWEEN @pageBegin AND @pageEnd ";
                var dbContextFactory = Manger.Resolve<DbConnection.IDbContextFactory>();
                using (var DbContext = dbContextFactory.CreateDbContext(ConnectionUtils.GetConnectionString(reqdata.dbname)))
                {
                    // The search value is wrapped in % so LIKE matches it anywhere in the column.
                    // The parameter is also sent when no search clause uses it.
                    rdt.billdatalist = DbContext.Query<WorkOrderSelectorBillDataList>(sql, new
                    {
                        states = states,
                        priority = priority,
                        searchvalue = "%" + reqdata.searchvalue + "%",
                        pageBegin = pagebegin,
                        pageEnd = pageend
                    }).ToList();

                    // Each row's ERP item name is looked up with its own call on the same open
                    // context. This loop has to stay inside the using block, because the context
                    // is disposed when the block ends.
                    for (int i = 0; i < rdt.billdatalist.Count; i++)
                    {
                        rdt.billdatalist[i].erpitemname = Utils.GetErpItemName(DbContext, rdt.billdatalist[i].erpitemid);
                    }
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", rdt);
            }
            catch (Exception err)
            {
                // On failure the data part is an empty string instead of a result model.
                return new ExecuteResult(ResCodeEnum.ERROR, err.Message, "", "");
            }
        }
        /// <summary>
        /// Reads the six quantity totals of one non-deleted work order. The first three are copied
        /// into reportworkdata and the ERP-generated three into erpgeneratecompletiondata.
        /// </summary>
        public ExecuteResult GetWorkOrderDataOfWaitGenerateGraspBill()
        {
            // Deserialization runs before the try, so malformed Param text throws to the caller
            // instead of returning an ERROR result.
            GetWorkOrderDataOfWaitGenerateGraspBillReqModel reqdata = JsonConvert.DeserializeObject<GetWorkOrderDataOfWaitGenerateGraspBillReqModel>(Param.ToString());
            var rdt = new GetWorkOrderDataOfWaitGenerateGraspBillResModel();
            try
            {
                string sql = @"select   dbo.FN_Aps_NumberClearZero(CAST(GoodBaseQty  AS VARCHAR(100))) as GoodBaseQty,
                                        dbo.FN_Aps_NumberClearZero(CAST(DefectsBaseQty  AS VARCHAR(100))) as DefectsBaseQty,
                                        dbo.FN_Aps_NumberClearZero(CAST(WagesTotal  AS VARCHAR(100))) as WagesTotal,
                                        dbo.FN_Aps_NumberClearZero(CAST(ErpGenerateCompletionGoodBaseQty  AS VARCHAR(100))) as ErpGenerateCompletionGoodBaseQty,
                                        dbo.FN_Aps_NumberClearZero(CAST(ErpGenerateCompletionDefectsBaseQty  AS VARCHAR(100))) as ErpGenerateCompletionDefectsBaseQty,
                                        dbo.FN_Aps_NumberClearZero(CAST(ErpGenerateWagesTotal  AS VARCHAR(100))) as ErpGenerateWagesTotal  from Aps_Bill_WorkOrderIndex WHERE Deleted =0 AND BillID=@billid";
                var dbContextFactory = Manger.Resolve<DbConnection.IDbContextFactory>();
                using (var DbContext = dbContextFactory.CreateDbContext(ConnectionUtils.GetConnectionString(reqdata.dbname)))
                { 
                // Only the first row of the result is read, even if the query returns more than
                // one.
                DataTable dt = DbContext.QueryDataTable(sql, new { billid = reqdata.billid }, commandType: CommandType.Text);
                    if (dt.Rows.Count > 0)
                    {
                        // The lowercase names differ from the SQL aliases only by case. A
                        // DataTable column lookup falls back to a case-insensitive match, so they
                        // still resolve.
                        rdt.reportworkdata.goodbaseqty = dt.Rows[0]["goodbaseqty"].ToString();
                        rdt.reportworkdata.defectsbaseqty = dt.Rows[0]["defectsbaseqty"].ToString();
                        rdt.reportworkdata.wagestotal = dt.Rows[0]["wagestotal"].ToString();
                        rdt.erpgeneratecompletiondata.goodbaseqty = dt.Rows[0]["erpgeneratecompletiongoodbaseqty"].ToString();
                        rdt.erpgeneratecompletiondata.defectsbaseqty = dt.Rows[0]["erpgeneratecompletiondefectsbaseqty"].ToString();
                        rdt.erpgeneratecompletiondata.wagestotal = dt.Rows[0]["erpgeneratewagestotal"].ToString();
                    }
                    else
                    {
                        // When no row matches billid, the result is ERROR with the still-empty
                        // model as its data.
                        return new ExecuteResult(ResCodeEnum.ERROR, "未找到数据", "", rdt);
                    }
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", rdt);
            }
            catch (Exception e)
            {
                // The failure is logged with the method name before returning. Any fields already
                // copied into rdt are still returned as the data.
                Logger.Error("指尖工厂接口：GetWorkOrderDataOfWaitGenerateGraspBill ,错误内容:"+ e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, e.Message, "", rdt);
            }
        }
    }
}
