/*
 * Lists audited, unstopped production task bill detail lines one page at a time. The JSON in Param
 * is read into a request model. Each optional field adds an AND clause to a WHERE fragment, and
 * the sort and paging fields become an ORDER BY and a row-number window. On the first page a
 * stored procedure runs before the query. Each row is copied into a string-only DTO, then product
 * images are saved, looked up by ptypeid and attached. Any exception is logged and returned as an
 * ERROR result.
 */
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Grasp;
using TelriDor.MiniAppService.Dto.Output.Grasp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace TelriDor.MiniAppService.Invoker.Grasp
{
    public partial class GraspApiInvoker : Basic.BasicInvoker, Basic.IBasicInvoker
    {
        /// <summary>
        /// GetManufactureTaskBillBodyList
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetManufactureTaskBillBodyList()
        {
            // Created before the try so the catch block can return it too; on failure it goes back
            // in whatever state it had reached.
            GetManufactureTaskBillBodyListResModel resmodel = new GetManufactureTaskBillBodyListResModel();
            try
            {
                // A body that does not deserialize throws here and ends in the catch block with an
                // ERROR result.
                GetManufactureTaskBillBodyListReqModel reqmodel = JsonConvert.DeserializeObject<GetManufactureTaskBillBodyListReqModel>(Param.ToString());

                // Each clause starts with " and " so it can follow the fixed "Where 1=1 AND ..."
                // filters in the query text. Clauses only name parameters, and the values are
                // bound when the query runs.
                string sqlWhere = string.Empty;
                if (!string.IsNullOrEmpty(reqmodel.billdate_begin))
                {
                    sqlWhere += " and task.BillDate >= @billdate_begin";
                }
                if (!string.IsNullOrEmpty(reqmodel.billdate_end))
                {
                    sqlWhere += " and task.BillDate <= @billdate_end";
                }
                if (reqmodel.selfmadetypes != null && reqmodel.selfmadetypes.Count > 0)
                {
                    // A "0" anywhere in the list turns the type filter off, so ["0","2"] returns
                    // every SelfMadeType.
                    if (!reqmodel.selfmadetypes.Contains("0"))
                    {
                        sqlWhere += " and detail.SelfMadeType IN (@selfmadetypes) ";
                    }
                }
                if (reqmodel.erppids != null && reqmodel.erppids.Count > 0)
                {
                    sqlWhere += " and detail.PID IN (@erppids)";
                }
                if (reqmodel.erpwids != null && reqmodel.erpwids.Count > 0)
                {
                    sqlWhere += " and task.WID IN (@erpwids) ";
                }
                if (reqmodel.erpcreateuserids != null && reqmodel.erpcreateuserids.Count > 0)
                {
                    sqlWhere += " and task.Maker IN (@erpcreateuserids)";
                }
                // These LIKE filters match anywhere in the field because each value is bound
                // wrapped in % on both sides, e.g. billcode "A12" becomes "%A12%".
                if (!string.IsNullOrEmpty(reqmodel.billcode))
                {
                    sqlWhere += " and task.BillCode like @billcode ";
                }
                if (!string.IsNullOrEmpty(reqmodel.billexplain))
                {
                    sqlWhere += " and task.Explain like @billexplain";
                }
                if (!string.IsNullOrEmpty(reqmodel.billcomment))
                {
                    sqlWhere += " and task.Comment like @billcomment";
                }
                if (!string.IsNullOrEmpty(reqmodel.bodycomment))
                {
                    sqlWhere += " and detail.Remarks like @bodycomment";
                }
                if (!string.IsNullOrEmpty(reqmodel.ptypesearch))
                {
                    // One search term is tried against five product columns joined by OR, all
                    // using the same parameter.
                    sqlWhere+= " and (p.PTypeCode LIKE @ptypesearch OR p.PTypeName LIKE @ptypesearch OR p.Standard LIKE @ptypesearch  OR p.Type LIKE @ptypesearch OR p.NamePy LIKE @ptypesearch)";
                }
                string sqlorder = "";
                string sortColumn = string.Empty;
                if (string.IsNullOrEmpty(reqmodel.sortparam))
                {
                    // A sortparam that is a plain column name is sorted on; any other value
                    // falls back to the bill date and detail ID.
                    sortColumn = " task.BillDate,detail.ID ";
                }
                else if (reqmodel.sortparam == "Default" || !Regex.IsMatch(reqmodel.sortparam, @"^[A-Za-z_][A-Za-z0-9_\.]*$"))
                {
                    // The pattern allows only letters, digits, underscores and dots, so
                    // "task.BillCode" is used as given while "BillDate desc" or "Default" fall
                    // back to the bill date and detail ID.
                    sortColumn = " task.BillDate,detail.ID ";
                }
                else
                {
                    sortColumn = reqmodel.sortparam;
                }
                // Only "0" sorts descending; any other value, e.g. "1", sorts ascending.
                if (string.IsNullOrEmpty(reqmodel.sorttype))//默认按时间倒序
                {
                    reqmodel.sorttype = "0";
                }
                string sortDir = reqmodel.sorttype == "0" ? " desc " : " asc";
                // The direction is inserted before every comma and appended at the end, so the
                // default columns with sorttype "0" give "order by task.BillDate desc, detail.ID
                // desc".
                sqlorder = " order by  " + sortColumn.Replace(",", sortDir + ",") + sortDir;

                // pagenum is 1-based: pagesize 20 and pagenum 3 give topnum 60 and exceptnum 40.
                // The inner TOP keeps the first 60 rows in sqlorder order, and the outer filter
                // returns rows 41 to 60. Non-numeric or null values make int.Parse throw, which
                // the catch block handles.
                int topnum = int.Parse(reqmodel.pagesize) * int.Parse(reqmodel.pagenum);
                int exceptnum = int.Parse(reqmodel.pagesize) * (int.Parse(reqmodel.pagenum) - 1);
                //已审核订单
                string sql = string.Format($@"select *
                                    from (
                                    select top {topnum} row_number() over({sqlorder}) as rownumber,
                                        task.BillNumberID as billid,detail.ID as detailid,task.BillCode,task.BillDate,detail.PID as erppid,P.PTypeID,P.PTypeCode,P.PTypeName,P.Standard,P.Type,P.Area,P.ItemTypeID,
                                        detail.GoodsNumber,'' as ProduceDate,'' as ValidDate,detail.ItemID as erpitemid,REPLACE(it.FullName, 'я', ' ') as erpitemname,pu.SysID as baseunitid,u.UnitName as baseunitname,detail.Qty as baseqty
                                        FROM  Bill_SelfMadeOrderIndex task
                                        LEFT JOIN Bill_SelfMadeTaskBill_Product detail ON task.BillNumberID=detail.BillNumberID
                                        INNER JOIN Aps_Bas_PType P ON detail.PID=P.ErpPID
                                        LEFT JOIN Bas_PType_Item it ON it.ItemID=detail.ItemID
                                        INNER JOIN Aps_Bas_PTypeUnit pu ON P.PTypeID =pu.PTypeID AND pu.IsDefault=1 AND pu.IsStop = 0
                                        INNER JOIN Aps_Bas_Unit u ON pu.UnitID=u.UnitID
                                        Where 1=1  AND (task.IfAudit=1 ) AND task.IsStop=0 AND detail.IsStop=0 --已审核订单，未中止明细
                                        {sqlWhere}  
                                        {sqlorder}
                                    ) temp_row
                                    where rownumber>{exceptnum};");



                // The connection string is chosen by reqmodel.dbname, and the connection is
                // disposed when the using block ends.
                using (var conn = Manger.Resolve<DbConnection.IDbContextFactory>().CreateDbContext(DbConnection.ConnectionUtils.GetConnectionString(reqmodel.dbname)))
                {
                    // The comparison is on text, so only exactly "1" runs the sync; it runs on the
                    // same connection before the query.
                    if (reqmodel.pagenum == "1")//第一页才执行，更新物料存档信息
                    {
                        conn.Execute("EXEC PR_Aps_PTypeInfoSync");//最新物料信息同步
                    }
                    var billdatalist = new List<GetManufactureTaskBillBodyList_billdata>();
                    // Every parameter is supplied whether or not its clause was added; only the
                    // five LIKE values are changed, by wrapping them in %.
                    DataTable dt = conn.QueryDataTable(sql, new { billdate_begin= reqmodel.billdate_begin,billdate_end= reqmodel.billdate_end,selfmadetypes= reqmodel.selfmadetypes,erppids= reqmodel.erppids,erpwids= reqmodel.erpwids,erpcreateuserids= reqmodel.erpcreateuserids, billcode="%"+reqmodel.billcode+"%",billexplain = "%" + reqmodel.billexplain + "%",billcomment = "%" + reqmodel.billcomment + "%",bodycomment = "%" + reqmodel.bodycomment + "%",ptypesearch = "%" + reqmodel.ptypesearch + "%" });
                    if (dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            GetManufactureTaskBillBodyList_billdata dto = new GetManufactureTaskBillBodyList_billdata();
                            // DBNull values from the left joins become "" through ToString. Names
                            // such as "billcode" find the query's BillCode column because
                            // DataTable column lookup by name falls back to ignoring case.
                            dto.billid = dt.Rows[i]["billid"].ToString();
                            dto.detailid = dt.Rows[i]["detailid"].ToString();//明细id
                            dto.billcode = dt.Rows[i]["billcode"].ToString();
                            dto.billdate = dt.Rows[i]["billdate"].ToString();
                            dto.erppid = dt.Rows[i]["erppid"].ToString();
                            dto.ptypeid = dt.Rows[i]["ptypeid"].ToString();
                            dto.ptypecode = dt.Rows[i]["ptypecode"].ToString();
                            dto.ptypename = dt.Rows[i]["ptypename"].ToString();
                            dto.standard= dt.Rows[i]["standard"].ToString();
                            dto.type = dt.Rows[i]["type"].ToString();
                            dto.area= dt.Rows[i]["Area"].ToString();
                            dto.itemtypeid = dt.Rows[i]["ItemTypeID"].ToString();
                            dto.goodsnumber = dt.Rows[i]["goodsnumber"].ToString();
                            // producedate and validdate are always empty here because the query
                            // selects '' for both.
                            dto.producedate = dt.Rows[i]["producedate"].ToString();
                            dto.validdate = dt.Rows[i]["validdate"].ToString();
                            dto.erpitemid = dt.Rows[i]["erpitemid"].ToString();
                            dto.erpitemname = dt.Rows[i]["erpitemname"].ToString();
                            dto.baseunitid = dt.Rows[i]["baseunitid"].ToString();
                            dto.baseunitname = dt.Rows[i]["baseunitname"].ToString();
                            dto.baseqty = dt.Rows[i]["baseqty"].ToString();
                            billdatalist.Add(dto);
                        }
                    }
                    // With no rows, the image calls are skipped and resmodel.billdatalist is never
                    // assigned.
                    if(billdatalist.Count > 0)
                    {
                        // The list can hold the same ptypeid more than once when several detail
                        // lines share a product.
                        List<string> ptypeids = billdatalist.Select(t=>t.ptypeid).ToList();
                        // The save runs before the lookup below, and both receive the same ids and
                        // database name.
                        Utils.SaveImageByDB(reqmodel.dbname, ptypeids);//查询存档未存的图片

                        Dictionary<string,string> dic = Utils.GetPTypeImage(reqmodel.dbname,ptypeids);

                        foreach (GetManufactureTaskBillBodyList_billdata useTemp in billdatalist)
                        {
                            string useImg = string.Empty;
                            // When a ptypeid has no entry, TryGetValue sets useImg to null, so
                            // that line gets a null image URL.
                            dic.TryGetValue(useTemp.ptypeid, out useImg);
                            useTemp.productimgsmallurl = useImg;
                        }
                        resmodel.billdatalist = billdatalist;
                    }
                }
                // Success is returned even when the page is empty.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", resmodel);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the same message goes back to the
                // caller.
                Logger.Error("指尖工厂接口：GetManufactureTaskBillBodyList ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", resmodel);
            }
        }
    }
}
