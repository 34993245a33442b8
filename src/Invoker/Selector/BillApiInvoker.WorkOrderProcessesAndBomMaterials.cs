/*
 * Two read-only queries for one work order bill: one lists its process steps with progress and
 * assigned workers, the other lists its BOM material lines with quantities. Each method
 * deserializes the JSON in the inherited Param into a request model and builds extra WHERE
 * fragments from optional fields. It then opens a database context for the connection named by
 * dbname and rejects a bill whose index row is flagged deleted. Next it runs the main query and
 * enriches each returned row with one further query or lookup. Exceptions inside the try block
 * become an ERROR result that carries the message.
 */
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {

        /// <summary>
        /// 获取工单工序列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetWorkOrderBodyProcessList()
        {
            // Deserialization runs before the try block, so an exception thrown here is not
            // handled by the catch below and propagates to the caller.
            GetWorkOrderBodyProcessListReqModel parsed = JsonConvert.DeserializeObject<GetWorkOrderBodyProcessListReqModel>(Param.ToString());

            // Created before the try so that both the catch and the deleted-bill branch can return
            // it; on those paths bodydatalist is never assigned.
            GetWorkOrderBodyProcessListResModel resModel = new GetWorkOrderBodyProcessListResModel();
            try
            {
                //替换sql参数
                string strWhere = string.Empty;

                // Only the SQL fragment is added here; the bound value is always wrapped as
                // %processname% further down, so the filter matches the text anywhere inside the
                // process name.
                if (!string.IsNullOrEmpty(parsed.processname))
                {
                    strWhere += " AND p.ProcessName LIKE @processname";

                }


                if (!string.IsNullOrEmpty(parsed.materialbillstatus))
                {
                    // Only the value MaterialAlready adds a condition; any other status leaves the
                    // list unfiltered. The EXISTS keeps a process only if this bill has at least
                    // one BOM material row whose FeedProcessID equals that process.
                    if (parsed.materialbillstatus == "MaterialAlready")
                    {
                        strWhere += " AND EXISTS( SELECT 1 FROM Aps_Bill_WorkOrderBomMaterials where BillID=@BillID and FeedProcessID=body.TaskProcessID) ";

                    }

                }



                // The fragments are spliced in just before ORDER BY, each starting with AND so
                // they chain onto the fixed WHERE. completeratio is completed quantity over the
                // body's planned quantity as a whole percentage: with decimal quantities, 30 done
                // of 40 planned gives 0.75*100 = 75. A zero plan becomes NULL through NULLIF and
                // then 0 through ISNULL. Task rows whose Deleted is not '0' are excluded.
                string sql = $@" SELECT body.BillID,body.DetailID AS detailid,task.BillID AS taskbillid,SortNum,ProcessType,task.TaskProcessID,p.ProcessCode AS taskprocesscode,p.ProcessName AS taskprocessname,body.ReportWorkQtyRatio,
                                        body.ProductionCycle,body.PlanManHour,task.PlanBaseQty,task.CompleteBaseQty,task.GoodBaseQty,task.DefectsBaseQty,task.Complete,
                                        CAST(ISNULL((task.CompleteBaseQty/NULLIF(body.PlanBaseQty,0))*100,0) AS NUMERIC(5,0)) AS completeratio,
                                        task.PlanBeginTime,task.PlanEndTime,
                                        task.RealityBeginTime,task.RealityEndTime,body.Comment 
                                        FROM dbo.Aps_Bill_WorkOrderProcessBody body
										INNER JOIN dbo.Aps_Bill_TaskIndex task ON body.DetailID=task.WorkOrderDetailID AND body.BillID=task.WorkOrderBillID
                                        INNER JOIN dbo.Aps_Bas_Process p ON  task.TaskProcessID=p.ProcessID
                                        WHERE body.BillID=@BillID AND task.Deleted='0'{strWhere} Order by SortNum ASC";


                // The connection string is picked per request from dbname. The using block
                // disposes the context on every exit, including the early return for a deleted
                // bill.
                using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(parsed.dbname)))
                {
                    // Checked before the main query so that a deleted work order yields an error
                    // instead of its leftover process rows.
                    var isdeleted = db.QuerySingle<string>("select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_WorkOrderIndex where BillID=@billid", new { billid = parsed.billid });

                    if (isdeleted == "1")
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "工单已不存在", "", resModel);
                    }

                    // processname is bound even when no LIKE fragment was added. When the LIKE
                    // fragment is present and the name is empty, the pattern becomes %%.
                    var list = db.Query<ReturnWorkOrderBodyProcessList>(sql, new { BillID = parsed.billid, processname = "%" + parsed.processname + "%" }).ToList();
                    if (list.Count > 0)
                    {

                        foreach (var l in list)
                        {
                            // Workers assigned to a process are read by that row's task bill id.
                            // This costs one extra query per process row, so the number of round
                            // trips grows with the number of processes.
                            string allocateduserlistsql = @"select task.LoginID as loginid,asuser.UserName as loginname,task.Comment as comment from Aps_Bill_TaskProducer task
                                                INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
                                                where task.BillID=@BillID";
                            l.allocateduserlist = db.Query<Allocateduser>(allocateduserlistsql, new { BillID = l.taskbillid }).ToList();

                        }

                    }
                    // Assigned even when the query returned nothing, so a bill without matching
                    // processes returns SUCCESS with an empty list.
                    resModel.bodydatalist = list;



                }

                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", resModel); ;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged and returned; the stack trace is not kept.
                Logger.Error("指尖工厂接口：GetWorkOrderBodyProcessList ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", resModel);
            }


        }




        /// <summary>
        /// 工单工序Bom物料
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetWorkOrderBomMaterials()
        {
            // As in the process list, deserialization sits outside the try, so a bad Param is not
            // turned into an ERROR result here.
            GetWorkOrderBomMaterialsReqModel parsed = JsonConvert.DeserializeObject<GetWorkOrderBomMaterialsReqModel>(Param.ToString());

            GetWorkOrderBomMaterialsResModel resModel = new GetWorkOrderBomMaterialsResModel();
            try
            {
                //替换sql参数
                string strWhere = string.Empty;
                string sql = string.Empty;

                // Filters apply only in the non-default modes. When querymode is empty or
                // ByWorkOrderMaterials, strWhere stays empty and every BOM line of the bill is
                // returned.
                if (!string.IsNullOrEmpty(parsed.querymode) && parsed.querymode != "ByWorkOrderMaterials")
                {
                    if (!string.IsNullOrEmpty(parsed.feedprocessid))
                    {
                        strWhere += " and bomBody.FeedProcessID=@FeedProcessID";

                    }

                    if (!string.IsNullOrEmpty(parsed.materialusestatus))
                    {
                        if (parsed.materialusestatus == "MaterialUnfinished")
                        {
                            // Keeps lines still owed. The owed amount is the required quantity
                            // (per-unit quantity times the order's planned quantity) minus the
                            // issued quantity plus the returned quantity. Per-unit 2 and plan 50
                            // require 100; with 80 issued and 10 returned, 100-80+10 = 30, so the
                            // line stays. With 110 issued, the result is -20 and the line is
                            // dropped.
                            strWhere += " and (bomBody.PerBaseQty*woi.PlanBaseQty-bomBody.MaterialBaseQty+bomBody.MaterialBackBaseQty)>0";

                        }
                        if (parsed.materialusestatus == "MaterialAlready")
                        {
                            // Both status checks are separate ifs, but one value can match only
                            // one of them. An unrecognized status adds no condition.
                            strWhere += " and bomBody.MaterialBaseQty>0";

                        }
                    }
                }



                // The three query modes each assign sql on their own. A querymode that matches
                // none of the three names leaves sql as the empty string set above.
                if (string.IsNullOrEmpty(parsed.querymode) || parsed.querymode == "ByWorkOrderMaterials")
                {
                    // In this mode stock is the constant '0'. Quantities are cast to text and
                    // passed through FN_Aps_NumberClearZero, so they reach the result model as
                    // strings.
                    sql = $@" SELECT bomBody.BillID,bomBody.SysID as detailid,bomBody.SortNum,bomBody.PTypeID,p.PTypeCode,p.PTypeName,CAST(p.costmode AS VARCHAR(1)) as costmode,CAST(p.usebatch AS VARCHAR(1)) as usebatch,CAST(p.useserial AS VARCHAR(1)) as useserial,CAST(p.strictserial AS VARCHAR(1)) as strictserial,p.ItemTypeID,
                                        ISNULL(bomBody.FeedProcessID,'') as feedprocessid,ISNULL(pro.ProcessCode,'') as feedprocesscode,ISNULL(pro.ProcessName,'') as feedprocessname, 
                                        dbo.FN_Aps_NumberClearZero(CAST(bomBody.PerBaseQty AS VARCHAR(100))) AS PerBaseQty,bomBody.Comment ,bomBody.GoodsNumber,bomBody.ProduceDate,bomBody.ValidDate,bomBody.erpitemid,p.ErpPID,
                                        dbo.FN_Aps_NumberClearZero(CAST(bomBody.PerBaseQty*woi.PlanBaseQty AS VARCHAR(100))) as needbaseqty,'0' as stockbaseqty,dbo.FN_Aps_NumberClearZero(CAST(bomBody.PerBaseQty*woi.PlanBaseQty-bomBody.MaterialBaseQty+bomBody.MaterialBackBaseQty AS VARCHAR(100))) as unfinishedbaseqty,dbo.FN_Aps_NumberClearZero(CAST(bomBody.MaterialBaseQty AS VARCHAR(100)))as materialbaseqty, dbo.FN_Aps_NumberClearZero(CAST(bomBody.MaterialBackBaseQty AS VARCHAR(100))) as materialbackbaseqty
                                        FROM Aps_Bill_WorkOrderBomMaterials bomBody
                                        INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = bomBody.PTypeID
                                        INNER JOIN dbo.Aps_Bill_WorkOrderIndex woi ON woi.BillID = bomBody.BillID
                                        LEFT JOIN dbo.Aps_Bas_Process pro ON pro.ProcessID=bomBody.FeedProcessID 
                                        WHERE bomBody.BillID=@BillID {strWhere}";


                }

                //物料单
                if (!string.IsNullOrEmpty(parsed.querymode) && parsed.querymode == "ByMaterialBill")
                {
                    // Stock comes from two pre-aggregated joins on Main_GoodsStocks_Qty. When the
                    // line's ErpItemID is 0, the total across all items of the product's ErpPID is
                    // used; otherwise only the total for that PID and item is used. A missing
                    // stock row yields 0.
                    sql = $@" SELECT bomBody.BillID,bomBody.SysID as detailid,bomBody.SortNum,bomBody.PTypeID,p.PTypeCode,p.PTypeName,CAST(p.costmode AS VARCHAR(1)) as costmode,CAST(p.usebatch AS VARCHAR(1)) as usebatch,CAST(p.useserial AS VARCHAR(1)) as useserial,CAST(p.strictserial AS VARCHAR(1)) as strictserial,p.ItemTypeID,
                                        ISNULL(bomBody.FeedProcessID,'') as feedprocessid,ISNULL(pro.ProcessCode,'') as feedprocesscode,ISNULL(pro.ProcessName,'') as feedprocessname, 
                                        dbo.FN_Aps_NumberClearZero(CAST(bomBody.PerBaseQty AS VARCHAR(100))) AS PerBaseQty,bomBody.Comment ,bomBody.GoodsNumber,bomBody.ProduceDate,bomBody.ValidDate,bomBody.erpitemid,p.ErpPID,
                                        dbo.FN_Aps_NumberClearZero(CAST(bomBody.PerBaseQty*woi.PlanBaseQty AS VARCHAR(100))) as needbaseqty,CASE WHEN bomBody.ErpItemID=0 THEN dbo.FN_Aps_NumberClearZero(CAST(ISNULL(sqtyall.SumQty,0) AS VARCHAR(100)))
										ELSE dbo.FN_Aps_NumberClearZero(CAST(ISNULL(sqty.SumQty,0) AS VARCHAR(100))) END  as stockbaseqty,
                                        dbo.FN_Aps_NumberClearZero(CAST(bomBody.PerBaseQty*woi.PlanBaseQty-bomBody.MaterialBaseQty+bomBody.MaterialBackBaseQty AS VARCHAR(100))) as unfinishedbaseqty,dbo.FN_Aps_NumberClearZero(CAST(bomBody.MaterialBaseQty AS VARCHAR(100)))as materialbaseqty, dbo.FN_Aps_NumberClearZero(CAST(bomBody.MaterialBackBaseQty AS VARCHAR(100))) as materialbackbaseqty
                                        FROM Aps_Bill_WorkOrderBomMaterials bomBody
                                        INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = bomBody.PTypeID
                                        INNER JOIN dbo.Aps_Bill_WorkOrderIndex woi ON woi.BillID = bomBody.BillID
                                        LEFT JOIN dbo.Aps_Bas_Process pro ON pro.ProcessID=bomBody.FeedProcessID 
                                        LEFT JOIN (SELECT PID, ItemID ,SUM(Qty) as SumQty from Main_GoodsStocks_Qty GROUP By PID, ItemID )sqty ON sqty.PID=p.ErpPID AND sqty.ItemID=bomBody.ErpItemID
                                        LEFT JOIN (SELECT PID, SUM(Qty) as SumQty from Main_GoodsStocks_Qty GROUP By PID )sqtyall ON sqtyall.PID=p.ErpPID 
                                        WHERE bomBody.BillID=@BillID {strWhere}";


                }


                //物料退料单
                if (!string.IsNullOrEmpty(parsed.querymode) && parsed.querymode == "ByMaterialBackBill")
                {
                    // Here both stock and unfinished quantity are fixed to '0', while the issued
                    // and returned quantities are still computed from the BOM line.
                    sql = $@" SELECT bomBody.BillID,bomBody.SysID as detailid,bomBody.SortNum,bomBody.PTypeID,p.PTypeCode,p.PTypeName,CAST(p.costmode AS VARCHAR(1)) as costmode,CAST(p.usebatch AS VARCHAR(1)) as usebatch,CAST(p.useserial AS VARCHAR(1)) as useserial,CAST(p.strictserial AS VARCHAR(1)) as strictserial,p.ItemTypeID,
                                        ISNULL(bomBody.FeedProcessID,'') as feedprocessid,ISNULL(pro.ProcessCode,'') as feedprocesscode,ISNULL(pro.ProcessName,'') as feedprocessname, 
                                        dbo.FN_Aps_NumberClearZero(CAST(bomBody.PerBaseQty AS VARCHAR(100))) AS PerBaseQty,bomBody.Comment ,bomBody.GoodsNumber,bomBody.ProduceDate,bomBody.ValidDate,bomBody.erpitemid,p.ErpPID,
                                        dbo.FN_Aps_NumberClearZero(CAST(bomBody.PerBaseQty*woi.PlanBaseQty AS VARCHAR(100))) as needbaseqty,'0' as stockbaseqty,'0' as unfinishedbaseqty,dbo.FN_Aps_NumberClearZero(CAST(bomBody.MaterialBaseQty AS VARCHAR(100)))as materialbaseqty, dbo.FN_Aps_NumberClearZero(CAST(bomBody.MaterialBackBaseQty AS VARCHAR(100))) as materialbackbaseqty
                                        FROM Aps_Bill_WorkOrderBomMaterials bomBody
                                        INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = bomBody.PTypeID
                                        INNER JOIN dbo.Aps_Bill_WorkOrderIndex woi ON woi.BillID = bomBody.BillID
                                        LEFT JOIN dbo.Aps_Bas_Process pro ON pro.ProcessID=bomBody.FeedProcessID 
                                        WHERE bomBody.BillID=@BillID {strWhere}";


                }





                using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(parsed.dbname)))
                {
                    // Same deleted-bill check as in the process list, done before any material
                    // rows are read.
                    var isdeleted = db.QuerySingle<string>("select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_WorkOrderIndex where BillID=@billid", new { billid = parsed.billid });

                    if (isdeleted == "1")
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "工单已不存在", "", resModel);
                    }
                    // FeedProcessID is bound in every mode, although only the feed-process filter
                    // refers to it.
                    var list = db.Query<ReturnWorkOrderBomMaterials>(sql, new { BillID = parsed.billid, FeedProcessID = parsed.feedprocessid }).ToList();

                    resModel.materiallist = list;


                    for (int i = 0; i < resModel.materiallist.Count; i++)
                    {
                        // Item names are resolved one row at a time through the same open context.
                        // This loop must stay inside the using block, before db is disposed.
                        resModel.materiallist[i].erpitemname = Common.Utils.GetErpItemName(db, resModel.materiallist[i].erpitemid);
                    }
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", resModel);
            }
            catch (Exception ex)
            {

                Logger.Error("指尖工厂接口：GetWorkOrderBomMaterials ,错误内容:" + ex.Message);
                // resModel may already hold the material list if the failure happened during the
                // name lookup, so the error result can carry partial rows.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", resModel);
            }
        }








    }


}
