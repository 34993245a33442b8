/*
 * Records production work reports for a task. The request is deserialized, and the task is checked
 * for deletion; on edit, the earlier report is checked too. An optional limit stops reported
 * quantities from exceeding what the task still has open. SQL text is then built for one master
 * row per report entry, plus its defect rows and user-defined rows, and on edit the earlier report
 * is soft-deleted and its child rows removed first, so each save replaces the whole report. All
 * writes share one transaction, including linking each production user to the task and starting
 * the work order for a new audited report; a task/work-order check runs after commit.
 */
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 提交报工单
        /// </summary>
        /// <returns></returns>
        public TelriDor.MiniAppService.Dto.ExecuteResult SubmitReportWorkBillData()
        {
            // Param holds the JSON request; this runs before either try block, so a malformed body
            // is not turned into an ExecuteResult here.
            var inputData = JsonConvert.DeserializeObject<SubmitReportWorkBillDataReqModel>(Param.ToString());
            var dict = new Dictionary<string, object>();

            try
            {
                // The connection string is looked up by the request's database name, and the using
                // block disposes the context on every return path, including the early error
                // returns.
                using (TelriDor.DbConnection.IDbContext iDbContext = Manger.Resolve<TelriDor.DbConnection.IDbContextFactory>().CreateDbContext(TelriDor.DbConnection.ConnectionUtils.GetConnectionString(inputData.dbname)))
                {
                    try
                    {
                        // The task's Deleted flag is read as a one-character string; only the
                        // value "1" rejects the request, so any other result lets the submission
                        // continue. This check runs before the transaction is opened.
                        if (iDbContext.QuerySingle<string>(@"select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_TaskIndex where BillID=@billid", new { billid = inputData.billheaddata.taskbillid }) == "1")
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, $"任务已不存在；", "", dict);
                        }

                        // Every later Execute passes this transaction, so the soft delete, all
                        // inserts, the producer links and the work-order update commit or roll
                        // back together.
                        var TransAction = iDbContext.BeginTransaction();

                        #region 判断修改的数据是否已经被删除了
                        // editbill "1" means the request replaces an existing report identified by
                        // editbillid; any other value takes the new-report branch here, while the
                        // work-order step further down requires exactly "0".
                        if (inputData.billheaddata.editbill == "1")
                        {
                            // The earlier report must still be live; if its Deleted flag is "1"
                            // the edit is refused.
                            if (iDbContext.QuerySingle<string>(@"select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_ReportWorkBillData where BillID=@billid", new { billid = inputData.billheaddata.editbillid }) == "1")
                            {
                                return new ExecuteResult(ResCodeEnum.ERROR, $"修改的报工数据已不存在；", "", dict);
                            }

                            #region 判断让工序的报工总数不能超过计划数是否开启了让
                            // The limit applies only when this config value reads "true" in any
                            // letter case; the same check is repeated in the new-report branch
                            // below.
                            if (iDbContext.QuerySingle<string>(@"select ConfigValue from Aps_Sys_ConfigData where ConfigKey='WorkOrderReportWorkCanNotMoreThanPlanBaseQty'").ToLower() == "true")
                            {
                                // Open quantity on the task is planned minus already reported good
                                // and defective base quantities, read as text and parsed below.
                                string shbillnum = iDbContext.QuerySingle<string>(@"select PlanBaseQty-GoodBaseQty-DefectsBaseQty from Aps_Bill_TaskIndex where Deleted=0 and BillID=@billid", new { billid = inputData.billheaddata.taskbillid });//任务剩余数量
                                // The earlier report's own good plus defective total is added back
                                // because that report is about to be soft-deleted and replaced, so
                                // its quantities do not count against the new ones.
                                var bhe = iDbContext.QuerySingle<string>("select SUM(GoodBaseQty + DefectsBaseQty) AS HeQty from Aps_Bill_ReportWorkBillData where BillID=@BillID", new { BillID = inputData.billheaddata.editbillid });//报工单总数
                                // Each entry contributes its good plus defective base quantity,
                                // with empty strings counted as 0; decimal.Parse uses the current
                                // culture, and a value it cannot read throws into the generic
                                // error below.
                                decimal reportworknum = inputData.reportworkdatalist.Sum(p => decimal.Parse(!string.IsNullOrEmpty(p.goodbaseqty) ? p.goodbaseqty : "0") + decimal.Parse(!string.IsNullOrEmpty(p.defectsbaseqty) ? p.defectsbaseqty : "0"));
                                // Example: plan 100, good 70, defects 5 gives 25 open; the earlier
                                // report held 10, so the allowance is 35; a new total of 36 is
                                // refused and 35 is accepted.
                                if ((decimal.Parse(shbillnum) + decimal.Parse(bhe)) < reportworknum)
                                {
                                    return new ExecuteResult(ResCodeEnum.ERROR, $"系统开启【工序的报工总数不能超过计划数】配置，当前报工数量累计大于任务计划数", "", dict);
                                }
                            }
                            #endregion

                            // The old master row is only flagged deleted, so it stays readable for
                            // the CreateLoginID/CreateTime subqueries below, while its
                            // user-defined and defect rows are removed outright; the new rows
                            // record editbillid as SourceReportWorkBillID.
                            string updatereportworkbilldata_str = @"UPDATE dbo.Aps_Bill_ReportWorkBillData SET Deleted='1',DeleteTime=GETDATE() WHERE BillID=@BillID;
                                                   DELETE FROM Aps_Bill_ReportWorkBillUserDefinedData WHERE BillID=@BillID;
                                                   DELETE FROM Aps_Bill_ReportWorkBillDefects WHERE BillID=@BillID;";
                            iDbContext.Execute(updatereportworkbilldata_str, new { BillID = inputData.billheaddata.editbillid }, TransAction);
                        }
                        else
                        {
                            #region 判断让工序的报工总数不能超过计划数是否开启了让
                            if (iDbContext.QuerySingle<string>(@"select ConfigValue from Aps_Sys_ConfigData where ConfigKey='WorkOrderReportWorkCanNotMoreThanPlanBaseQty'").ToLower() == "true")
                            {
                                string shbillnum = iDbContext.QuerySingle<string>(@"select PlanBaseQty-GoodBaseQty-DefectsBaseQty from Aps_Bill_TaskIndex where Deleted=0 and BillID=@billid", new { billid = inputData.billheaddata.taskbillid });//任务剩余数量
                                decimal reportworknum = inputData.reportworkdatalist.Sum(p => decimal.Parse(!string.IsNullOrEmpty(p.goodbaseqty) ? p.goodbaseqty : "0") + decimal.Parse(!string.IsNullOrEmpty(p.defectsbaseqty) ? p.defectsbaseqty : "0"));
                                // For a new report nothing is added back, so the new total must
                                // fit within the task's open quantity: with 25 open, 26 is
                                // refused.
                                if (decimal.Parse(shbillnum) < reportworknum)
                                {
                                    return new ExecuteResult(ResCodeEnum.ERROR, $"系统开启【工序的报工总数不能超过计划数】配置，当前报工数量累计大于任务计划数", "", dict);
                                }
                            }
                            #endregion
                        }
                        #endregion
                        // Statements for all entries are appended to these three builders, and
                        // each builder runs as a single batch after the loop, in master, defect,
                        // user-defined order.
                        StringBuilder BillData = new StringBuilder();
                        StringBuilder Defect = new StringBuilder();
                        StringBuilder UserData = new StringBuilder();

                        for (int i = 0; i < inputData.reportworkdatalist.Count; i++)
                        {
                            StringBuilder strSql1 = new StringBuilder();
                            StringBuilder strSql2 = new StringBuilder();
                            // A fresh GUID is the fallback key when the entry carries no billid;
                            // the same choice is repeated for the defect and user-defined rows so
                            // they share the master row's key.
                            string billid = Guid.NewGuid().ToString();
                            #region 插入报工单主表
                            // strSql1 collects column names and strSql2 the matching values in the
                            // same order; every piece ends with a comma, and the last comma is
                            // stripped on assembly, so column and value order must stay paired
                            // when adding fields.
                            strSql1.Append("BillID,");
                            strSql2.Append("'" + SqlText(!string.IsNullOrEmpty(inputData.reportworkdatalist[i].billid) ? inputData.reportworkdatalist[i].billid : billid) + "',");

                            strSql1.Append("SourceReportWorkBillID,");
                            strSql2.Append("'" + SqlText(inputData.billheaddata.editbillid) + "',");

                            strSql1.Append("LoginID,");
                            strSql2.Append("'" + SqlText(inputData.loginid) + "',");

                            strSql1.Append("BillCode,");
                            // A bill code is requested once per entry, so a report with several
                            // entries asks for several codes.
                            strSql2.Append("'" + Utils.GetFormalBillCode(inputData.dbname, "ReportWork") + "',");

                            strSql1.Append("BillDate,");
                            strSql2.Append("'" + SqlText(inputData.billheaddata.billdate) + "',");

                            strSql1.Append("ProductionUserID,");
                            strSql2.Append("'" + SqlText(inputData.reportworkdatalist[i].productionuserid) + "',");

                            strSql1.Append("ProductPTypeID,");
                            strSql2.Append("'" + SqlText(inputData.billheaddata.productptypeid) + "',");

                            strSql1.Append("WorkOrderBillID,");
                            strSql2.Append("'" + SqlText(inputData.billheaddata.workorderbillid) + "',");

                            strSql1.Append("TaskBillID,");
                            strSql2.Append("'" + SqlText(inputData.billheaddata.taskbillid) + "',");

                            strSql1.Append("GoodsNumber,");
                            strSql2.Append("'" + SqlText(inputData.billheaddata.goodsnumber) + "',");

                            strSql1.Append("ProduceDate,");
                            strSql2.Append("'" + SqlText(inputData.billheaddata.producedate) + "',");

                            strSql1.Append("ValidDate,");
                            strSql2.Append("'" + SqlText(inputData.billheaddata.validdate) + "',");

                            strSql1.Append("erpitemid,");
                            strSql2.Append("'" + SqlText(inputData.billheaddata.erpitemid) + "',");

                            strSql1.Append("TaskProcessID,");
                            strSql2.Append("'" + SqlText(inputData.billheaddata.taskprocessid) + "',");

                            strSql1.Append("PTypeUnitID,");
                            strSql2.Append("'" + SqlText(inputData.reportworkdatalist[i].ptypeunitid) + "',");

                            strSql1.Append("GoodUnitQty,");
                            // Quantity fields default to "0" when empty, then go through
                            // SqlNumberOrText, which leaves a parsable number bare and quotes
                            // anything else.
                            strSql2.Append(SqlNumberOrText(!string.IsNullOrEmpty(inputData.reportworkdatalist[i].goodunitqty) ? inputData.reportworkdatalist[i].goodunitqty : "0") + ",");

                            strSql1.Append("GoodBaseQty,");
                            strSql2.Append(SqlNumberOrText(!string.IsNullOrEmpty(inputData.reportworkdatalist[i].goodbaseqty) ? inputData.reportworkdatalist[i].goodbaseqty : "0") + ",");

                            strSql1.Append("DefectsUnitQty,");
                            strSql2.Append(SqlNumberOrText(!string.IsNullOrEmpty(inputData.reportworkdatalist[i].defectsunitqty) ? inputData.reportworkdatalist[i].defectsunitqty : "0") + ",");

                            strSql1.Append("DefectsBaseQty,");
                            strSql2.Append(SqlNumberOrText(!string.IsNullOrEmpty(inputData.reportworkdatalist[i].defectsbaseqty) ? inputData.reportworkdatalist[i].defectsbaseqty : "0") + ",");

                            strSql1.Append("ReportWorkBeginTime,");
                            strSql2.Append("'" + SqlText(inputData.reportworkdatalist[i].reportworkbegintime) + "',");

                            strSql1.Append("ReportWorkEndTime,");
                            strSql2.Append("'" + SqlText(inputData.reportworkdatalist[i].reportworkendtime) + "',");

                            strSql1.Append("WorkHour,");
                            strSql2.Append(SqlNumberOrText(!string.IsNullOrEmpty(inputData.reportworkdatalist[i].workhour) ? inputData.reportworkdatalist[i].workhour : "0") + ",");

                            strSql1.Append("WorkMinute,");
                            strSql2.Append(SqlNumberOrText(!string.IsNullOrEmpty(inputData.reportworkdatalist[i].workminute) ? inputData.reportworkdatalist[i].workminute : "0") + ",");

                            strSql1.Append("WagePricingWay,");
                            strSql2.Append("'" + SqlText(inputData.reportworkdatalist[i].wagepricingway) + "',");

                            strSql1.Append("WagesPrice,");
                            // Unlike the quantities, wagesprice has no "0" default, so an empty or
                            // null value fails the number test and is written as quoted text;
                            // wagestotal below is always quoted.
                            strSql2.Append(SqlNumberOrText(inputData.reportworkdatalist[i].wagesprice) + ",");

                            strSql1.Append("WagesTotal,");
                            strSql2.Append("'" + SqlText(inputData.reportworkdatalist[i].wagestotal) + "',");

                            strSql1.Append("BillStatus,");
                            // Every inserted report gets BillStatus '2', on both the new and edit
                            // paths.
                            strSql2.Append("'2',");

                            // On edit, creation data is copied from the earlier row by subquery,
                            // which works because that row was only soft-deleted above in the same
                            // transaction; the update fields record the editor and the server
                            // time.
                            if (inputData.billheaddata.editbill == "1")
                            {
                                strSql1.Append("CreateLoginID,");
                                strSql2.Append("(SELECT CreateLoginID FROM Aps_Bill_ReportWorkBillData WHERE BillID='" + SqlText(inputData.billheaddata.editbillid) + "'),");

                                strSql1.Append("CreateTime,");
                                strSql2.Append("(SELECT CreateTime FROM Aps_Bill_ReportWorkBillData WHERE BillID = '" + SqlText(inputData.billheaddata.editbillid) + "'),");

                                strSql1.Append("UpdateLoginID,");
                                strSql2.Append("'" + SqlText(inputData.loginid) + "',");

                                strSql1.Append("UpdateTime,");
                                strSql2.Append("GETDATE(),");
                            }
                            else
                            {
                                strSql1.Append("CreateLoginID,");
                                strSql2.Append("'" + SqlText(inputData.loginid) + "',");

                                strSql1.Append("CreateTime,");
                                strSql2.Append("GETDATE(),");
                            }

                            strSql1.Append("BillAudit,");
                            strSql2.Append("'" + SqlText(inputData.billheaddata.billaudit) + "',");

                            // Audit user and time are written only when billaudit is "1";
                            // BillAudit itself is stored for any value.
                            if (inputData.billheaddata.billaudit == "1")
                            {
                                strSql1.Append("AuditLoginID,");
                                strSql2.Append("'" + SqlText(inputData.loginid) + "',");

                                strSql1.Append("AuditTime,");
                                strSql2.Append("GETDATE(),");
                            }

                            strSql1.Append("Comment,");
                            strSql2.Append("'" + SqlText(inputData.billheaddata.comment) + "',");
                            BillData.Append("insert into Aps_Bill_ReportWorkBillData(");
                            // Remove drops the trailing comma of the last column or value before
                            // the lists are wrapped in the insert statement.
                            BillData.Append(strSql1.ToString().Remove(strSql1.Length - 1));
                            BillData.Append(")");
                            BillData.Append(" values (");
                            BillData.Append(strSql2.ToString().Remove(strSql2.Length - 1));
                            BillData.Append(") ;");
                            #endregion

                            #region 插入报工单缺陷表
                            // Defect rows come from the entry's own list, so the number of defect
                            // inserts varies per entry and may be zero.
                            for (int j = 0; j < inputData.reportworkdatalist[i].reportworkdefectslist.Count; j++)
                            {
                                StringBuilder strSql3 = new StringBuilder();
                                StringBuilder strSql4 = new StringBuilder();

                                strSql3.Append("BillID,");
                                strSql4.Append("'" + SqlText(!string.IsNullOrEmpty(inputData.reportworkdatalist[i].billid) ? inputData.reportworkdatalist[i].billid : billid) + "',");

                                strSql3.Append("ProductionUserID,");
                                strSql4.Append("'" + SqlText(inputData.reportworkdatalist[i].productionuserid) + "',");

                                strSql3.Append("TaskProcessID,");
                                strSql4.Append("'" + SqlText(inputData.billheaddata.taskprocessid) + "',");

                                strSql3.Append("PTypeUnitID,");
                                strSql4.Append("'" + SqlText(inputData.reportworkdatalist[i].ptypeunitid) + "',");

                                strSql3.Append("DefectsID,");
                                strSql4.Append("'" + SqlText(inputData.reportworkdatalist[i].reportworkdefectslist[j].defectsid) + "',");

                                strSql3.Append("DefectsUnitQty,");
                                strSql4.Append(SqlNumberOrText(!string.IsNullOrEmpty(inputData.reportworkdatalist[i].reportworkdefectslist[j].defectsunitqty) ? inputData.reportworkdatalist[i].reportworkdefectslist[j].defectsunitqty : "0") + ",");

                                strSql3.Append("DefectsBaseQty,");
                                // DefectsBaseQty is always written as quoted text, while
                                // DefectsUnitQty above goes through the number test.
                                strSql4.Append("'" + SqlText(!string.IsNullOrEmpty(inputData.reportworkdatalist[i].reportworkdefectslist[j].defectsbaseqty) ? inputData.reportworkdatalist[i].reportworkdefectslist[j].defectsbaseqty : "0") + "',");

                                strSql3.Append("CreateTime,");
                                strSql4.Append("GETDATE(),");

                                strSql3.Append("IsStop,");
                                strSql4.Append("'0',");

                                strSql3.Append("Comment,");
                                strSql4.Append("'" + SqlText(inputData.reportworkdatalist[i].reportworkdefectslist[j].comment) + "',");

                                Defect.Append("insert into Aps_Bill_ReportWorkBillDefects(");
                                Defect.Append(strSql3.ToString().Remove(strSql3.Length - 1));
                                Defect.Append(")");
                                Defect.Append(" values (");
                                Defect.Append(strSql4.ToString().Remove(strSql4.Length - 1));
                                Defect.Append(") ;");
                            }
                            #endregion

                            #region 插入报工单自定义数据
                            // User-defined values come from the header, not the entry, so every
                            // header value is copied onto each entry: 3 entries and 2 header
                            // values give 6 inserts.
                            for (int j = 0; j < inputData.billheaduserdefineddata.Count; j++)
                            {
                                StringBuilder strSql5 = new StringBuilder();
                                StringBuilder strSql6 = new StringBuilder();

                                strSql5.Append("BillID,");
                                strSql6.Append("'" + SqlText(!string.IsNullOrEmpty(inputData.reportworkdatalist[i].billid) ? inputData.reportworkdatalist[i].billid : billid) + "',");

                                strSql5.Append("UserDefinedID,");
                                strSql6.Append("'" + SqlText(inputData.billheaduserdefineddata[j].userdefinedid) + "',");

                                strSql5.Append("UserDefinedValue,");
                                strSql6.Append("'" + SqlText(inputData.billheaduserdefineddata[j].userdefinedvalue) + "',");

                                strSql5.Append("CreateTime,");
                                strSql6.Append("GETDATE(),");

                                strSql5.Append("Comment,");
                                strSql6.Append("'',");

                                UserData.Append("insert into Aps_Bill_ReportWorkBillUserDefinedData(");
                                UserData.Append(strSql5.ToString().Remove(strSql5.Length - 1));
                                UserData.Append(")");
                                UserData.Append(" values (");
                                UserData.Append(strSql6.ToString().Remove(strSql6.Length - 1));
                                UserData.Append(") ;");
                            }
                            #endregion
                        }

                        // Each batch runs only when guarded: the master batch when there are
                        // entries, the defect batch when any defect text was built, the
                        // user-defined batch when the header list has items.
                        if (inputData.reportworkdatalist.Count > 0)
                        {
                            iDbContext.Execute(BillData.ToString(), null, TransAction);
                        }
                        // Defects are tested through the built text because no single count tells
                        // whether any entry had defects.
                        if (!string.IsNullOrEmpty(Defect.ToString()))
                        {
                            iDbContext.Execute(Defect.ToString(), null, TransAction);
                        }
                        if (inputData.billheaduserdefineddata.Count > 0)
                        {
                            iDbContext.Execute(UserData.ToString(), null, TransAction);
                        }
                        // Runs once per entry with parameters; if the entry's production user is
                        // already a producer of the task nothing changes, otherwise the task is
                        // marked distributed and the user added. Two entries with the same user
                        // add it once, since the second call sees the first insert in the same
                        // transaction.
                        for (int i = 0; i < inputData.reportworkdatalist.Count; i++)
                        {
                            string sqlStr = @"IF NOT EXISTS (SELECT 1 FROM Aps_Bill_TaskProducer WHERE BillID=@BillID AND LoginID=@LoginID)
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

                            iDbContext.Execute(sqlStr, new
                            {
                                BillID = inputData.billheaddata.taskbillid,
                                LoginID = inputData.reportworkdatalist[i].productionuserid
                            }, TransAction);
                        }
                        #region 判断开始/完工
                        // Only a new report audited at submission starts the work order: state 0
                        // becomes 1 and RealityBeginTime is set only if still null. Edits,
                        // unaudited reports and work orders not in state 0 are left untouched.
                        if (inputData.billheaddata.editbill == "0" && inputData.billheaddata.billaudit == "1")
                        {
                            string sqlStr2 = "UPDATE dbo.Aps_Bill_WorkOrderIndex SET BillState='1',RealityBeginTime=ISNULL(RealityBeginTime,GETDATE()) where BillID=@BillID AND BillState='0';";
                            iDbContext.Execute(sqlStr2, new { BillID = inputData.billheaddata.workorderbillid }, TransAction);
                        }
                        // The commit comes before the task/work-order check, so the check sees the
                        // new rows; an exception from it still reaches the catch below and
                        // produces the generic error.
                        iDbContext.Commit();
                        #endregion
                        //检测任务工单
                        TelriDor.MiniAppService.Common.Utils.CheckTaskWorkOrder(iDbContext, inputData.billheaddata.workorderbillid, inputData.billheaddata.taskbillid, "");
                    }
                    catch (Exception ex)
                    {
                        // Rollback runs only when the context reports an open transaction, so a
                        // failure in the deleted-task query before BeginTransaction skips it.
                        if (iDbContext.HasBeginTransaction())
                        {
                            iDbContext.Rollback();
                        }
                        // The exception detail is not returned; the caller sees a fixed message
                        // and an empty string in place of the dictionary.
                        return new ExecuteResult(ResCodeEnum.ERROR, "提交报工据数据失败", "", "");
                    }

                    // Success carries the empty dictionary created at the start; nothing is added
                    // to it in this method.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dict);
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers failures in resolving the factory, looking up the
                // connection string, or creating and disposing the context, and passes the
                // exception message back.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", "");
            }

        }

        /// <summary>
        /// Produces the SQL text for a value: if its string form parses as a decimal under the
        /// invariant culture it is returned as is and lands in the statement unquoted; otherwise
        /// SqlText's output is wrapped in single quotes.
        /// </summary>
        private static string SqlNumberOrText(object value)
        {
            string text = value == null ? null : value.ToString();
            decimal number;
            // Allowed forms are surrounding whitespace, a leading sign and a decimal point only:
            // "12.5" and " -3 " pass, while "1,000", "1e3" and "" fail and are quoted.
            if (text != null && decimal.TryParse(text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
            {
                // The original text is returned, not the parsed number, so surrounding spaces are
                // kept; " -3 " is written with its spaces.
                return text;
            }
            // Null also reaches this line and is passed to SqlText as null.
            return "'" + SqlText(text) + "'";
        }
    }
}
