/*
 * Pages through stock batch rows with a positive quantity, optionally narrowed by item, product
 * and KID. The JSON in Param is read into a request model, and each filter that is present adds an
 * AND clause with a bound parameter. Rows ordered by PID are numbered, and a TOP plus row-number
 * window picks the requested page. Each row is copied into a DTO as strings, and any exception is
 * logged and returned as an ERROR result.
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
using System.Data.SqlClient;

namespace TelriDor.MiniAppService.Invoker.Grasp
{
    public partial class GraspApiInvoker : Basic.BasicInvoker, Basic.IBasicInvoker
    {
        /// <summary>
        /// GetPTypeGoodsNumber
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetPTypeGoodsNumber()
        {
            // Created outside the try so the error path can return it as well.
            GetPTypeGoodsNumberResModel resmodel = new GetPTypeGoodsNumberResModel();
            try
            {
                GetPTypeGoodsNumberReqModel reqmodel = JsonConvert.DeserializeObject<GetPTypeGoodsNumberReqModel>(Param.ToString());

                string sqlWhere = string.Empty;
                // The order is fixed on PID; the request has no sort fields.
                string sqlorder = "order by GSQ.PID";
                // A null or empty id skips its filter; e.g. giving only erppid returns that
                // product's batches across all KIDs and items.
                if (!string.IsNullOrEmpty(reqmodel.erpitemid))
                {
                    sqlWhere += " and GSQ.ItemID=@erpitemid";
                }
                if (!string.IsNullOrEmpty(reqmodel.erppid))
                {
                    sqlWhere += " and GSQ.PID=@erppid";
                }
                if (!string.IsNullOrEmpty(reqmodel.erpkid))
                {
                    sqlWhere += " and GSQ.KID=@erpkid";
                }
                // Same 1-based paging: pagesize 10 and pagenum 2 give topnum 20 and exceptnum 10,
                // so rows 11 to 20 are returned. Non-numeric values throw and are caught.
                int topnum = int.Parse(reqmodel.pagesize) * int.Parse(reqmodel.pagenum);
                int exceptnum = int.Parse(reqmodel.pagesize) * (int.Parse(reqmodel.pagenum) - 1);
                // Only rows with Qty > 0 are listed. The left join keeps stock rows that have no
                // item record. The erpitemid output column comes from IT.ItemTypeID, while the
                // filter compares GSQ.ItemID.
                string sql = string.Format($@"select *
                                    from (
                                    select top {topnum} row_number() over({sqlorder}) as rownumber,
                                        GSQ.PID as erppid,GSQ.KID as erpkid,GSQ.GoodsNumber,GSQ.ProduceDate,GSQ.ValidDate,IT.ItemTypeID as erpitemid,IT.FullName as erpitemname,
                                        dbo.FN_Aps_NumberClearZero(GSQ.Qty) as stockbaseqty 
                                        from Main_GoodsStocks_Qty GSQ
                                        left join Bas_PType_Item IT ON IT.ItemID=gsq.ItemID
                                    where 1=1 AND GSQ.Qty>0 {sqlWhere}
                                    ) temp_row
                                    where rownumber>{exceptnum};");



                using (var conn = Manger.Resolve<DbConnection.IDbContextFactory>().CreateDbContext(DbConnection.ConnectionUtils.GetConnectionString(reqmodel.dbname)))
                {
                    List<GetPTypeGoodsNumber_goodsnumber> lotnumberlist = new List<GetPTypeGoodsNumber_goodsnumber>();
                    // All three parameters are bound even when their clauses were not added.
                    DataTable dt = conn.QueryDataTable(sql, new { erppid = reqmodel.erppid, erpkid = reqmodel.erpkid, erpitemid = reqmodel.erpitemid });
                    if (dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            GetPTypeGoodsNumber_goodsnumber dto = new GetPTypeGoodsNumber_goodsnumber();
                            // DBNull values, such as item fields for unmatched stock rows, become
                            // "" through ToString.
                            dto.goodsnumber = dt.Rows[i]["goodsnumber"].ToString();
                            dto.producedate = dt.Rows[i]["producedate"].ToString();
                            dto.validdate = dt.Rows[i]["validdate"].ToString();
                            dto.erpitemid = dt.Rows[i]["erpitemid"].ToString();
                            dto.erpitemname = dt.Rows[i]["erpitemname"].ToString();
                            // The quantity is the text form of the value FN_Aps_NumberClearZero
                            // returns for GSQ.Qty.
                            dto.stockbaseqty = dt.Rows[i]["stockbaseqty"].ToString();

                            lotnumberlist.Add(dto);
                        }
                    }

                    // With no rows, goodsnumberlist is left unassigned rather than set to an empty
                    // list.
                    if (lotnumberlist.Count > 0)
                    {
                        resmodel.goodsnumberlist = lotnumberlist;
                    }
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", resmodel);
            }
            catch (Exception ex)
            {
                // The message is logged and sent back in the ERROR result together with the
                // unfilled resmodel.
                Logger.Error("指尖工厂接口：GetPTypeGoodsNumber ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", resmodel);
            }
        }
    }
}
