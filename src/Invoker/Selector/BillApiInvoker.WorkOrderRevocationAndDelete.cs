/*
 * Handles two work-order actions from the mini app: stepping a work order back to an earlier
 * state, and soft-deleting it. Each method deserializes Param as JSON into its request model and
 * opens a database context from the request's dbname. It then rejects orders already flagged
 * Deleted, runs guarded SQL, reads the BillCode and writes an operation log through
 * SystemApiInvoker.SubmitLog on the same context. Exceptions are caught, written to Logger and
 * returned as an ERROR result carrying the exception message.
 */
using Carpa.Dependency;
using System;
using System.Linq;
using Newtonsoft.Json;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.System;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    /// <summary>
    /// 工单接口
    /// </summary>
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 撤回工单
        /// </summary>
        /// <returns></returns>
        public ExecuteResult SubmitWorkOrderRevocation()
        {
            // The request supplies billid, loginid, dbname and the state being undone
            // (beforeoperatebillstate), plus the fields copied into the log.
            SubmitWorkOrderRevocationReqModel submitWorkOrderRevocationReqModel = JsonConvert.DeserializeObject<SubmitWorkOrderRevocationReqModel>(Param.ToString());

            // This model is returned empty in the success and no-rows results, while the early and
            // exception results carry an empty string instead.
            SubmitWorkOrderRevocationResModel model = new SubmitWorkOrderRevocationResModel();
            try
            {
                string sql = string.Empty;
                string opernote = string.Empty;
                // The state code is guarded in each WHERE clause, so a repeated or stale request
                // matches no row, and a zero count then leads to the plain ERROR result.
                if (submitWorkOrderRevocationReqModel.beforeoperatebillstate == "Canceled")
                {
                    // A cancelled order ('10') gets back the state stored in
                    // BillStateBeforeCancel, and task rows are not touched in this branch.
                    sql = @"UPDATE dbo.Aps_Bill_WorkOrderIndex SET BillState=BillStateBeforeCancel,UpdateTime=GETDATE(),UpdateLoginID=@Loginid WHERE BillID=@BillID and BillState='10' ";
                }
                else if (submitWorkOrderRevocationReqModel.beforeoperatebillstate == "Finished")
                {
                    // Finished ('9') goes back to running ('1') for the work order and its tasks
                    // together; RealityEndTime is cleared so a later finish can set it anew.
                    sql = @"UPDATE dbo.Aps_Bill_WorkOrderIndex SET BillState='1',UpdateTime=GETDATE(),UpdateLoginID=@Loginid,RealityEndTime=NULL WHERE BillID=@BillID and BillState='9'; 
                                 UPDATE dbo.Aps_Bill_TaskIndex SET BillState='1',UpdateTime=GETDATE(),UpdateLoginID=@Loginid,RealityEndTime=NULL WHERE WorkOrderBillID=@BillID AND BillState='9'; ";
                    opernote = $"由已结束状态撤回至执行中状态";
                }
                else if (submitWorkOrderRevocationReqModel.beforeoperatebillstate == "Running")
                {
                    // Running ('1') goes back to not started ('0'), and RealityBeginTime is
                    // cleared on the order and its tasks.
                    sql = @"UPDATE dbo.Aps_Bill_WorkOrderIndex SET BillState='0',UpdateTime=GETDATE(),UpdateLoginID=@Loginid,RealityBeginTime=NULL WHERE BillID=@BillID and BillState='1';
                                 UPDATE dbo.Aps_Bill_TaskIndex SET BillState='0',UpdateTime=GETDATE(),UpdateLoginID=@Loginid,RealityBeginTime=NULL WHERE WorkOrderBillID=@BillID AND BillState='1'; ";
                    opernote = $"由执行中状态撤回至未开始状态";
                }

                // One context serves the checks, the update, the code lookup and the log insert,
                // and the using block disposes it on every return path.
                using (IDbContext context = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(submitWorkOrderRevocationReqModel.dbname)))
                {
                    // Deleted is cast to a one-character string so the flag compares as text, and
                    // only the value "1" is rejected.
                    string deletedSql = @"select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_WorkOrderIndex where BillID=@billid";
                    string deleted = context.QuerySingle<string>(deletedSql, new { billid = submitWorkOrderRevocationReqModel.billid });
                    if (deleted == "1")
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "工单已不存在", "", "");
                    }

                    if (submitWorkOrderRevocationReqModel.beforeoperatebillstate == "Canceled")
                    {
                        // The cancel note can only be built here, because it depends on the
                        // BillStateBeforeCancel value stored on the row. The CASE maps that stored
                        // code to a label, for example '1' gives 执行中 and the note reads
                        // 由已取消状态撤回至执行中状态; an unmapped code yields an empty label.
                        string opernoteSql = @"select  CASE WHEN bill.BillStateBeforeCancel = '0' THEN '未开始'
                                                                                            WHEN bill.BillStateBeforeCancel = '1' THEN '执行中'
                                                                                            WHEN bill.BillStateBeforeCancel = '9' THEN '已结束'
                                                                                            WHEN bill.BillStateBeforeCancel = '10' THEN '已取消'
                                                                                            ELSE '' END AS billstatebefore
                                                                                   from Aps_Bill_WorkOrderIndex bill where bill.BillID = @BillID";
                        string opernotebefore = context.ExecuteScalar<string>(opernoteSql, new { BillID = submitWorkOrderRevocationReqModel.billid });
                        opernote = $"由已取消状态撤回至" + opernotebefore + "状态";
                    }

                    // Execute returns the affected-row count. A positive count means the state
                    // guard matched, and only then is the log written and SUCCESS returned.
                    if (context.Execute(sql, new { BillID = submitWorkOrderRevocationReqModel.billid, Loginid = submitWorkOrderRevocationReqModel.loginid }) > 0)
                    {

                        // BillCode is read only for the log text, giving content such as
                        // 工单编号【code】 followed by the note built above.
                        string selectcodeSql = @"select BillCode from Aps_Bill_WorkOrderIndex where BillID=@BillID";
                        string billCode = context.ExecuteScalar<string>(selectcodeSql, new { BillID = submitWorkOrderRevocationReqModel.billid });
                        string content = $"工单编号【{billCode}】{opernote}";
                        //记录日志
                        var param = new SubmitLogReqModel()
                        {
                            factoryappid = submitWorkOrderRevocationReqModel.factoryappid,
                            dbname = submitWorkOrderRevocationReqModel.dbname,
                            editionname = submitWorkOrderRevocationReqModel.editionname,
                            loginid = submitWorkOrderRevocationReqModel.loginid,
                            OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                            Platform = "MiniApp",
                            IP = "",
                            LogType = "0",
                            OperateType = "6",
                            ModuleType = "WorkOrder",
                            DataID = submitWorkOrderRevocationReqModel.billid,
                            DataCode = billCode,
                            Content = content,
                            Comment = ""
                        };
                        // The log is written with the same open context, with OperateType "6"
                        // marking a revocation and ModuleType "WorkOrder".
                        SystemApiInvoker.SubmitLog(context, param);

                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", model);
                    }
                    // Reached when no row matched the expected current state, so nothing was
                    // changed and nothing is logged.
                    return new ExecuteResult(ResCodeEnum.ERROR, "", "", model);
                }

            }
            catch (Exception e)
            {
                //日志
                Logger.Error("指尖工厂接口：SubmitWorkOrderRevocation ,错误内容:" + e.Message);
                // The exception message becomes the result message, so database errors reach the
                // caller as text.
                return new ExecuteResult(ResCodeEnum.ERROR, e.Message, "", "");
            }
        }

        /// <summary>
        /// 工单删除
        /// </summary>
        /// <returns></returns>
        public ExecuteResult SubmitWorkOrderDelete()
        {
            // The request carries billid, loginid, dbname and the app fields that are copied into
            // the log entry.
            SubmitWorkOrderDeleteReqModel submitWorkOrderDeleteReqModel = JsonConvert.DeserializeObject<SubmitWorkOrderDeleteReqModel>(Param.ToString());
            try
            {
                // All three blocking checks and the delete batch run on this one context, in
                // order.
                using (IDbContext context = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(submitWorkOrderDeleteReqModel.dbname)))
                {
                    string deletedSql = @"select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_WorkOrderIndex where BillID=@billid";
                    // A work order already flagged Deleted is refused before any count query runs.
                    string deleted = context.QuerySingle<string>(deletedSql, new { billid = submitWorkOrderDeleteReqModel.billid });
                    if (deleted == "1")
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "工单已不存在", "", "");
                    }
                    // Only live report rows (Deleted='0') count, and any report data blocks the
                    // delete.
                    string sqlReportWork = "select COUNT(1) from Aps_Bill_ReportWorkBillData where WorkOrderBillID=@billid AND Deleted='0';";
                    //验证是否存在
                    int existsReportWorkCount = context.QueryFirstOrDefault<int>(sqlReportWork, new { billid = submitWorkOrderDeleteReqModel.billid });
                    //是否已有领料/退料
                    string sqlBomMaterials= "select COUNT(1) from Aps_Bill_WorkOrderBomMaterials where BillID=@billid  AND (MaterialBaseQty>0 or MaterialBackBaseQty>0);";
                    //验证是否存在
                    int bomMaterialsCount = context.QueryFirstOrDefault<int>(sqlBomMaterials, new { billid = submitWorkOrderDeleteReqModel.billid });
                    //是否已有完工入库
                    int completionBillFlag = context.QueryFirstOrDefault<int>("SELECT COUNT(1) FROM dbo.Aps_Bill_ErpGenerateCompletionBill WHERE BillID =@billid AND Deleted ='0'", new { billid = submitWorkOrderDeleteReqModel.billid });
                    //删除时判断 - 是否已有报工数据，有报工资数据则无法删除
                    if (existsReportWorkCount>0)
                    {
                        // The checks run in a fixed order, report work first, then material issue
                        // or return, then completion receipt, so only the first blocking reason is
                        // reported.
                        return new ExecuteResult(ResCodeEnum.ERROR, "该工单已经存在报工数据，不允许删除", "", "");
                    }
                    //删除时判断 - 是否已有工单用料中的已领料/已退料数据，有领料/退料数据则无法删除
                    if (bomMaterialsCount > 0)
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "该工单已领料/退料，无法删除", "", "");
                    }
                    //删除时判断 - 是否已有完工入库数据，若存在则不能删除
                    if (completionBillFlag>0)
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "该工单存在完工入库数据，无法删除", "", "");
                    }

                    // Rows are flagged Deleted with the time and the deleting login, except the
                    // process body rows, which are removed outright. The order and task timestamps
                    // use CONVERT style 120, which gives text in the form yyyy-mm-dd hh:mi:ss.
                    string sql = @"
                                            UPDATE dbo.Aps_Bill_WorkOrderIndex SET Deleted='1',DeleteTime=CONVERT(VARCHAR(20),GETDATE(),120),DeleteLoginID=@DeleteLoginID WHERE BillID=@BillID;
                                            UPDATE dbo.Aps_Bill_TaskIndex SET Deleted='1',DeleteTime=CONVERT(VARCHAR(20),GETDATE(),120),DeleteLoginID=@DeleteLoginID WHERE WorkOrderBillID=@BillID AND Deleted='0';
                                            DELETE FROM  dbo.Aps_Bill_WorkOrderProcessBody WHERE BillID=@BillID;
                                            UPDATE dbo.Aps_Bill_ReportWorkBillData SET Deleted='1',DeleteTime=CONVERT(VARCHAR(20),GETDATE(),120),DeleteLoginID=@DeleteLoginID WHERE WorkOrderBillID=@BillID AND Deleted='0'
                                            ";
                    // The affected-row count is ignored here, so success does not depend on how
                    // many rows changed.
                    context.Execute(sql, new { DeleteLoginID = submitWorkOrderDeleteReqModel.loginid, BillID = submitWorkOrderDeleteReqModel.billid });

                    // The soft delete leaves the work order row in place, so its BillCode can
                    // still be read after the batch for the log.
                    string selectcodeSql = @"select BillCode from Aps_Bill_WorkOrderIndex where BillID=@BillID";
                    string billCode = context.ExecuteScalar<string>(selectcodeSql, new { BillID = submitWorkOrderDeleteReqModel.billid });
                    string content = $"删除工单编号【{billCode}】成功";
                    //记录日志
                    var param = new SubmitLogReqModel()
                    {
                        factoryappid = submitWorkOrderDeleteReqModel.factoryappid,
                        dbname = submitWorkOrderDeleteReqModel.dbname,
                        editionname = submitWorkOrderDeleteReqModel.editionname,
                        loginid = submitWorkOrderDeleteReqModel.loginid,
                        OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                        Platform = "MiniApp",
                        IP = "",
                        LogType = "0",
                        OperateType = "5",
                        ModuleType = "WorkOrder",
                        DataID = submitWorkOrderDeleteReqModel.billid,
                        DataCode = billCode,
                        Content = content,
                        Comment = ""
                    };
                    // The log entry uses OperateType "5" to mark a delete, with the same module
                    // and platform values as the revocation log.
                    SystemApiInvoker.SubmitLog(context, param);

                }

                // Success is returned only after the context has been disposed at the end of the
                // using block.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "");
            }
            catch (Exception e)
            {
                //日志
                Logger.Error("指尖工厂接口：SubmitWorkOrderDelete ,错误内容:" + e.Message);
                // Any exception from the queries or the log insert ends here, after the error has
                // been written to Logger.
                return new ExecuteResult(ResCodeEnum.ERROR, e.Message, "", "");
            }
        }
    }
}
