/*
 * Two read-only work order endpoints that each deserialize the JSON request in Param, open a
 * database context for the named database and check the work order's Deleted flag before reading
 * anything else. If the flag is "1", each endpoint stops with an error that still carries its
 * empty response model. Otherwise one endpoint loads the user-defined field values and the other
 * builds the full bill head and fills in two extra fields. Exceptions inside the try block are
 * logged and turned into an error result with an empty string as data. Both methods share the same
 * result shape.
 */
using TelriDor.MiniAppService.Invoker.Basic;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    using Carpa.Dependency;
    using TelriDor.DbConnection;
    using TelriDor.MiniAppService.Common;
    using TelriDor.MiniAppService.Dto;
    using TelriDor.MiniAppService.Dto.Enum.WeChat;
    using TelriDor.MiniAppService.Dto.Input.Bill;
    using TelriDor.MiniAppService.Dto.Output.Bill;
    using Newtonsoft.Json;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;

    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 获取工单自定义数据
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetWorkOrderUserDefinedData()
        {
            // Deserialization runs before the try block, so malformed request JSON is not caught
            // or logged here and is thrown to the caller.
            GetWorkOrderUserDefinedDataReqModel model = JsonConvert.DeserializeObject<GetWorkOrderUserDefinedDataReqModel>(Param.ToString());
            // The model is created up front so that the "deleted" early return can send it back
            // with its list still unset.
            GetWorkOrderUserDefinedDataResModel resModel = new GetWorkOrderUserDefinedDataResModel();
            try
            {
                // The inner join keeps only values whose UserDefinedID still has a matching row in
                // the work order field configuration, so values for fields missing from that table
                // are left out.
                var sSql = @"SELECT asu.UserDefinedID,asu.UserDefinedType,abw.UserDefinedValue FROM Aps_Bill_WorkOrderUserDefinedData abw
                                      INNER JOIN Aps_Sys_UserDefinedConfig_WorkOrder asu ON abw.UserDefinedID = asu.UserDefinedID
                                      WHERE abw.BillID = @BillID";//获取工单自定义数据
                // Deleted is cast to a one-character string so it can be compared with "1" in C#
                // whatever the column's storage type.
                var billIndexSql = "select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_WorkOrderIndex where BillID=@billid";
                // The connection string is chosen per request from dbname, so each call works
                // against the database the client names.
                using (var ctx = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(model.dbname)))
                {
                    var deleted = ctx.QuerySingle<string>(billIndexSql, new { billid = model.billid });
                    // Only "1" counts as deleted; any other value lets the query go on.
                    if (deleted == "1")
                        return new ExecuteResult(ResCodeEnum.ERROR, "工单已不存在", "", resModel);
                    // The list holds one UserDefinedData per matching row; a bill with no stored
                    // values yields an empty list.
                    resModel.userdefineddatalist = ctx.Query<UserDefinedData>(sSql, new { BillID = model.billid }).ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"指尖工厂接口：GetWorkOrderUserDefinedData ,错误内容:" + ex.Message);
                // On failure the data slot is an empty string rather than the response model, so
                // callers get no partial list.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", "");
            }
            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", resModel);
        }

        /// <summary>
        /// 获取工单表头
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetWorkOrderBillHead()
        {
            // As in the method above, a malformed request is thrown before the try block.
            GetWorkOrderBillHeadReqModel model = JsonConvert.DeserializeObject<GetWorkOrderBillHeadReqModel>(Param.ToString());
            GetWorkOrderBillHeadResModel resModel = new GetWorkOrderBillHeadResModel();
            try
            {
                // The batch first looks up the source bill only when BillSource is '5', then
                // fetches that bill's code from the sales order, manufacturing task or sales
                // outbound index according to SourceBillType; for any other source the code stays
                // NULL. The head query inner-joins the product type, so a work order without a
                // product row returns nothing. Unit data comes from the product's default unit
                // (IsDefault='1'). Quantities are cast to text and passed through
                // FN_Aps_NumberClearZero. Times use CONVERT style 120 cut to 16 characters, giving
                // year-month-day hour:minute with no seconds. A bill is 'Overdue' only when its
                // state is '0' or '1' and its planned end is earlier than the current time.
                // Priority and state codes map to names, and unknown codes map to an empty string;
                // priority '1', for example, yields ''.
                var sSql = @"DECLARE @SourceBillCode NVARCHAR(50),@BillType NVARCHAR(50),@SourceBillID NVARCHAR(50),@BillTypeName  NVARCHAR(100)
                                        SELECT @BillType =  SourceBillType,@SourceBillID = SourceBillID FROM dbo.Aps_Bill_WorkOrderIndex WHERE BillID = @BillID AND BillSource ='5'
                                        IF @BillType = 'SaleOrder'
                                        BEGIN
	                                        SELECT @SourceBillCode = BillCode FROM dbo.Bill_OrderIndex WHERE BillNumberId=@SourceBillID
	                                        SET @BillTypeName = '销售订单'
                                        END
                                        ELSE IF @BillType='ManufactureTaskBill'
                                        BEGIN
                                            SELECT @SourceBillCode = BillCode FROM dbo.Bill_SelfMadeOrderIndex WHERE BillNumberId=@SourceBillID
	                                        SET @BillTypeName = '生产任务单'
                                        END
                                        ELSE IF @BillType='SaleBill'
                                        BEGIN
                                            SELECT @SourceBillCode = BillCode FROM dbo.Bill_SaleIndex WHERE BillNumberId=@SourceBillID
	                                        SET @BillTypeName = '销售出库单'
                                        END
                                        SELECT 
                                        bill.BillSource,bill.sourcebilltype,bill.sourcebillid,bill.sourcedetailid,@SourceBillCode as sourcebillcode,
                                        bill.BillID,bill.BillCode,bill.BillDate AS billdate,CAST(bill.strictprocess AS VARCHAR(1)) as strictprocess,
                                        p.ErpPID AS producterppid,bill.ProductPTypeID AS productptypeid,p.PTypeCode AS productptypecode,p.PTypeName AS productptypename,
                                        p.standard,p.type,p.area,p.ItemTypeID,CAST(p.costmode AS VARCHAR(1)) as costmode,CAST(p.usebatch AS VARCHAR(1)) as usebatch,CAST(p.useserial AS VARCHAR(1)) as useserial,CAST(p.strictserial AS VARCHAR(1)) as strictserial,
                                        bill.GoodsNumber,
                                        bill.ProduceDate,
                                        bill.ValidDate,
                                        abp.UnitID AS baseunitid,
										abp.ErpUID AS baseerpuid, 
										abu.UnitName AS baseunitname,
                                        dbo.FN_Aps_NumberClearZero(CAST(bill.PlanBaseQty AS VARCHAR(100))) AS PlanBaseQty,
                                        dbo.FN_Aps_NumberClearZero(CAST(bill.CompleteBaseQty AS VARCHAR(100))) AS CompleteBaseQty,
                                        dbo.FN_Aps_NumberClearZero(CAST(bill.GoodBaseQty AS VARCHAR(100))) AS GoodBaseQty,
                                        dbo.FN_Aps_NumberClearZero(CAST(bill.DefectsBaseQty AS VARCHAR(100))) AS DefectsBaseQty,
                                        bill.erpitemid,--bpl.FullName AS erpitemname,
                                        CONVERT(VARCHAR(16),bill.PlanBeginTime,120)  AS PlanBeginTime,        
                                        CONVERT(VARCHAR(16),bill.PlanEndTime,120)  AS PlanEndTime,     
                                        CONVERT(VARCHAR(16),bill.RealityBeginTime,120)  AS RealityBeginTime,     
                                        CONVERT(VARCHAR(16),bill.RealityEndTime,120)  AS RealityEndTime,     
                                        '' AS productimgsmallurl,
                                        CASE WHEN (bill.BillState='0' OR bill.BillState='1') AND bill.planendtime<GETDATE() THEN 'Overdue' 
                                        ELSE 'Normal' END as billoverdue,
                                        CASE
                                        WHEN bill.BillPriority = '0' THEN 'Normal'
                                        WHEN bill.BillPriority = '2' THEN 'Queue'
                                        WHEN bill.BillPriority = '3' THEN 'Urgency'
                                        WHEN bill.BillPriority = '-1' THEN 'Stop'
                                        ELSE '' END AS billpriority,
                                        CASE
                                        WHEN bill.BillState = '0' THEN 'NotStarted'
                                        WHEN bill.BillState = '1' THEN 'Running'
                                        WHEN bill.BillState = '9' THEN 'Finished'
                                        WHEN bill.BillState = '10' THEN 'Canceled'
                                        ELSE '' END AS billstate,bill.TaskQty,bill.ProcessQty,bill.CreateLoginID,createuser.UserName AS createloginname,bill.CreateTime,
                                        bill.UpdateLoginID,updateuser.UserName AS updateloginname,bill.UpdateTime,bill.Comment,CAST(bill.erpgeneratestatus as VARCHAR(1)) as erpgeneratestatus,
                                        dbo.FN_Aps_NumberClearZero(CAST(bill.erpgeneratecompletiongoodbaseqty AS VARCHAR(100))) AS erpgeneratecompletiongoodbaseqty,
                                        dbo.FN_Aps_NumberClearZero(CAST(bill.erpgeneratecompletiondefectsbaseqty AS VARCHAR(100))) AS erpgeneratecompletiondefectsbaseqty,
                                        dbo.FN_Aps_NumberClearZero(CAST(bill.erpgeneratewagestotal AS VARCHAR(100))) AS erpgeneratewagestotal
                                        FROM dbo.Aps_Bill_WorkOrderIndex bill
                                        INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = bill.ProductPTypeID
                                        LEFT JOIN dbo.Aps_Sys_User createuser ON bill.CreateLoginID = createuser.LoginID
                                        LEFT JOIN dbo.Aps_Sys_User updateuser ON bill.UpdateLoginID = updateuser.LoginID
                                        LEFT JOIN dbo.Aps_Bas_PTypeUnit abp ON p.PTypeID=abp.PTypeID AND abp.IsDefault='1'
										LEFT JOIN dbo.Aps_Bas_Unit abu ON abp.UnitID=abu.UnitID
                                        LEFT JOIN Bas_PType_Item bpl ON bill.erpitemid=bpl.ItemID
                                        where bill.BillID=@BillID ";//获取工单表头
                // This is the same deleted-flag probe as in GetWorkOrderUserDefinedData, kept
                // separate from the head batch so a deleted order returns a clear message.
                var billIndexSql = "select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_WorkOrderIndex where BillID=@billid";

                using (var ctx = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(model.dbname)))
                {
                    // The flag check runs first, so no head or count queries run for a deleted
                    // order.
                    var deleted = ctx.QuerySingle<string>(billIndexSql, new { billid = model.billid });
                    if (deleted == "1")
                        return new ExecuteResult(ResCodeEnum.ERROR, "工单已不存在", "", resModel);
                    // QueryFirstOrDefault takes the first row the batch returns.
                    resModel.billheaddata = ctx.QueryFirstOrDefault<WorkOrderBillHeadData>(sSql, new { BillID = model.billid });
                    // The two lines below fill fields that the head query does not select, so they
                    // must run after billheaddata is assigned. This line counts only report work
                    // bills with Deleted='0' that point to this work order, and stores the number
                    // as a string, for example 3 becomes "3".
                    resModel.billheaddata.reportworkbillcount = ctx.QuerySingle<int>("select count(1) from Aps_Bill_ReportWorkBillData where WorkOrderBillID=@BillID AND Deleted='0'", new { BillID = model.billid }).ToString();
                    // The item name is looked up through the open context from the erpitemid the
                    // head query returned.
                    resModel.billheaddata.erpitemname = Utils.GetErpItemName(ctx, resModel.billheaddata.erpitemid);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace or the request values.
                Logger.Error($"指尖工厂接口：GetWorkOrderBillHead ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", "");
            }
            // Success returns the head with the report count and item name added.
            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", resModel);
        }
    }
}
