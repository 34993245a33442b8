/*
 * Deletes a completion report for a work bill in the database named by the request. The path
 * depends on the BillStatus of the first completion-bill row found for the request's SysID. Status
 * "0" flags the report rows deleted and subtracts their quantities and wages from the work-order
 * index. Status "1" also removes the linked ERP receive bill inside a transaction, then resets or
 * reduces the index depending on whether any undeleted reports remain. Failures, including caught
 * exceptions, return an ExecuteResult with ResCodeEnum.ERROR instead of throwing.
 */
using System;
using System.Data;
using System.Linq;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using NPOI.Util;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 删除完工汇报
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebDeletedCompletion()
        {


            try
            {



                // Param is turned into text and parsed into the model, so a malformed body throws
                // here and is handled by the catch below.
                var input = JsonConvert.DeserializeObject<WebDeletedCompletionModel>(Param.ToString());
                // All queries use this one connection, chosen by the ZTDBName in the request. The
                // removal of ERP bills runs in a transaction that commits only once the report is
                // marked deleted; otherwise disposing the connection rolls it back.
                using (var _conn = Manger.Resolve<IDbContextFactory>().CreateDbContext(input.ZTDBName))
                {

                    // Only SysID filters this lookup, so WorkBillID does not affect which row's
                    // status is read, and only row 0 is examined below.
                    DataTable erpBillTab = _conn.QueryDataTable(@"SELECT ErpBillID,BillStatus from  Aps_Bill_ErpGenerateCompletionBill WHERE SysID=@SysID",
                        new { SysID = input.SysID });



                    // With no matching row, control skips to the generic error result at the end.
                    if (erpBillTab.Rows.Count > 0)
                    {
                        // BillStatus is compared as text, so only "0" and "1" are handled, and any
                        // other value reaches the final error result.
                        if (erpBillTab.Rows[0]["BillStatus"].ToString() == "0")
                        {

                            // The Deleted = '0' filter makes a repeated request update nothing, so
                            // the subtraction below is skipped. Its join does not filter on
                            // Deleted, so it still reads the row just flagged; an index good
                            // quantity of 100 with a report GoodBaseQty of 30 becomes 70.
                            if (_conn.Execute("UPDATE Aps_Bill_ErpGenerateCompletionBill SET Deleted = '1' WHERE BillID =@WorkBillID AND SysID =@SysID AND Deleted = '0'",
                                new { WorkBillID = input.WorkBillID, SysID = input.SysID }) > 0)
                            {
                                //更新工单指标
                                _conn.Execute(@"UPDATE dbo.Aps_Bill_WorkOrderIndex SET ErpGenerateCompletionGoodBaseQty=woi.ErpGenerateCompletionGoodBaseQty-egcb.GoodBaseQty,ErpGenerateCompletionDefectsBaseQty=woi.ErpGenerateCompletionDefectsBaseQty-egcb.DefectsBaseQty,ErpGenerateWagesTotal=woi.ErpGenerateWagesTotal-egcb.WagesTotal
                                                    FROM Aps_Bill_WorkOrderIndex woi LEFT JOIN Aps_Bill_ErpGenerateCompletionBill egcb ON woi.BillID = egcb.BillID AND egcb.SysID = @SysID
                                                    where woi.BillID = @WorkBillID;",
                                    new { WorkBillID = input.WorkBillID, SysID = input.SysID });

                                // No transaction is open on this path, so the flag and the index
                                // update each take effect as they run.
                                return new ExecuteResult(ResCodeEnum.SUCCESS, "删除成功", "", "success");
                            }

                        }
                        else if (erpBillTab.Rows[0]["BillStatus"].ToString() == "1")
                        {
                            // ErpBillID is the key shared by the three ERP tables deleted below.
                            var erpBillID = erpBillTab.Rows[0]["ErpBillID"].ToString();
                            _conn.BeginTransaction();

                            // The three deletes run as one batch, and the branch is taken when
                            // Execute reports more than zero affected rows for that batch.
                            if (_conn.Execute("DELETE FROM Bill_SelfMadeReceiveBill where BillNumberId=@ErpBillID;DELETE FROM Bill_SelfMadeReceiveBill_Product where BillNumberId=@ErpBillID;DELETE FROM Bill_SelfMadeIndex where BillNumberId=@ErpBillID;",
                                new { ErpBillID = erpBillID }) > 0)
                            {
                                // Unlike the other flag updates, this one has no Deleted = '0'
                                // filter, so already-flagged rows still match and count toward the
                                // total.
                                if (_conn.Execute("UPDATE Aps_Bill_ErpGenerateCompletionBill SET Deleted = '1' WHERE BillID =@WorkBillID AND SysID =@SysID",
                                    new { WorkBillID = input.WorkBillID, SysID = input.SysID }) > 0)
                                {



                                    //检查当前工单完工汇报是否全部取消了
                                    var countCompletionBill = _conn.ExecuteScalar<string>("SELECT COUNT(1) FROM  Aps_Bill_ErpGenerateCompletionBill WHERE BillID =@WorkBillID AND Deleted = '0'",
                                        new { WorkBillID = input.WorkBillID });
                                    // The count covers every SysID under this work bill and is
                                    // compared as the string "0". Any other undeleted report sends
                                    // the index down the partial-update path.
                                    if (countCompletionBill == "0")
                                    {
                                        // When no report remains, the index status and all three
                                        // totals are set to 0 outright instead of being reduced by
                                        // subtraction.
                                        _conn.Execute("UPDATE Aps_Bill_WorkOrderIndex SET ErpGenerateStatus=0,ErpGenerateCompletionGoodBaseQty=0,ErpGenerateCompletionDefectsBaseQty=0,ErpGenerateWagesTotal=0 WHERE BillID =@WorkBillID",
                                            new { WorkBillID = input.WorkBillID });
                                    }
                                    else
                                    {
                                        //部分更新工单指标
                                        _conn.Execute(@"UPDATE dbo.Aps_Bill_WorkOrderIndex SET ErpGenerateCompletionGoodBaseQty=woi.ErpGenerateCompletionGoodBaseQty-egcb.GoodBaseQty,ErpGenerateCompletionDefectsBaseQty=woi.ErpGenerateCompletionDefectsBaseQty-egcb.DefectsBaseQty,ErpGenerateWagesTotal=woi.ErpGenerateWagesTotal-egcb.WagesTotal
                                                    FROM Aps_Bill_WorkOrderIndex woi LEFT JOIN Aps_Bill_ErpGenerateCompletionBill egcb ON woi.BillID = egcb.BillID AND egcb.SysID = @SysID
                                                    where woi.BillID = @WorkBillID;",
                                            new { WorkBillID = input.WorkBillID, SysID = input.SysID });

                                    }

                                    _conn.Commit();
                                    return new ExecuteResult(ResCodeEnum.SUCCESS, "删除成功", "", "success");


                                }
                            }
                            else
                            {
                                // Reached when the ERP deletes removed nothing, with the
                                // transaction still open. Only the exact text "false" takes the
                                // fallback; a missing key or any other value returns the error
                                // below.
                                if (_conn.ExecuteScalar<string>("SELECT ConfigValue from  Aps_Sys_ConfigData WHERE ConfigKey='DeleteBillLinkageDeleteGenerateErpBill';") ==
                                    "false")
                                {

                                    // As on the status "0" path, an already-flagged report updates
                                    // nothing here, and control falls to the final error result.
                                    if (_conn.Execute("UPDATE Aps_Bill_ErpGenerateCompletionBill SET Deleted = '1' WHERE BillID =@WorkBillID AND SysID =@SysID AND Deleted = '0'",
                                        new { WorkBillID = input.WorkBillID, SysID = input.SysID }) > 0)
                                    {
                                        //部分更新工单指标
                                        _conn.Execute(@"UPDATE dbo.Aps_Bill_WorkOrderIndex SET ErpGenerateCompletionGoodBaseQty=woi.ErpGenerateCompletionGoodBaseQty-egcb.GoodBaseQty,ErpGenerateCompletionDefectsBaseQty=woi.ErpGenerateCompletionDefectsBaseQty-egcb.DefectsBaseQty,ErpGenerateWagesTotal=woi.ErpGenerateWagesTotal-egcb.WagesTotal
                                                    FROM Aps_Bill_WorkOrderIndex woi LEFT JOIN Aps_Bill_ErpGenerateCompletionBill egcb ON woi.BillID = egcb.BillID AND egcb.SysID = @SysID
                                                    where woi.BillID = @WorkBillID;",
                                            new { WorkBillID = input.WorkBillID, SysID = input.SysID });
                                        _conn.Commit();
                                        // The code is SUCCESS, and only this last argument
                                        // separates the case where the ERP bill was not removed
                                        // from a full deletion.
                                        return new ExecuteResult(ResCodeEnum.SUCCESS, "删除成功", "", "erp单据删除失败，指尖工厂单据删除成功");
                                    }
                                }
                                else
                                {
                                    // Nothing was deleted, so the result code is ERROR.
                                    return new ExecuteResult(ResCodeEnum.ERROR, "删除失败", "", "erp单据和指尖工厂单据均删除失败");
                                }

                            }
                        }
                    }

                    // Shared error result for no matching row, an unhandled status, or a flag
                    // update that matched nothing.
                    return new ExecuteResult(ResCodeEnum.ERROR, "更新失败", "", "error");
                }
            }
            catch (Exception e)
            {
                // The full exception text, including its stack trace, is logged, while the caller
                // receives an error result with an empty message.
                Logger.Error(e.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
            }

        }







    }
}
