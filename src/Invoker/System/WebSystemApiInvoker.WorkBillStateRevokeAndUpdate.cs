/*
 * Handles three web requests on production work orders: changing a work order's state, priority or
 * deleted flag; reverting a state change; and refreshing an order through a stored procedure. Each
 * method reads its request model from the JSON in Param and opens a database context for the
 * account database named by ZTDBName. It then runs SQL and wraps the outcome in an ExecuteResult,
 * logging any exception and returning an error result instead. WebUpdateWorkBillState writes the
 * current BillState into BillStateBeforeCancel before it changes anything. WebWorkBillRevoke later
 * reads that column to restore a cancelled order, so revoking state '10' depends on that earlier
 * snapshot.
 */
using System;
using System.Data;
using Carpa.Dependency;

using Newtonsoft.Json;

using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Invoker.Basic;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {

        /// <summary>
        /// web : 生产工单的暂停/恢复/完工/取消:
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebUpdateWorkBillState()
        {
            try
            {
                // The request fields used below are Type, StateVal, SyncTaskState, WorkOrderBillID
                // and LoginID, plus ZTDBName, which picks the database.
                UpdateWorkBillStateModel modelWebProductionWorkBillState = JsonConvert.DeserializeObject<UpdateWorkBillStateModel>(Param.ToString());
                using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateDbContext(modelWebProductionWorkBillState.ZTDBName))
                {
                    string updateWorkOrderStatusSql = string.Empty;
                    string updateWorkOrderFieldSql = string.Empty;
                    string updateTaskSql = string.Empty;
                    string DeleteWorkOrder = string.Empty;
                    // The property names of this anonymous object bind to @WorkOrderBillID,
                    // @StateVal and @LoginID in every statement below, so renaming one breaks the
                    // SQL that uses it.
                    var sqlParam = new
                    {
                        WorkOrderBillID = modelWebProductionWorkBillState.WorkOrderBillID,
                        StateVal = modelWebProductionWorkBillState.StateVal,
                        LoginID = modelWebProductionWorkBillState.LoginID
                    };

                    // The snapshot runs before Type is examined. Orders already in state '10' are
                    // skipped, so cancelling twice does not overwrite the earlier state with '10'.
                    db.Execute(@"DECLARE @BeforeBillState INT;
                                 SELECT @BeforeBillState = BillState FROM Aps_Bill_WorkOrderIndex WHERE BillID = @WorkOrderBillID;
                                 UPDATE Aps_Bill_WorkOrderIndex SET BillStateBeforeCancel = @BeforeBillState WHERE BillID  = @WorkOrderBillID AND BillState <> '10'", sqlParam);
                    
                    // "start" always sets BillState '1' and ignores StateVal.
                    if (modelWebProductionWorkBillState.Type == "start")
                    {
                        updateWorkOrderFieldSql = "  BillState = '1',";
                    }
                    else if (modelWebProductionWorkBillState.Type == "priority") //优先级
                    {
                        // Each fragment ends with a comma because it is spliced into the SET list
                        // ahead of UpdateLoginID.
                        updateWorkOrderFieldSql = "  BillPriority = @StateVal,";
                        // The comparison is exact and case-sensitive, so "True" or "1" leaves the
                        // tasks' priority unchanged.
                        if (modelWebProductionWorkBillState.SyncTaskState == "true")
                        {
                            updateTaskSql = string.Format(" UPDATE Aps_Bill_TaskIndex SET BillPriority = @StateVal,UpdateTime = CONVERT(NVARCHAR(50),GETDATE(),120) ,UpdateLoginID = @LoginID WHERE WorkOrderBillID = @WorkOrderBillID");
                        }
                    }
                    else if (modelWebProductionWorkBillState.Type == "over")
                    {
                        // "over", "cancel" and "Nostart" write StateVal as given; this method does
                        // not check which state value is sent.
                        updateWorkOrderFieldSql = "  BillState = @StateVal,";
                    }
                    else if (modelWebProductionWorkBillState.Type == "cancel")
                    {
                        //取消状态
                        updateWorkOrderFieldSql = "  BillState = @StateVal,";
                    }
                    else if (modelWebProductionWorkBillState.Type == "delete")
                    {
                        //删除工单
                        updateWorkOrderFieldSql = "  Deleted = @StateVal,";
                        // The delete guards run in order, and the first one that finds rows
                        // returns its error before any statement in the final batch runs. A
                        // positive issued or returned material quantity blocks deletion.
                        string sql_checkQty = "select COUNT(1) from Aps_Bill_WorkOrderBomMaterials where BillID= @WorkOrderBillID AND (MaterialBaseQty>0 or MaterialBackBaseQty>0);";

                        if (db.QueryFirstOrDefault<int>(sql_checkQty, sqlParam) > 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "该工单已领料/退料，无法删除！");
                        }

                        // Only report rows not flagged Deleted = '0' block deletion.
                        string sql_checkReport = "SELECT COUNT(1) FROM dbo.Aps_Bill_ReportWorkBillData WHERE WorkOrderBillID = @WorkOrderBillID AND Deleted ='0'";
                        if (db.QueryFirstOrDefault<int>(sql_checkReport, sqlParam) > 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "当前工单已经报工,不能进行删除操作！");
                        }

                        string sql_checkrukuBill = "SELECT COUNT(1) FROM dbo.Aps_Bill_ErpGenerateCompletionBill WHERE BillID = @WorkOrderBillID AND Deleted ='0'";
                        if (db.QueryFirstOrDefault<int>(sql_checkrukuBill, sqlParam) > 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "当前工单已经有完工入库数据,若想删除请先删除完工入库数据！");
                        }

                        // Appended after the work-order update in the same batch, it soft-deletes
                        // the order's tasks and report rows and physically removes its BOM
                        // material rows.
                        DeleteWorkOrder = string.Format(@"UPDATE Aps_Bill_TaskIndex SET Deleted='1',DeleteTime = CONVERT(NVARCHAR(50),GETDATE(),120) ,DeleteLoginID = @LoginID WHERE WorkOrderBillID = @WorkOrderBillID AND Deleted ='0'
                                                     UPDATE Aps_Bill_ReportWorkBillData SET Deleted = '1',DeleteTime = CONVERT(NVARCHAR(50),GETDATE(),120) ,DeleteLoginID = @LoginID WHERE WorkOrderBillID = @WorkOrderBillID
                                                     DELETE FROM Aps_Bill_WorkOrderBomMaterials WHERE BillID = @WorkOrderBillID");

                    }
                    else if (modelWebProductionWorkBillState.Type == "Nostart")
                    {
                        updateWorkOrderFieldSql = " BillState = @StateVal,";
                    }
                   
                    // For a Type not matched above, the fragment stays empty and the SET list
                    // holds only UpdateLoginID and UpdateTime. Example with "priority" and sync
                    // on: UPDATE Aps_Bill_WorkOrderIndex SET BillPriority = @StateVal,
                    // UpdateLoginID = … ; UPDATE Aps_Bill_TaskIndex … ; followed by an empty
                    // DeleteWorkOrder.
                    updateWorkOrderStatusSql = string.Format(@" UPDATE  Aps_Bill_WorkOrderIndex SET " + updateWorkOrderFieldSql + " UpdateLoginID = @LoginID ,UpdateTime = CONVERT(NVARCHAR(50),GETDATE(),120) WHERE BillID = @WorkOrderBillID ; "
                        + updateTaskSql +" ; "+ DeleteWorkOrder);

                    // A count above zero means success. Because the first statement matches on
                    // BillID alone, any existing order produces that count.
                    if (db.Execute(updateWorkOrderStatusSql, sqlParam) > 0)
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "success");
                    else
                        return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
                }
            }
            catch (Exception ex)
            {
                // The caller sees only "error"; the exception details go only to the log.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
            }
        }


        /// <summary>
        /// 报工单撤销
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebWorkBillRevoke()
        {
            try
            {
                // Reverts one step of a work order's state, chosen by BeforeRevokeState, which
                // names the state the order is in now.
                WebWorkBillRevokeModel model = JsonConvert.DeserializeObject<WebWorkBillRevokeModel>(Param.ToString());
                using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateDbContext(model.ZTDBName))
                {
                    string sql = string.Empty;
                    // Only "1", "9" and "10" produce SQL; any other value leaves sql empty.
                    if (!string.IsNullOrEmpty(model.BeforeRevokeState))
                    {
                        if (model.BeforeRevokeState == "1")
                        {
                            // Executing goes back to not started, with RealityBeginTime cleared on
                            // the order and its tasks. The BillState = '1' condition makes the
                            // update a no-op if the order has already moved on.
                            sql = @"UPDATE dbo.Aps_Bill_WorkOrderIndex SET BillState='0',UpdateTime=GETDATE(),UpdateLoginID=@Loginid,RealityBeginTime=NULL WHERE BillID=@BillID and BillState='1';
                                 UPDATE dbo.Aps_Bill_TaskIndex SET BillState='0',UpdateTime=GETDATE(),UpdateLoginID=@Loginid,RealityBeginTime=NULL WHERE WorkOrderBillID=@BillID AND BillState='1'; ";
                        }
                        else if (model.BeforeRevokeState == "9")
                        {
                            // Finished goes back to executing, with RealityEndTime cleared on the
                            // order and on its tasks that are still in '9'.
                            sql = @"UPDATE dbo.Aps_Bill_WorkOrderIndex SET BillState='1',UpdateTime=GETDATE(),UpdateLoginID=@Loginid,RealityEndTime=NULL WHERE BillID=@BillID and BillState='9'; 
                                 UPDATE dbo.Aps_Bill_TaskIndex SET BillState='1',UpdateTime=GETDATE(),UpdateLoginID=@Loginid,RealityEndTime=NULL WHERE WorkOrderBillID=@BillID AND BillState='9'; ";
                        }
                        else if (model.BeforeRevokeState == "10")
                        {
                            // Cancelled is restored from the BillStateBeforeCancel snapshot taken
                            // by WebUpdateWorkBillState; task rows are not changed in this branch.
                            sql = @"UPDATE dbo.Aps_Bill_WorkOrderIndex SET BillState=BillStateBeforeCancel,UpdateTime=GETDATE(),UpdateLoginID=@Loginid WHERE BillID=@BillID and BillState='10' ";
                        }
                    }
                    // The SQL uses @BillID and @Loginid, so the property names here must stay as
                    // they are.
                    if (db.Execute(sql, new { BillID = model.WorkBillID, Loginid = model.LoginID }) > 0)
                    {
                        // Maps the snapshot column to a display label for states '0', '1', '9' and
                        // '10', with an empty string for anything else. For revokes from '1' or
                        // '9', this column still holds the value from the last
                        // WebUpdateWorkBillState call, not the state just revoked.
                        string sqlCheckBillState = @"select  CASE WHEN bill.BillStateBeforeCancel = '0' THEN '未开始'
                                                                                            WHEN bill.BillStateBeforeCancel = '1' THEN '执行中'
                                                                                            WHEN bill.BillStateBeforeCancel = '9' THEN '已结束'
                                                                                            WHEN bill.BillStateBeforeCancel = '10' THEN '已取消'
                                                                                            ELSE '' END AS billstatebefore
                                                                                   from Aps_Bill_WorkOrderIndex bill where bill.BillID = @BillID";
                        // The label is returned as the success payload.
                        string revokeResult= db.QueryFirstOrDefault<string>(sqlCheckBillState, new { BillID = model.WorkBillID });
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", revokeResult);
                    }
                    // Zero affected rows means the order was not in the expected state or no
                    // branch applied.
                    return new ExecuteResult(ResCodeEnum.ERROR, "", "", "");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
            }
        }

        /// <summary>
        /// Refreshes one work order by calling PR_Aps_UpdateWorkOrderData and reads the procedure's
        /// status from the first row of the result.
        /// </summary>
        public ExecuteResult WebUpdateWorkOrderData()
        {
            try
            {
                WebMaterialCreateOrderModel model = JsonConvert.DeserializeObject<WebMaterialCreateOrderModel>(Param.ToString());

                using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateDbContext(model.ZTDBName))
                {

                    // The procedure is expected to return the columns ReturnCode and ErrorMessage;
                    // only the first row is read.
                    DataTable dt = db.QueryDataTable("EXEC PR_Aps_UpdateWorkOrderData @BillID", new { BillID = model.BillID });

                    if (dt.Rows.Count > 0)
                    {
                        // ReturnCode "1" means success. Any other code puts ErrorMessage after the
                        // failure prefix in the message argument, and "error" becomes the payload.
                        if (dt.Rows[0]["ReturnCode"].ToString() == "1")
                        {
                            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "success");
                        }
                        else
                            return new ExecuteResult(ResCodeEnum.ERROR, "工单更新失败"+dt.Rows[0]["ErrorMessage"].ToString(), "", "error");
                    }
                }
                // Reached when the procedure returns no rows; the error carries an empty object
                // rather than a string.
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });

            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }

    }
}
