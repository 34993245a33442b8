/*
 * Updates and deletes production report bills in a per-account database, chosen by the ZTDBName
 * field of the JSON held in Param. The update path first checks that the task is not deleted. It
 * converts unit quantities to base quantities with the product's unit rate and can enforce a plan
 * cap from configuration. Then, in one transaction, it rewrites the bill row, replaces its defect
 * and user-defined rows, moves the work order to state 1 when audited and registers the producer
 * on the task, and calls Utils.CheckTaskWorkOrder after commit. The delete path sends one T-SQL
 * batch that manages its own transaction. Both methods log any exception and return an error
 * result instead of throwing.
 */
using Carpa;
using Carpa.Web;
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;


namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        #region 修改报工单
        /// <summary>
        /// Reads Param as a WebInsertReportBillInfoModel whose ReportID names the existing bill to
        /// overwrite. Validation queries run before the transaction, so a rejected request writes
        /// nothing.
        /// </summary>
        public ExecuteResult WebUpdateReportBillInfo()
        {
            try
            {
                // A null result from deserialization makes the first member access throw, which
                // the catch below turns into the generic error result.
                WebInsertReportBillInfoModel getReportBill = JsonConvert.DeserializeObject<WebInsertReportBillInfoModel>(Param.ToString());
                StringBuilder strSql = new StringBuilder();

                // One connection serves both the checks and the transaction; the using block
                // disposes it on every return path, including the early rejections.
                using (var dblink = Manger.Resolve<IDbContextFactory>().CreateDbContext(getReportBill.ZTDBName))
                {
                    //检查任务是否存在
                    var istask = dblink.QuerySingle<string>(@"select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_TaskIndex where BillID=@billid", new
                    {
                        billid = getReportBill.TaskBillID
                    });
                    // Only a Deleted value of exactly "1" rejects the request; any other result
                    // lets the update continue.
                    if (istask == "1")
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "任务已不存在；", "", "");
                    }
                    // Looks up the rate among non-stopped units of the product; when the query
                    // yields null the rate falls back to "1", so the entered quantities are stored
                    // as base quantities unchanged.
                    string unitRate = dblink.QuerySingle<string>("select UnitRate from Aps_Bas_PTypeUnit where IsStop=0 and PTypeID=@ptypeid and UnitID=@unitid", new
                    {
                        ptypeid = getReportBill.ProductPTypeID,
                        unitid = getReportBill.PTypeUnitID
                    }) ?? "1";
                    //报工单主表
                    string baseqty = (decimal.Parse(string.IsNullOrEmpty(getReportBill.GoodUnitQty) ? "0" : getReportBill.GoodUnitQty) * decimal.Parse(unitRate)).ToString("0.########");
                    // Empty quantities count as 0 and are multiplied by the rate, then formatted
                    // with up to eight decimals and no trailing zeros: GoodUnitQty "12" with rate
                    // "2.5" gives "30". Non-numeric text makes decimal.Parse throw, which ends in
                    // the catch.
                    string defectsqty = (decimal.Parse(string.IsNullOrEmpty(getReportBill.DefectsUnitQty) ? "0" : getReportBill.DefectsUnitQty) * decimal.Parse(unitRate)).ToString("0.########");
                    //【工序的报工总数不能超过计划数】
                    if (dblink.QuerySingle<string>("select ConfigValue from Aps_Sys_ConfigData where ConfigKey='WorkOrderReportWorkCanNotMoreThanPlanBaseQty'").ToLower() == "true")
                    {
                        // Runs only when the config value, lower-cased, equals "true". The query
                        // gives the task's plan minus the good and defect base quantities already
                        // recorded on it.
                        var noreportbaseqty = dblink.QuerySingle<decimal>(@"select (PlanBaseQty-GoodBaseQty-DefectsBaseQty) as yuQty from Aps_Bill_TaskIndex where BillID=@billid", new
                        {
                            billid = getReportBill.TaskBillID
                        });//任务尚未报工的数量
                        // Reads this bill's stored good plus defect base quantity before it is
                        // overwritten, so the cap check can give back what the bill already used.
                        var aftercountbaseqty = dblink.QuerySingle<decimal>(@"select (GoodBaseQty+DefectsBaseQty) as yuQtyAdd from Aps_Bill_ReportWorkBillData where BillID=@billid", new
                        {
                            billid = getReportBill.ReportID
                        });//报工现有的数量
                        // Allowance is remaining task quantity plus this bill's current quantity.
                        // Example: plan 100, task good 70 and defects 5 leave 25; the bill holds
                        // 10, giving 35; new good 30 plus defects 6 is 36, which exceeds 35 and is
                        // rejected.
                        if (noreportbaseqty + aftercountbaseqty < decimal.Parse(baseqty) + decimal.Parse(defectsqty))
                        {
                            // Returned before the transaction starts, so the bill stays as it was.
                            return new ExecuteResult(ResCodeEnum.ERROR, "系统开启【工序的报工总数不能超过计划数】配置，当前报工数量累计大于任务计划数", "", "");
                        }
                    }



                    // Every write below passes trans; nothing is committed until Commit is reached
                    // after the producer registration.
                    var trans = dblink.BeginTransaction();
                    // sb2 collects one INSERT per defect row; defectParams holds the shared values
                    // plus one indexed entry per row for that batch.
                    StringBuilder sb2 = new StringBuilder();
                    var defectParams = new Dictionary<string, object>();
                    //修改报工单
                    #region 报工单数据修改
                    StringBuilder sb4 = new StringBuilder();
                    // sb4 and definedParams play the same role for the user-defined data rows.
                    var definedParams = new Dictionary<string, object>();

                    // One batch updates the header and deletes every defect and user-defined row
                    // of the bill, so the inserts built below replace the child rows wholesale
                    // instead of merging with them. UpdateTime comes from the server clock.
                    strSql.Append(@"UPDATE dbo.Aps_Bill_ReportWorkBillData SET ProductionUserID=@ProductionUserID,
                                                                                      ProductPTypeID=@ProductPTypeID,
                                                                                      WorkOrderBillID=@WorkOrderBillID,
                                                                                      TaskBillID=@TaskBillID,
                                                                                      GoodsNumber=@GoodsNumber,
                                                                                      ProduceDate=@ProduceDate,
                                                                                      ValidDate=@ValidDate,
                                                                                      ErpItemID=@ErpItemID,
                                                                                      TaskProcessID=@TaskProcessID,
                                                                                      PTypeUnitID=@PTypeUnitID,
                                                                                      GoodUnitQty=@GoodUnitQty,
                                                                                      GoodBaseQty=@GoodBaseQty,
                                                                                      DefectsUnitQty=@DefectsUnitQty,
                                                                                      DefectsBaseQty=@DefectsBaseQty,
                                                                                      ReportWorkBeginTime=@ReportWorkBeginTime,
                                                                                      ReportWorkEndTime=@ReportWorkEndTime,
                                                                                      WorkHour=@WorkHour,
                                                                                      WorkMinute=@WorkMinute,
                                                                                      WagePricingWay=@WagePricingWay,
                                                                                      WagesPrice=@WagesPrice,
                                                                                      WagesTotal=@WagesTotal,
                                                                                      BillAudit=@BillAudit,
                                                                                      AuditLoginID=@AuditLoginID,
                                                                                      AuditTime=@AuditTime,
                                                                                      Explain=@Explain,
                                                                                      UpdateLoginID=@UpdateLoginID,
                                                                                      UpdateTime=GETDATE(),
                                                                                      Comment=@Comment
                                            where BillID=@BillID;
                                            Delete From Aps_Bill_ReportWorkBillDefects where BillID=@BillID;
                                            Delete From Aps_Bill_ReportWorkBillUserDefinedData where BillID=@BillID;    ");
                    // GoodBaseQty and DefectsBaseQty use the computed strings. An empty AuditTime
                    // becomes the local current time as "yyyy-MM-dd HH:mm:ss". UpdateLoginID takes
                    // the caller's LoginID.
                    dblink.Execute(strSql.ToString(), new
                    {
                        BillID = getReportBill.ReportID,
                        ProductionUserID = getReportBill.ProductionUserID,
                        ProductPTypeID = getReportBill.ProductPTypeID,
                        WorkOrderBillID = getReportBill.WorkOrderBillID,
                        TaskBillID = getReportBill.TaskBillID,
                        GoodsNumber = getReportBill.GoodsNumber,
                        ProduceDate = getReportBill.ProduceDate,
                        ValidDate = getReportBill.ValidDate,
                        ErpItemID = getReportBill.ErpItemID,
                        TaskProcessID = getReportBill.TaskProcessID,
                        PTypeUnitID = getReportBill.PTypeUnitID,
                        GoodUnitQty = getReportBill.GoodUnitQty,
                        GoodBaseQty = baseqty,
                        DefectsUnitQty = getReportBill.DefectsUnitQty,
                        DefectsBaseQty = defectsqty,
                        ReportWorkBeginTime = getReportBill.ReportWorkBeginTime,
                        ReportWorkEndTime = getReportBill.ReportWorkEndTime,
                        WorkHour = getReportBill.WorkHour,
                        WorkMinute = getReportBill.WorkMinute,
                        WagePricingWay = getReportBill.WagePricingWay,
                        WagesPrice = getReportBill.WagesPrice,
                        WagesTotal = getReportBill.WagesTotal,
                        BillAudit = getReportBill.BillAudit,
                        AuditLoginID = getReportBill.AuditLoginID,
                        UpdateLoginID = getReportBill.LoginID,
                        AuditTime = string.IsNullOrEmpty(getReportBill.AuditTime) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : getReportBill.AuditTime,
                        Explain = getReportBill.Explain,
                        Comment = getReportBill.Comment
                    }, trans);

                    // These four keys are shared by every defect insert in the batch, so each row
                    // gets the same bill, producer, process and unit.
                    defectParams["BillID"] = getReportBill.ReportID;
                    defectParams["ProductionUserID"] = getReportBill.ProductionUserID;
                    defectParams["TaskProcessID"] = getReportBill.TaskProcessID;
                    defectParams["PTypeUnitID"] = getReportBill.PTypeUnitID;
                    // The loop index is appended to per-row parameter names (@DefectsID0,
                    // @DefectsID1, ...) so all inserts can share one parameter dictionary in a
                    // single batch.
                    for (int i = 0; i < getReportBill.DefectDataList.Count; i++)//多条-报工缺陷数【缺陷数、缺陷数-基本单位、缺陷描述】
                    {
                        // SB1 builds the column list and SB2 the matching value list, each item
                        // ending with a comma that is trimmed afterwards.
                        StringBuilder SB1 = new StringBuilder();
                        StringBuilder SB2 = new StringBuilder();
                        SB1.Append("BillID,");
                        SB2.Append("@BillID,");
                        SB1.Append("ProductionUserID,");
                        SB2.Append("@ProductionUserID,");
                        SB1.Append("TaskProcessID,");
                        SB2.Append("@TaskProcessID,");
                        SB1.Append("PTypeUnitID,");
                        SB2.Append("@PTypeUnitID,");
                        SB1.Append("DefectsID,");
                        SB2.Append("@DefectsID" + i + ",");
                        defectParams["DefectsID" + i] = getReportBill.DefectDataList[i].DefectsID;
                        // An empty defect quantity is stored as "0" rather than left blank.
                        string defectsUnitQty = string.IsNullOrEmpty(getReportBill.DefectDataList[i].DefectsUnitQty) ? "0" : getReportBill.DefectDataList[i].DefectsUnitQty;
                        SB1.Append("DefectsUnitQty,");
                        SB2.Append("@DefectsUnitQty" + i + ",");
                        defectParams["DefectsUnitQty" + i] = defectsUnitQty;
                        // Each defect uses the header's unit rate: "4" with rate "2.5" gives "10".
                        string sbq = (decimal.Parse(defectsUnitQty) * decimal.Parse(unitRate)).ToString("0.########");
                        SB1.Append("DefectsBaseQty,");
                        SB2.Append("@DefectsBaseQty" + i + ",");
                        defectParams["DefectsBaseQty" + i] = sbq;
                        SB1.Append("CreateTime,");
                        // CreateTime, IsStop and Comment are written as SQL literals, not
                        // parameters, so they add no keys to defectParams.
                        SB2.Append("GETDATE(),");
                        SB1.Append("IsStop,");
                        SB2.Append("'0',");
                        SB1.Append("Comment,");
                        SB2.Append("'',");
                        sb2.Append("insert into Aps_Bill_ReportWorkBillDefects(");
                        // Remove drops the trailing comma left by the last appended column; the
                        // values list is trimmed the same way below.
                        sb2.Append(SB1.ToString().Remove(SB1.Length - 1));
                        sb2.Append(")");
                        sb2.Append(" values (");
                        sb2.Append(SB2.ToString().Remove(SB2.Length - 1));
                        // Each statement ends with ";" so N defects produce N inserts in one
                        // batch.
                        sb2.Append(") ;");
                    }
                    // BillID is the only shared key for the user-defined rows.
                    definedParams["BillID"] = getReportBill.ReportID;
                    // Same indexing scheme as the defects, giving @UserDefinedID0,
                    // @UserDefinedValue0 and so on for each row.
                    for (int j = 0; j < getReportBill.DefinedDataList.Count; j++)//多行-报工单自定义数据
                    {
                        StringBuilder SB3 = new StringBuilder();
                        StringBuilder SB4 = new StringBuilder();
                        SB3.Append("BillID,");
                        SB4.Append("@BillID,");
                        SB3.Append("UserDefinedID,");
                        SB4.Append("@UserDefinedID" + j + ",");
                        // IDs and values are copied as received, with no conversion or empty-value
                        // default.
                        definedParams["UserDefinedID" + j] = getReportBill.DefinedDataList[j].userdefinedid;
                        SB3.Append("UserDefinedValue,");
                        SB4.Append("@UserDefinedValue" + j + ",");
                        definedParams["UserDefinedValue" + j] = getReportBill.DefinedDataList[j].userdefinedvalue;
                        SB3.Append("CreateTime,");
                        SB4.Append("GETDATE(),");
                        SB3.Append("Comment,");
                        SB4.Append("'',");
                        sb4.Append("insert into Aps_Bill_ReportWorkBillUserDefinedData(");
                        sb4.Append(SB3.ToString().Remove(SB3.Length - 1));
                        sb4.Append(")");
                        sb4.Append(" values (");
                        sb4.Append(SB4.ToString().Remove(SB4.Length - 1));
                        sb4.Append(") ;");
                    }
                    #endregion
                    #region 执行保存点击时操作，【审核通过：审核人、审核时间、状态：已审核】
                    // With an empty defect list nothing is inserted; because the delete above
                    // already ran, saving with no defects clears them.
                    if (!string.IsNullOrEmpty(sb2.ToString()))
                    {
                        dblink.Execute(sb2.ToString(), defectParams, trans);
                    }
                    // Keyed on the list count rather than the builder; with no rows, the earlier
                    // delete leaves the bill without user-defined data.
                    if (getReportBill.DefinedDataList.Count > 0)
                    {
                        dblink.Execute(sb4.ToString(), definedParams, trans);
                    }



                    //当报工单的状态选择已审核时，自动将工单的状态变更为执行中
                    if (getReportBill.BillAudit == "1")
                    {
                        // Applies when BillAudit is "1". Only a work order still in state '0'
                        // moves to '1'. An existing RealityBeginTime is kept; otherwise the
                        // current server time is stored.
                        string sqlstr = "UPDATE dbo.Aps_Bill_WorkOrderIndex SET BillState='1',RealityBeginTime=ISNULL(RealityBeginTime,GETDATE()) where BillID=@BillID AND BillState='0';";
                        dblink.Execute(sqlstr, new
                        {
                            BillID = getReportBill.WorkOrderBillID
                        }, trans);
                    }
                    //如果报工提交之后的工单任务不在分配表，则说明该工单任务报工后是第一次工序分配，需要进行处理
                    string strqry = @"IF NOT EXISTS (SELECT 1 FROM Aps_Bill_TaskProducer WHERE BillID=@BillID AND LoginID=@LoginID)
                                                                                        BEGIN
                                                                                         update Aps_Bill_TaskIndex set BillDistributedState='1' where BillID=@BillID
                                                                                         INSERT INTO dbo.Aps_Bill_TaskProducer
                                                                                         (BillID,LoginID,CreateTime,UpdateTime,Comment)
                                                                                         VALUES
                                                                                         (   @BillID,        -- BillID - varchar(50)
                                                                                          @LoginID,        -- LoginID - varchar(50)
                                                                                          GETDATE(), -- CreateTime - datetime
                                                                                          GETDATE(), -- UpdateTime - datetime
                                                                                          N'报工提交分配'        -- Comment - nvarchar(1000)
                                                                                         )
                                                                                        END ";
                    // Registers ProductionUserID as a producer of the task and sets
                    // BillDistributedState to '1' only when that pair is absent, so repeated saves
                    // by the same producer change nothing here.
                    dblink.Execute(strqry, new
                    {
                        BillID=getReportBill.TaskBillID,
                        LoginID=getReportBill.ProductionUserID
                    },trans);
                    // Commit is called on the connection, not on the trans object used for the
                    // writes.
                    dblink.Commit();
                    // Runs after commit on the same connection, outside the transaction; if it
                    // throws, the catch returns an error even though the bill changes are already
                    // saved.
                    Utils.CheckTaskWorkOrder(dblink, getReportBill.WorkOrderBillID, getReportBill.TaskBillID, getReportBill.ReportID);
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "修改报工成功", "", "");
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // The full exception text goes only to the log; the caller receives an empty
                // message with "error" as data.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
            }
        }
        #endregion


        #region 删除报工
        /// <summary>
        /// Reads Param as a WebGetReportBillInfo and deletes the bill named by ReportID. All
        /// lookups and state changes happen inside one server-side batch.
        /// </summary>
        public ExecuteResult WebDeletedReport()
        {
            try
            {
                WebGetReportBillInfo getReportBill = JsonConvert.DeserializeObject<WebGetReportBillInfo>(Param.ToString());
                string strSql = string.Empty;
                using (var dblink = Manger.Resolve<IDbContextFactory>().CreateDbContext(getReportBill.ZTDBName))
                {
                    // The batch loads the bill's work order, task and process into variables. It
                    // marks the bill Deleted = '1' (the row remains), hard-deletes its defect rows
                    // and leaves user-defined rows in place. If the bill's process is flagged
                    // LastProcess '1' on the work order, a work order in state '9' returns to '1'
                    // with RealityEndTime cleared. It then runs PR_Aps_CheckTaskWorkOrder, and the
                    // result of @@ERROR just after that call decides between rollback and commit.
                    strSql = string.Format(@"BEGIN TRANSACTION
                                            DECLARE @WorkBillID NVARCHAR(50),@TaskBillID NVARCHAR(50),@TaskProcessID NVARCHAR(50), @LastProcess NVARCHAR(5)
                                            SELECT @WorkBillID = WorkOrderBillID,@TaskBillID = TaskBillID,@TaskProcessID = TaskProcessID  FROM Aps_Bill_ReportWorkBillData WHERE BillID=@BillID;
                                            UPDATE Aps_Bill_ReportWorkBillData SET Deleted ='1' WHERE BillID = @BillID;
                                            DELETE FROM Aps_Bill_ReportWorkBillDefects WHERE BillID=@BillID;
                                            --获取当前删除的报工单对应任务单是否是工单最后一道工序
                                            SELECT TOP 1  @LastProcess = LastProcess FROM Aps_Bill_WorkOrderProcessBody WHERE BillID=@WorkBillID AND TaskProcessID = @TaskProcessID
                                            IF @LastProcess ='1'
                                            BEGIN
                                                --将已结束的工单处理成执行中
                                                UPDATE Aps_Bill_WorkOrderIndex SET BillState='1',RealityEndTime=NULL WHERE BillState='9' AND BillID = @WorkBillID
                                            END
                                            EXEC dbo.PR_Aps_CheckTaskWorkOrder @WorkOrderBillId =@WorkBillID, -- varchar(100)
                                                                               @TaskBillId = @TaskBillID,      -- varchar(100)
                                                                               @ReportWorkBillId = @BillID -- varchar(500)
                                            IF @@ERROR <> 0
                                            BEGIN
                                                ROLLBACK TRANSACTION--回滚事务
                                            END
                                            ELSE
                                            BEGIN
                                                COMMIT TRANSACTION --提交事务
                                            END");
                    // Success is reported only when Execute returns a positive value; any other
                    // value gives the error result without raising an exception.
                    if (dblink.Execute(strSql,new { 
                       BillID=getReportBill.ReportID,
                    })>0)
                    {
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "success");
                    }
                    return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
                }
            }
            catch (Exception ex)
            {
                // As in the update method, the exception is logged and the caller gets the generic
                // error result.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
            }
        }
        #endregion
    }
}
