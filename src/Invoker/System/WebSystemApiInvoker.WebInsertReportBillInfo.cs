/*
 * Creates a work report bill from a JSON request held in Param and returns an ExecuteResult. It
 * first checks that the task is not marked deleted and, when a system setting asks for it, that
 * the reported quantity fits within what remains of the task plan. It then builds SQL text and,
 * inside one transaction, inserts the bill header, one row per defect and one row per user-defined
 * field, all tied to a newly generated BillID. If the bill is audited on entry it also moves the
 * work order into production, and it registers the production user on the task. Quantities entered
 * in a product unit are converted to base units with that unit's rate. After commit it calls
 * Utils.CheckTaskWorkOrder, and any exception is logged and reported as a generic error.
 */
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
    public partial class WebSystemApiInvoker : BasicInvoker
    {
        /// <summary>
        /// Web新增报工单
        /// </summary>
        public ExecuteResult WebInsertReportBillInfo()
        {
            // Every failure in this block, including bad JSON, a quantity string that
            // decimal.Parse rejects, or a failing query, ends in the catch below.
            try
            {
                // All quantities on the model arrive as strings and are parsed one by one further
                // down.
                var Model = JsonConvert.DeserializeObject<WebInsertReportBillInfoModel>(Param.ToString());
                // The connection is opened for Model.ZTDBName, while the bill code below is
                // requested for Model.DBName.
                using (var context = Manger.Resolve<IDbContextFactory>().CreateDbContext(Model.ZTDBName))
                {
                    // Deleted is cast to a one-character string, so a deleted task compares equal
                    // to "1" and the request stops before any write.
                    if (context.QuerySingle<string>("select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_TaskIndex where BillID=@billid", new { billid = Model.TaskBillID }) == "1")
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "任务已不存在；", "", "");
                    }
                    // The rate converts one unit of PTypeUnitID into base units of the product;
                    // when no active row matches, the query gives null and the rate falls back to
                    // "1", so quantities are stored unchanged.
                    string UnitRate = context.QuerySingle<string>("select UnitRate from Aps_Bas_PTypeUnit where IsStop=0 and PTypeID=@ptypeid and UnitID=@unitid", new { ptypeid = Model.ProductPTypeID, unitid = Model.PTypeUnitID }) ?? "1";
                    //判断计划上下限
                    if (context.QuerySingle<string>("select ConfigValue from Aps_Sys_ConfigData where ConfigKey='WorkOrderReportWorkCanNotMoreThanPlanBaseQty'").ToLower() == "true")
                    {
                        // Remaining plan in base units, meaning planned minus good minus defective
                        // quantities already recorded on the task.
                        var Taskplandata = context.QuerySingle<decimal>("select (PlanBaseQty-GoodBaseQty-DefectsBaseQty) as yuQty from Aps_Bill_TaskIndex where BillID=@billid", new { billid = Model.TaskBillID });
                        // Example: good "3", defects empty (read as 0), rate "12" gives (3 + 0) ×
                        // 12 = 36; with 30 remaining the check below rejects the report.
                        decimal ReportBaseQty = (decimal.Parse(string.IsNullOrEmpty(Model.GoodUnitQty) ? "0" : Model.GoodUnitQty) + decimal.Parse(string.IsNullOrEmpty(Model.DefectsUnitQty) ? "0" : Model.DefectsUnitQty)) * decimal.Parse(UnitRate);
                        if (Taskplandata < ReportBaseQty)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "系统开启【工序的报工总数不能超过计划数】配置，当前报工数量累计大于任务计划数", "", "");
                        }
                    }
                    // The transaction starts only after both checks, so those reads are not part
                    // of it.
                    var transaction = context.BeginTransaction();
                    StringBuilder strSql = new StringBuilder();
                    StringBuilder strDefectsSql = new StringBuilder();
                    StringBuilder strSqlUserDefined = new StringBuilder();
                    StringBuilder strSql1 = new StringBuilder();
                    StringBuilder strSql2 = new StringBuilder();
                    // The new bill ID is the first 18 characters of a fresh GUID string and is
                    // reused as the link key for the defect and user-defined rows below.
                    string BillID = context.ExecuteScalar<string>("SELECT  LEFT(CAST(NEWID() AS VARCHAR(50)),18)");//新增主表ID
                    // strSql collects column names and strSql1 the matching values in the same
                    // order, each ending with a comma; every column append must stay paired with
                    // its value append or the insert will misalign.
                    strSql.Append("BillID,");
                    strSql1.Append("'" + BillID + "',");
                    strSql.Append("SourceReportWorkBillID,");
                    strSql1.Append("'',");
                    strSql.Append("LoginID,");
                    strSql1.Append("'" + EscapeSqlText(Model.LoginID) + "',");
                    strSql.Append("BillCode,");
                    strSql1.Append("'" + Utils.GetFormalBillCode(Model.DBName, "ReportWork") + "',");
                    strSql.Append("BillDate,");
                    // Style 23 yields a yyyy-mm-dd string, so the bill date carries the server's
                    // date with no time.
                    strSql1.Append("CONVERT(varchar(10), GETDATE(), 23),");
                    strSql.Append("ProductionUserID,");
                    strSql1.Append("'" + EscapeSqlText(Model.ProductionUserID) + "',");
                    strSql.Append("ProductPTypeID,");
                    strSql1.Append("'" + EscapeSqlText(Model.ProductPTypeID) + "',");
                    strSql.Append("WorkOrderBillID,");
                    strSql1.Append("'" + EscapeSqlText(Model.WorkOrderBillID) + "',");
                    strSql.Append("TaskBillID,");
                    strSql1.Append("'" + EscapeSqlText(Model.TaskBillID) + "',");
                    strSql.Append("GoodsNumber,");
                    strSql1.Append("'" + EscapeSqlText(Model.GoodsNumber) + "',");
                    strSql.Append("ProduceDate,");
                    strSql1.Append("'" + EscapeSqlText(Model.ProduceDate) + "',");
                    strSql.Append("ValidDate,");
                    strSql1.Append("'" + EscapeSqlText(Model.ValidDate) + "',");
                    strSql.Append("ErpItemID,");
                    strSql1.Append("'" + EscapeSqlText(Model.ErpItemID) + "',");
                    strSql.Append("TaskProcessID,");
                    strSql1.Append("'" + EscapeSqlText(Model.TaskProcessID) + "',");
                    strSql.Append("PTypeUnitID,");
                    strSql1.Append("'" + EscapeSqlText(Model.PTypeUnitID) + "',");
                    strSql.Append("GoodUnitQty,");
                    // Base quantity is the entered quantity times the unit rate, formatted with up
                    // to eight decimals and no trailing zeros; for example 2.5 × 12 gives "30".
                    string GoodBaseQty = (decimal.Parse(string.IsNullOrEmpty(Model.GoodUnitQty) ? "0" : Model.GoodUnitQty) * decimal.Parse(UnitRate)).ToString("0.########");//良品基本数量
                    // Numeric fields are written as unquoted literals, while text fields are
                    // wrapped in quotes after EscapeSqlText.
                    strSql1.Append(decimal.Parse(string.IsNullOrEmpty(Model.GoodUnitQty) ? "0" : Model.GoodUnitQty) + ",");//良品数量
                    strSql.Append("GoodBaseQty,");
                    strSql1.Append(GoodBaseQty + ",");
                    strSql.Append("DefectsUnitQty,");
                    // Same conversion as for good quantity; an empty defect quantity becomes 0 and
                    // so does its base value.
                    string DefectsBaseQty = (decimal.Parse(string.IsNullOrEmpty(Model.DefectsUnitQty) ? "0" : Model.DefectsUnitQty) * decimal.Parse(UnitRate)).ToString("0.########");//不良品基本数量
                    strSql1.Append(decimal.Parse(string.IsNullOrEmpty(Model.DefectsUnitQty) ? "0" : Model.DefectsUnitQty) + ",");//不良品数量
                    strSql.Append("DefectsBaseQty,");
                    strSql1.Append(DefectsBaseQty + ",");
                    strSql.Append("ReportWorkBeginTime,");
                    strSql1.Append("'" + EscapeSqlText(Model.ReportWorkBeginTime) + "',");
                    strSql.Append("ReportWorkEndTime,");
                    strSql1.Append("'" + EscapeSqlText(Model.ReportWorkEndTime) + "',");
                    strSql.Append("WorkHour,");
                    // Empty work hours or minutes are stored as 0.
                    strSql1.Append(decimal.Parse(string.IsNullOrEmpty(Model.WorkHour) ? "0" : Model.WorkHour) + ",");
                    strSql.Append("WorkMinute,");
                    strSql1.Append(decimal.Parse(string.IsNullOrEmpty(Model.WorkMinute) ? "0" : Model.WorkMinute) + ",");
                    strSql.Append("WagePricingWay,");
                    strSql1.Append("'" + EscapeSqlText(Model.WagePricingWay) + "',");
                    strSql.Append("WagesPrice,");
                    // Unlike the other numeric fields, an empty WagesPrice is not replaced by 0,
                    // so decimal.Parse throws and the catch returns the generic error.
                    strSql1.Append(decimal.Parse(Model.WagesPrice) + ",");
                    strSql.Append("WagesTotal,");
                    strSql1.Append("'" + EscapeSqlText(Model.WagesTotal) + "',");
                    strSql.Append("BillStatus,");
                    // Every bill inserted here gets status '2' whatever the request says.
                    strSql1.Append("'2',");
                    strSql.Append("BillAudit,");
                    strSql1.Append("'" + EscapeSqlText(Model.BillAudit) + "',");
                    // Audit columns are added only for an audited bill; when no audit time is
                    // supplied the database time is used.
                    if (Model.BillAudit == "1")
                    {
                        strSql.Append("AuditLoginID,");
                        strSql1.Append("'" + EscapeSqlText(Model.AuditLoginID) + "',");
                        strSql.Append("AuditTime,");
                        strSql1.Append((!(string.IsNullOrEmpty(Model.AuditTime))) ? "'" + EscapeSqlText(Model.AuditTime) + "'," : "GETDATE(),");

                    }

                    strSql.Append("CreateLoginID,");
                    strSql1.Append("'" + EscapeSqlText(Model.LoginID) + "',");
                    strSql.Append("CreateTime,");
                    strSql1.Append("GETDATE(),");
                    strSql.Append("Explain,");
                    strSql1.Append("'" + EscapeSqlText(Model.Explain) + "',");
                    strSql.Append("Comment,");
                    strSql1.Append("'" + EscapeSqlText(Model.Comment) + "',");


                    // The trailing comma of each list is removed before both lists are wrapped
                    // into one insert statement.
                    strSql2.Append("insert into Aps_Bill_ReportWorkBillData(");
                    strSql2.Append(strSql.ToString().Remove(strSql.Length - 1));
                    strSql2.Append(")");
                    strSql2.Append(" values (");
                    strSql2.Append(strSql1.ToString().Remove(strSql1.Length - 1));
                    strSql2.Append(") ;");
                    if (!string.IsNullOrEmpty(strSql2.ToString()))
                    {
                        // The header row is written first inside the transaction.
                        context.Execute(strSql2.ToString(), null, transaction);
                    }

                    // One insert statement per defect entry is appended to a single batch that
                    // runs after both loops; each row reuses the header's production user, task
                    // process, unit and unit rate.
                    for (int i = 0; i < Model.DefectDataList.Count; i++)
                    {
                        StringBuilder strDefectsSql1 = new StringBuilder();
                        StringBuilder strDefectsSql2 = new StringBuilder();
                        strDefectsSql1.Append("BillID,");
                        strDefectsSql2.Append("'" + BillID + "',");
                        strDefectsSql1.Append("ProductionUserID,");
                        strDefectsSql2.Append("'" + EscapeSqlText(Model.ProductionUserID) + "',");
                        strDefectsSql1.Append("TaskProcessID,");
                        strDefectsSql2.Append("'" + EscapeSqlText(Model.TaskProcessID) + "',");
                        strDefectsSql1.Append("PTypeUnitID,");
                        strDefectsSql2.Append("'" + EscapeSqlText(Model.PTypeUnitID) + "',");
                        strDefectsSql1.Append("DefectsID,");
                        strDefectsSql2.Append("'" + EscapeSqlText(Model.DefectDataList[i].DefectsID) + "',");
                        strDefectsSql1.Append("DefectsUnitQty,");
                        // Example: "4" with a rate of "0.5" gives a base quantity of "2"; an empty
                        // entry is stored as 0.
                        string defectsUnitQty = string.IsNullOrEmpty(Model.DefectDataList[i].DefectsUnitQty) ? "0" : Model.DefectDataList[i].DefectsUnitQty;
                        string baseQty = (decimal.Parse(defectsUnitQty) * decimal.Parse(UnitRate)).ToString("0.########");//不良品基本数量
                        strDefectsSql2.Append(decimal.Parse(defectsUnitQty) + ",");//不良品数量
                        strDefectsSql1.Append("DefectsBaseQty,");
                        // Here the base quantity is written as a quoted string, whereas the header
                        // writes it as a number.
                        strDefectsSql2.Append("'" + baseQty + "',");
                        strDefectsSql1.Append("CreateTime,");
                        strDefectsSql2.Append("GETDATE(),");
                        strDefectsSql1.Append("IsStop,");
                        strDefectsSql2.Append("'0',");
                        strDefectsSql1.Append("Comment,");
                        strDefectsSql2.Append("'',");
                        strDefectsSql.Append("insert into Aps_Bill_ReportWorkBillDefects(");
                        strDefectsSql.Append(strDefectsSql1.ToString().Remove(strDefectsSql1.Length - 1));
                        strDefectsSql.Append(")");
                        strDefectsSql.Append(" values (");
                        strDefectsSql.Append(strDefectsSql2.ToString().Remove(strDefectsSql2.Length - 1));
                        strDefectsSql.Append(") ;");

                    }
                    // User-defined field rows are batched the same way as defects, one insert per
                    // entry, all carrying the new BillID.
                    for (int i = 0; i < Model.DefinedDataList.Count; i++)
                    {
                        StringBuilder strDefinedSql1 = new StringBuilder();
                        StringBuilder strDefinedSql2 = new StringBuilder();
                        strDefinedSql1.Append("BillID,");
                        strDefinedSql2.Append("'" + BillID + "',");
                        strDefinedSql1.Append("UserDefinedID,");
                        strDefinedSql2.Append("'" + EscapeSqlText(Model.DefinedDataList[i].userdefinedid) + "',");
                        strDefinedSql1.Append("UserDefinedValue,");
                        strDefinedSql2.Append("'" + EscapeSqlText(Model.DefinedDataList[i].userdefinedvalue) + "',");
                        strDefinedSql1.Append("CreateTime,");
                        strDefinedSql2.Append("GETDATE(),");
                        strDefinedSql1.Append("Comment,");
                        strDefinedSql2.Append("'',");
                        strSqlUserDefined.Append("insert into Aps_Bill_ReportWorkBillUserDefinedData(");
                        strSqlUserDefined.Append(strDefinedSql1.ToString().Remove(strDefinedSql1.Length - 1));
                        strSqlUserDefined.Append(")");
                        strSqlUserDefined.Append(" values (");
                        strSqlUserDefined.Append(strDefinedSql2.ToString().Remove(strDefinedSql2.Length - 1));
                        strSqlUserDefined.Append(") ;");
                    }
                    // The defect batch is sent only when at least one defect insert was built.
                    if (!string.IsNullOrEmpty(strDefectsSql.ToString()))
                    {
                        context.Execute(strDefectsSql.ToString(), null, transaction);
                    }
                    // With an empty list the user-defined batch is skipped, since its builder
                    // holds no statement.
                    if (Model.DefinedDataList.Count > 0)
                    {
                        context.Execute(strSqlUserDefined.ToString(), null, transaction);
                    }
                    // An audited report starts production on the work order.
                    if (Model.BillAudit == "1")//直接审核，工单则待生产状态变更为生产中
                    {
                        // Only a work order still in state '0' moves to '1'; an existing
                        // RealityBeginTime is kept, otherwise the current time is recorded.
                        string upWorkOrderSql = @"UPDATE dbo.Aps_Bill_WorkOrderIndex SET BillState='1',RealityBeginTime=ISNULL(RealityBeginTime,GETDATE()) where BillID=@BillID AND BillState='0';";
                        context.Execute(upWorkOrderSql, new { BillID = Model.WorkOrderBillID }, transaction);
                    }
                    // When the production user is not yet listed as a producer of the task, the
                    // task is flagged as distributed and the user is added; if the pair already
                    // exists neither change happens.
                    string insertTaskProducerSql = @"IF NOT EXISTS (SELECT 1 FROM Aps_Bill_TaskProducer WHERE BillID=@BillID AND LoginID=@LoginID)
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
                    // The task bill ID and production user are passed as parameters to this
                    // statement.
                    context.Execute(insertTaskProducerSql, new { BillID = Model.TaskBillID, LoginID = Model.ProductionUserID }, transaction);
                    // All inserts and updates above become visible together at this point; an
                    // exception before here skips the commit.
                    context.Commit();
                    // This runs after the commit on the same context, so if it throws the catch
                    // returns an error even though the report rows are already saved.
                    Utils.CheckTaskWorkOrder(context, Model.WorkOrderBillID, Model.TaskBillID, "");
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "新增报工成功", "", "");
                }
            }
            catch (Exception e)
            {
                // The full exception text goes only to the log.
                Logger.Error(e.ToString());
                // The caller gets an empty message with "error" in the last field, not the
                // exception details.
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
            }
        }
    }
}
