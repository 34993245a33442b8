/*
 * Writes report-work bills for a batch of tasks that share one header, collecting one result entry
 * per task. The config key WorkOrderReportWorkCanNotMoreThanPlanBaseQty picks the path. When it is
 * "true", forcedsubmitbymorethanplanbaseqty "0" first checks every task against its remaining plan
 * and rejects the whole batch on any excess, while "1" skips that cap for stated quantities. Any
 * other config value runs an uncapped loop. Each loop validates the task, converts quantities to
 * base units, and writes INSERT text built with SqlText and SqlNumber plus producer and work-order
 * updates in a per-task transaction on one shared context.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Output;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.Invoker.System;
using TelriDor.Web.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Input.System;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 批量任务报工数据--报工单数据
        /// </summary>
        public ExecuteResult SubmitBatchReportWorkBillData()
        {
            // The request is parsed before the try block, so invalid JSON throws to the caller
            // instead of producing an ERROR result.
            SubmitBatchReportWorkBillDataReqModel reqParam =(SubmitBatchReportWorkBillDataReqModel) JsonConvert.DeserializeObject<SubmitBatchReportWorkBillDataReqModel>(this.Param.ToString());
            // The response starts with an empty list. In the task loops, every billbodyprocess
            // entry adds exactly one item, whether it succeeds, is refused or fails, so results
            // line up with the input order.
            SubmitBatchReportWorkBillDataResModel reqModel = new SubmitBatchReportWorkBillDataResModel
            {
                billresultlist = new List<SubmitBatchReportWorkBillData_billresult>()
            };
            try
            {

                // One context serves the whole batch. Each task opens and closes its own
                // transaction on it, so a failed task rolls back alone while earlier tasks stay
                // committed.
                using (var ctx = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(reqParam.dbname)))
                {
                    #region  判断并初始化数据--数据校验
                    // If this query yields null, the ToLower call below throws, and the outer
                    // catch turns that into an ERROR for the whole request.
                    var htmorethanplanbaseqty = ctx.QuerySingle<string>("select ConfigValue from Aps_Sys_ConfigData where ConfigKey='WorkOrderReportWorkCanNotMoreThanPlanBaseQty'");

                    #region 提报数超计划数强制提报

                    // Only a case-insensitive "true" enables the plan cap. "false", "1" or any
                    // other text skips this block and reaches the uncapped loop further down.
                    if (htmorethanplanbaseqty.ToLower() == "true")
                    {
                        // "0" runs the pre-check and then the capped loop, and "1" runs the forced
                        // loop. Any other flag value processes no task and reaches the SUCCESS
                        // return with an empty result list and no log entry.
                        if(reqParam.forcedsubmitbymorethanplanbaseqty == "0")
                        {
                            #region  做出相应提示
                            // Set by the first task whose requested quantity exceeds what remains
                            // of its plan. The loop stops there, so later tasks are not examined.
                            Boolean havemorethanplanbaseqty = false;
                            // This pass only reads; nothing is written unless every examined task
                            // stays within plan.
                            foreach (SubmitBatchReportWorkBillData_billbodyprocess dr in reqParam.billbodyprocess)
                            {
                                // Because the catch is empty, a task whose check throws (for
                                // example from an unparsable quantity) counts as within plan. The
                                // main loop recomputes everything and reports such failures per
                                // task.
                                try
                                {
                                    // BillState and Deleted are cast to one-character strings so
                                    // they can be compared as text.
                                    var _tasksinglemodel = ctx.QuerySingle<dynamic>("select CAST(BillState as VARCHAR(1)) AS BillState,CAST(Deleted as VARCHAR(1)) AS Deleted from Aps_Bill_TaskIndex where BillID=@billid", new { billid=dr.taskbillid });

                                    // When this query yields null the task is still checked here;
                                    // the main loop later reports it as not found.
                                    if (_tasksinglemodel != null)
                                    {
                                        string _billstate = _tasksinglemodel.BillState;
                                        // Deleted tasks and ended tasks (BillState "9") are left
                                        // out of the check because the main loop refuses them
                                        // anyway.
                                        if ((string)_tasksinglemodel.Deleted == "1" || _billstate == "9")
                                        {
                                            #region  已删除或已结束则跳过
                                            continue;
                                            #endregion
                                        }
                                    }


                                    // _goodunitqtystr is reused in this pass as the defect amount
                                    // that is added to the good quantity, and _ptyperate stays "1"
                                    // unless a unit is chosen.
                                    string _ProductUnitId = "";
                                    string _goodunitqtystr = "0";
                                    string _ptyperate = "1";
                                    // With no unit in the header, the request quantities are
                                    // treated as base quantities, so no conversion happens.
                                    if (string.IsNullOrEmpty(reqParam.billheaddata.ptypeunitid))
                                    {
                                        // The defect amount is defectsunitqty whenever
                                        // defectsbaseqty is non-empty, and "0" otherwise.
                                        _goodunitqtystr = string.IsNullOrEmpty(reqParam.billheaddata.defectsbaseqty) ? "0" : reqParam.billheaddata.defectsunitqty;
                                        // goodqtytype "0" means the caller states the good
                                        // quantity. "1" means the good quantity is derived from
                                        // what remains of the plan, so only the defects need
                                        // checking.
                                        if (reqParam.billheaddata.goodqtytype == "0")
                                        {                                           
                                            // The remaining quantity is plan minus good minus
                                            // defects already reported, and a null result becomes
                                            // "0". Example: plan 100, good 60 and defects 10 leave
                                            // 30, so a request of good 25 with defects 10 totals
                                            // 35 and sets the flag.
                                            var _planbaseqtystr = ctx.QuerySingle<string>("select PlanBaseQty-GoodBaseQty-DefectsBaseQty from Aps_Bill_TaskIndex where Deleted=0 and BillID=@taskbillid", new { taskbillid=dr.taskbillid }) ?? "0";
                                            // decimal.Parse uses the current culture, and a null
                                            // goodbaseqty throws; both cases land in the empty
                                            // catch.
                                            if ((decimal.Parse(reqParam.billheaddata.goodbaseqty) + decimal.Parse(_goodunitqtystr)) > decimal.Parse(_planbaseqtystr))
                                            {
                                                havemorethanplanbaseqty = true;
                                                break;
                                            }
                                        }
                                        else if (reqParam.billheaddata.goodqtytype == "1")
                                        {
                                            var _planbaseqtystr = ctx.QuerySingle<string>("select PlanBaseQty-GoodBaseQty-DefectsBaseQty from Aps_Bill_TaskIndex where Deleted=0 and BillID=@taskbillid", new { taskbillid = dr.taskbillid }) ?? "0";
                                            // With a derived good quantity, the only failure is
                                            // defects larger than what remains. Example: remaining
                                            // 5 and defects 8 give -3, which sets the flag.
                                            if ((decimal.Parse(_planbaseqtystr) - decimal.Parse(_goodunitqtystr)) < 0)
                                            {
                                                havemorethanplanbaseqty = true;
                                                break;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // With a unit chosen, its UnitRate for this product
                                        // converts unit quantities to base quantities, and a null
                                        // rate falls back to "1".
                                        _ProductUnitId = reqParam.billheaddata.ptypeunitid;
                                        _ptyperate = ctx.QuerySingle<string>("select UnitRate from Aps_Bas_PTypeUnit where IsStop=0 and PTypeID=@ptypeid and UnitID=@unitid", new { ptypeid = dr.productptypeid, unitid = _ProductUnitId }) ?? "1";
                                        // Here the defect amount is defectsunitqty, or "0" when it
                                        // is empty, multiplied by the rate. Example: 2 units at
                                        // rate 12 give 24 base units.
                                        _goodunitqtystr = string.IsNullOrEmpty(reqParam.billheaddata.defectsunitqty) ? "0" : reqParam.billheaddata.defectsunitqty;
                                        var _goodbaseqty = decimal.Parse(_goodunitqtystr) * decimal.Parse(_ptyperate);
                                        // The format "0.########" keeps up to eight decimals and
                                        // drops trailing zeros, so 24.000 prints as "24" and 1.50
                                        // as "1.5".
                                        _goodunitqtystr = _goodbaseqty.ToString("0.########");

                                        if (reqParam.billheaddata.goodqtytype == "0")
                                        {
                                            // The good base quantity is the header's goodunitqty
                                            // times the rate; a null goodunitqty throws into the
                                            // empty catch.
                                            _goodbaseqty = decimal.Parse(reqParam.billheaddata.goodunitqty) * decimal.Parse(_ptyperate);
                                            string _goodbaseqtystr = _goodbaseqty.ToString("0.########");
                                            var _planbaseqtystr = ctx.QuerySingle<string>("select PlanBaseQty-GoodBaseQty-DefectsBaseQty from Aps_Bill_TaskIndex where Deleted=0 and BillID=@taskbillid", new { taskbillid=dr.taskbillid }) ?? "0";

                                            // This is the same comparison as the no-unit case, now
                                            // entirely in base units.
                                            if ((decimal.Parse(_goodbaseqtystr) + decimal.Parse(_goodunitqtystr)) > decimal.Parse(_planbaseqtystr))
                                            {
                                                havemorethanplanbaseqty = true;
                                                break;
                                            }
                                        }
                                        else if (reqParam.billheaddata.goodqtytype == "1")
                                        {
                                            // A null remaining value becomes an empty string here,
                                            // which decimal.Parse rejects, so the empty catch
                                            // treats the task as within plan.
                                            var _planbaseqtystr = ctx.QuerySingle<string>("select PlanBaseQty-GoodBaseQty-DefectsBaseQty from Aps_Bill_TaskIndex where Deleted=0 and BillID=@taskbillid", new { taskbillid = dr.taskbillid })??"";                                        
                                            if ((decimal.Parse(_planbaseqtystr??"") - decimal.Parse(_goodunitqtystr)) < 0)
                                            {
                                                havemorethanplanbaseqty = true;
                                                break;
                                            }
                                        }
                                    }

                                }
                                catch (Exception ex) { }
                            }

                            // A single over-plan task rejects the whole batch. No bill is written
                            // and no log entry is made, and the result list holds one
                            // MoreThanPlanBaseQty item with empty identifiers.
                            if (havemorethanplanbaseqty)
                            {
                                SubmitBatchReportWorkBillData_billresult itemresult = new SubmitBatchReportWorkBillData_billresult
                                {
                                    workorderbillid = "",
                                    workorderbillcode = "",
                                    productptypeid = "",
                                    productptypename = "",
                                    taskbillid = "",
                                    taskprocessid = "",
                                    taskprocessname = "",
                                    resultcode = "MoreThanPlanBaseQty",
                                    resultmsg = "【失败】报工数量超过计划数"
                                };

                                reqModel.billresultlist.Add(itemresult);
                            }
                            else
                            {
                                // In the capped loop, quantities are checked again inside each
                                // task's transaction because the remaining plan is read fresh here
                                // and can differ from the pre-check.
                                foreach (SubmitBatchReportWorkBillData_billbodyprocess dr in reqParam.billbodyprocess)
                                {
                                    #region 报工部分


                                    // The item starts as a success, is changed in place on each
                                    // failure path, and is added once.
                                    SubmitBatchReportWorkBillData_billresult itemresult = new SubmitBatchReportWorkBillData_billresult
                                    {
                                        workorderbillid = dr.workorderbillid,
                                        workorderbillcode = dr.workorderbillcode,
                                        productptypeid = dr.productptypeid,
                                        productptypename = dr.productptypename,
                                        taskbillid = dr.taskbillid,
                                        taskprocessid = dr.taskprocessid,
                                        taskprocessname = dr.taskprocessname,
                                        resultcode = ResCodeEnum.SUCCESS.ToString(),
                                        resultmsg = "报工成功"
                                    };
                                    try
                                    {
                                        // The task is read again because the pre-check let missing
                                        // tasks through and swallowed errors.
                                        var _tasksinglemodel = ctx.QuerySingle<dynamic>("select CAST(BillState as VARCHAR(1)) AS BillState,CAST(Deleted as VARCHAR(1)) AS Deleted from Aps_Bill_TaskIndex where BillID=@billid", new { billid = dr.taskbillid });

                                        // A null read means the task was not found. It is reported
                                        // as ERROR, and no transaction has been opened yet.
                                        if (_tasksinglemodel == null)
                                        {
                                            // vtaskissueitemresult refers to the same object as
                                            // itemresult, so setting its resultcode changes the
                                            // item that is added next.
                                            SubmitBatchReportWorkBillData_billresult vtaskissueitemresult = itemresult;
                                            vtaskissueitemresult.resultcode = ResCodeEnum.ERROR.ToString();
                                            itemresult.resultmsg = "工单【" + dr.workorderbillcode + "】工序【" + dr.taskprocessname + "】的任务未找到；";

                                            reqModel.billresultlist.Add(itemresult);
                                            continue;
                                        }

                                        string _billstate = _tasksinglemodel.BillState;

                                        // Deleted "1" is reported as a task that no longer exists.
                                        if ((string)_tasksinglemodel.Deleted == "1")
                                        {
                                            SubmitBatchReportWorkBillData_billresult vtaskissueitemresult = itemresult;
                                            vtaskissueitemresult.resultcode = ResCodeEnum.ERROR.ToString();
                                            itemresult.resultmsg = "工单【" + dr.workorderbillcode + "】工序【" + dr.taskprocessname + "】的任务已不存在；";

                                            reqModel.billresultlist.Add(itemresult);
                                            continue;
                                        }

                                        // BillState "9" is reported as an ended task, and no bill
                                        // is written for it.
                                        if (_billstate == "9")
                                        {
                                            SubmitBatchReportWorkBillData_billresult vtaskissueitemresult = itemresult;
                                            vtaskissueitemresult.resultcode = ResCodeEnum.ERROR.ToString();
                                            itemresult.resultmsg = "工单【" + dr.workorderbillcode + "】工序【" + dr.taskprocessname + "】的任务已结束；";

                                            reqModel.billresultlist.Add(itemresult);
                                            continue;
                                        }


                                        #region 报工数据


                                        // The transaction begins before the quantity checks, so
                                        // every over-plan exit below rolls it back before moving
                                        // on to the next task.
                                        IDbTransaction trans = ctx.BeginTransaction();
                                        // Three separate scripts collect the bill INSERT, the
                                        // defect INSERTs and the user-defined INSERTs. The two
                                        // column builders pair each name with its value in the
                                        // same order.
                                        var _insertbuilder = new StringBuilder();
                                        var _insertdefectsbuilder = new StringBuilder();
                                        var _insertuserdefinedbuilder = new StringBuilder();
                                        var _insertcolname = new StringBuilder();
                                        var _insertcolvalue = new StringBuilder();
                                        // A fresh GUID becomes the BillID only when the header has
                                        // no billid; when it has one, every task in the batch is
                                        // written with that same id. The chosen id also links this
                                        // bill's defect and user-defined rows.
                                        Guid guid = Guid.NewGuid();
                                        string newguid = guid.ToString();

                                        _insertcolname.Append("BillID,");
                                        // SqlText doubles single quotes so the value stays one
                                        // string literal; for example, O'Neil is written as
                                        // 'O''Neil'. A null value concatenates as empty and is
                                        // stored as ''.
                                        _insertcolvalue.Append("'" + SqlText((!string.IsNullOrEmpty(reqParam.billheaddata.billid)) ? reqParam.billheaddata.billid : newguid) + "',");

                                        _insertcolname.Append("SourceReportWorkBillID,");
                                        // SourceReportWorkBillID, GoodsNumber, ProduceDate,
                                        // ValidDate and erpitemid are always written as empty
                                        // strings on this path.
                                        _insertcolvalue.Append("'',");

                                        _insertcolname.Append("LoginID,");
                                        _insertcolvalue.Append("'" + SqlText(reqParam.loginid) + "',");

                                        _insertcolname.Append("BillCode,");
                                        // A bill code is requested once per task, so each bill in
                                        // the batch gets its own call.
                                        _insertcolvalue.Append("'" + Utils.GetFormalBillCode(reqParam.dbname, "ReportWork") + "',");

                                        _insertcolname.Append("BillDate,");
                                        _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.billdate) + "',");

                                        _insertcolname.Append("ProductionUserID,");
                                        _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.productionuserid) + "',");

                                        _insertcolname.Append("ProductPTypeID,");
                                        _insertcolvalue.Append("'" + SqlText(dr.productptypeid) + "',");

                                        _insertcolname.Append("WorkOrderBillID,");
                                        _insertcolvalue.Append("'" + SqlText(dr.workorderbillid) + "',");

                                        _insertcolname.Append("TaskBillID,");
                                        _insertcolvalue.Append("'" + SqlText(dr.taskbillid) + "',");

                                        _insertcolname.Append("GoodsNumber,");
                                        _insertcolvalue.Append("'',");

                                        _insertcolname.Append("ProduceDate,");
                                        _insertcolvalue.Append("'',");

                                        _insertcolname.Append("ValidDate,");

                                        _insertcolvalue.Append("'',");

                                        _insertcolname.Append("erpitemid,");
                                        _insertcolvalue.Append("'',");

                                        _insertcolname.Append("TaskProcessID,");
                                        _insertcolvalue.Append("'" + SqlText(dr.taskprocessid) + "',");


                                        // The quantity strings start at "0" and the rate at "1";
                                        // the unit branches below overwrite them before they are
                                        // written.
                                        string _ProductUnitId = "";
                                        string _goodunitqtystr = "0";
                                        string _goodbaseqtystr = "0";
                                        string _defectsunitqtystr = "0";
                                        string _defectsbaseqtystr = "0";
                                        string _ptyperate = "1";
                                        // With no unit in the header, the product's default active
                                        // unit is looked up, giving an empty string when there is
                                        // none. The rate stays "1", so unit and base quantities
                                        // are the same number.
                                        if (string.IsNullOrEmpty(reqParam.billheaddata.ptypeunitid))
                                        {
                                            _ProductUnitId = ctx.QuerySingle<string>("select UnitID from  Aps_Bas_PTypeUnit where IsStop=0 and IsDefault=1 and PTypeID=@ptypeid", new { ptypeid = dr.productptypeid }) ?? "";
                                            // An empty defectsunitqty is written as 0 defect
                                            // units.
                                            _defectsunitqtystr = string.IsNullOrEmpty(reqParam.billheaddata.defectsunitqty) ? "0" : reqParam.billheaddata.defectsunitqty;
                                            // The defect base quantity is copied from
                                            // defectsunitqty whenever defectsbaseqty is non-empty,
                                            // and is "0" otherwise, matching the pre-check.
                                            _defectsbaseqtystr = string.IsNullOrEmpty(reqParam.billheaddata.defectsbaseqty) ? "0" : reqParam.billheaddata.defectsunitqty;
                                            if (reqParam.billheaddata.goodqtytype == "0")
                                            {
                                                // For goodqtytype "0", the good quantities come
                                                // straight from the header as strings and are parsed
                                                // when compared and written.
                                                _goodunitqtystr = reqParam.billheaddata.goodunitqty;
                                                _goodbaseqtystr = reqParam.billheaddata.goodbaseqty;
                                                var _planbaseqtystr = ctx.QuerySingle<string>("select PlanBaseQty-GoodBaseQty-DefectsBaseQty from Aps_Bill_TaskIndex where Deleted=0 and BillID=@taskbillid", new { taskbillid = dr.taskbillid }) ?? "0";
                                                // Example: remaining 30, with good 25 and defects
                                                // 10, totals 35, so this task is refused.
                                                if ((decimal.Parse(_goodbaseqtystr) + decimal.Parse(_defectsbaseqtystr)) > decimal.Parse(_planbaseqtystr))
                                                {
                                                    itemresult.resultcode = "MoreThanPlanBaseQty";
                                                    itemresult.resultmsg = "【失败】报工数量超过计划数";
                                                    reqModel.billresultlist.Add(itemresult);
                                                    // Rolling back ends the transaction opened above
                                                    // before continue, so the next task can open its
                                                    // own.
                                                    ctx.Rollback();
                                                    continue;
                                                };
                                            }
                                            else if (reqParam.billheaddata.goodqtytype == "1")
                                            {
                                                // For goodqtytype "1", the good quantity is whatever
                                                // remains of the plan after this report's defects.
                                                var _needplanbaseqtystr = ctx.QuerySingle<string>("select PlanBaseQty-GoodBaseQty-DefectsBaseQty from Aps_Bill_TaskIndex where Deleted=0 and BillID=@taskbillid", new { taskbillid = dr.taskbillid }) ?? "0";                                           
                                                if (decimal.Parse(_needplanbaseqtystr) < 0)
                                                {
                                                    _goodbaseqtystr = "0";
                                                }
                                                // Example: remaining 30 and defects 4 give good 26,
                                                // and with rate 1 the unit quantity is also 26.
                                                // Defects above the remaining amount make this
                                                // negative, and the task is refused.
                                                var planprebaseqty = decimal.Parse(_needplanbaseqtystr) - decimal.Parse(_defectsbaseqtystr);
                                                if (planprebaseqty < 0)
                                                {
                                                    itemresult.resultcode = "MoreThanPlanBaseQty";
                                                    itemresult.resultmsg = "【失败】报工数量超过计划数";
                                                    reqModel.billresultlist.Add(itemresult);
                                                    ctx.Rollback();
                                                    continue;
                                                }
                                                else
                                                {
                                                    _goodbaseqtystr = planprebaseqty.ToString("0.########");
                                                    _goodunitqtystr = _goodbaseqtystr;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A unit is chosen, and its rate converts both the
                                            // defect and good quantities from that unit to base.
                                            _ProductUnitId = reqParam.billheaddata.ptypeunitid;
                                            _ptyperate = ctx.QuerySingle<string>("select UnitRate from Aps_Bas_PTypeUnit where IsStop=0 and PTypeID=@ptypeid and UnitID=@unitid", new { ptypeid = dr.productptypeid, unitid = _ProductUnitId }) ?? "1";
                                            _defectsunitqtystr = string.IsNullOrEmpty(reqParam.billheaddata.defectsunitqty) ? "0" : reqParam.billheaddata.defectsunitqty;
                                            // Example: 3 defect units at rate 4 give "12" base
                                            // units.
                                            _defectsbaseqtystr = (decimal.Parse(_defectsunitqtystr) * decimal.Parse(_ptyperate)).ToString("0.########");
                                            if (reqParam.billheaddata.goodqtytype == "0")
                                            {
                                                _goodunitqtystr = reqParam.billheaddata.goodunitqty;
                                                // The good base quantity is goodunitqty times the
                                                // rate; a null or unparsable goodunitqty throws into
                                                // this task's catch, which rolls back.
                                                _goodbaseqtystr = (decimal.Parse(_goodunitqtystr) * decimal.Parse(_ptyperate)).ToString("0.########");
                                                var _planbaseqtystr = ctx.QuerySingle<string>("select PlanBaseQty-GoodBaseQty-DefectsBaseQty from Aps_Bill_TaskIndex where Deleted=0 and BillID=@taskbillid", new { taskbillid = dr.taskbillid }) ?? "0";
                                                // The cap compares base quantities: good base plus
                                                // defect base must not exceed the remaining plan.
                                                if ((decimal.Parse(_goodbaseqtystr) + decimal.Parse(_defectsbaseqtystr)) > decimal.Parse(_planbaseqtystr))
                                                {
                                                    itemresult.resultcode = "MoreThanPlanBaseQty";
                                                    itemresult.resultmsg = "【失败】报工数量超过计划数";
                                                    reqModel.billresultlist.Add(itemresult);
                                                    ctx.Rollback();
                                                    continue;
                                                };
                                            }
                                            else if (reqParam.billheaddata.goodqtytype == "1")
                                            {
                                                // A null remaining value becomes "", which
                                                // decimal.Parse rejects. The catch then rolls back
                                                // and reports the parse message for this task.
                                                var _needplanbaseqtystr = ctx.QuerySingle<string>("select PlanBaseQty-GoodBaseQty-DefectsBaseQty from Aps_Bill_TaskIndex where Deleted=0 and BillID=@taskbillid", new { taskbillid = dr.taskbillid }) ?? "";
                                                
                                                if (decimal.Parse(_needplanbaseqtystr) < 0)
                                                {
                                                    _goodbaseqtystr = "0";
                                                }
                                                // Remaining minus defect base; a negative value
                                                // means the defects alone exceed the plan.
                                                var planprebaseqty = decimal.Parse(_needplanbaseqtystr) - decimal.Parse(_defectsbaseqtystr);
                                                if (planprebaseqty < 0)
                                                {
                                                    itemresult.resultcode = "MoreThanPlanBaseQty";
                                                    itemresult.resultmsg = "【失败】报工数量超过计划数";
                                                    reqModel.billresultlist.Add(itemresult);
                                                    ctx.Rollback();
                                                    continue;
                                                }
                                                else
                                                {
                                                    _goodbaseqtystr = planprebaseqty.ToString("0.########");
                                                    // The derived good base is divided by the rate for
                                                    // the unit column. Example: 26 base units at rate 4
                                                    // give 6.5 units. A rate of 0 throws
                                                    // DivideByZeroException into the catch.
                                                    _goodunitqtystr = (decimal.Parse(_goodbaseqtystr) / decimal.Parse(_ptyperate)).ToString("0.########");
                                                }
                                            }
                                        }


                                        // The unit written is the header unit or the looked-up
                                        // default, and it is empty when neither exists.
                                        _insertcolname.Append("PTypeUnitID,");
                                        _insertcolvalue.Append("'" + SqlText(_ProductUnitId) + "',");

                                        _insertcolname.Append("GoodUnitQty,");
                                        // SqlNumber parses the string and writes it unquoted in
                                        // invariant form. A null or non-numeric value throws into
                                        // the catch before anything is executed, and the
                                        // transaction is rolled back.
                                        _insertcolvalue.Append(SqlNumber(_goodunitqtystr) + ",");

                                        _insertcolname.Append("GoodBaseQty,");
                                        _insertcolvalue.Append(SqlNumber(_goodbaseqtystr) + ",");

                                        // The defect totals on the bill come from the header
                                        // quantities, not from summing billdefectslist.
                                        _insertcolname.Append("DefectsUnitQty,");
                                        _insertcolvalue.Append(SqlNumber(_defectsunitqtystr) + ",");

                                        _insertcolname.Append("DefectsBaseQty,");
                                        _insertcolvalue.Append(SqlNumber(_defectsbaseqtystr) + ",");

                                        _insertcolname.Append("ReportWorkBeginTime,");
                                        // Begin and end times are stored as the text the client
                                        // sent, escaped by SqlText.
                                        _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.reportworkbegintime) + "',");

                                        _insertcolname.Append("ReportWorkEndTime,");
                                        _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.reportworkendtime) + "',");

                                        _insertcolname.Append("WorkHour,");
                                        // Empty work hours are written as 0.
                                        _insertcolvalue.Append(SqlNumber(!string.IsNullOrEmpty(reqParam.billheaddata.workhour) ? reqParam.billheaddata.workhour : "0") + ",");

                                        _insertcolname.Append("WorkMinute,");
                                        // Empty work minutes are written as 0; hours and minutes
                                        // are stored separately, with no conversion between them.
                                        _insertcolvalue.Append(SqlNumber(!string.IsNullOrEmpty(reqParam.billheaddata.workminute) ? reqParam.billheaddata.workminute : "0") + ",");

                                        _insertcolname.Append("WagePricingWay,");
                                        // The pricing way is stored and also passed to the price
                                        // lookup below.
                                        _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.wagepricingway) + "',");

                                        // Utils.GetTaskReportPrice runs under this task's
                                        // transaction and returns the price as a string. That
                                        // string is placed into the INSERT unquoted and also
                                        // parsed for the total.
                                        var _wagesprice = Utils.GetTaskReportPrice(ctx, trans, dr.productptypeid, _ProductUnitId, dr.taskprocessid, reqParam.billheaddata.wagepricingway);
                                        // Wages are the good base quantity times the price, with
                                        // defects excluded. Example: 26 at a price of 0.5 gives
                                        // "13".
                                        var _wagestotal = (decimal.Parse(_goodbaseqtystr) * decimal.Parse(_wagesprice)).ToString("0.########");
                                        _insertcolname.Append("WagesPrice,");
                                        _insertcolvalue.Append(_wagesprice + ",");

                                        _insertcolname.Append("WagesTotal,");
                                        _insertcolvalue.Append("'" + _wagestotal + "',");

                                        _insertcolname.Append("BillStatus,");
                                        // Every bill written here gets BillStatus '2'.
                                        _insertcolvalue.Append("'2',");

                                        _insertcolname.Append("CreateLoginID,");
                                        // The creator is the request's loginid, which can differ
                                        // from the header's productionuserid.
                                        _insertcolvalue.Append("'" + SqlText(reqParam.loginid) + "',");

                                        _insertcolname.Append("CreateTime,");
                                        _insertcolvalue.Append("GETDATE(),");

                                        _insertcolname.Append("BillAudit,");
                                        // BillAudit is copied from the header as text.
                                        _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.billaudit) + "',");

                                        // Only when the header marks the bill audited are
                                        // AuditLoginID and AuditTime added; otherwise those
                                        // columns are left out of the INSERT entirely.
                                        if (reqParam.billheaddata.billaudit == "1")
                                        {
                                            _insertcolname.Append("AuditLoginID,");
                                            _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.auditloginid) + "',");

                                            _insertcolname.Append("AuditTime,");
                                            _insertcolvalue.Append("GETDATE(),");
                                        }

                                        // Comment is the last column appended, so its trailing
                                        // comma is the one removed below.
                                        _insertcolname.Append("Comment,");
                                        _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.comment) + "',");

                                        _insertbuilder.Append("insert into Aps_Bill_ReportWorkBillData(");
                                        // Remove drops the trailing comma left by the last name or
                                        // value, so both lists end cleanly.
                                        _insertbuilder.Append(_insertcolname.ToString().Remove(_insertcolname.Length - 1));
                                        _insertbuilder.Append(")");
                                        _insertbuilder.Append(" values (");
                                        _insertbuilder.Append(_insertcolvalue.ToString().Remove(_insertcolvalue.Length - 1));
                                        _insertbuilder.Append(") ;");
                                        // One defect row is written per billdefectslist entry,
                                        // repeated for every task in the batch with this task's
                                        // process and bill id.
                                        for (int i = 0; i < reqParam.billdefectslist.Count; i++)
                                        {
                                            var _insertINcolname = new StringBuilder();
                                            var _insertINcolvalue = new StringBuilder();

                                            _insertINcolname.Append("BillID,");
                                            _insertINcolvalue.Append("'" + SqlText((!string.IsNullOrEmpty(reqParam.billheaddata.billid)) ? reqParam.billheaddata.billid : newguid) + "',");

                                            _insertINcolname.Append("ProductionUserID,");
                                            _insertINcolvalue.Append("'" + SqlText(reqParam.billheaddata.productionuserid) + "',");

                                            _insertINcolname.Append("TaskProcessID,");
                                            _insertINcolvalue.Append("'" + SqlText(dr.taskprocessid) + "',");

                                            _insertINcolname.Append("PTypeUnitID,");
                                            // Defect rows take the header's ptypeunitid as given,
                                            // so they carry an empty unit when the bill used a
                                            // looked-up default unit.
                                            _insertINcolvalue.Append("'" + SqlText(reqParam.billheaddata.ptypeunitid) + "',");

                                            _insertINcolname.Append("DefectsID,");
                                            _insertINcolvalue.Append("'" + SqlText(reqParam.billdefectslist[i].defectsid) + "',");

                                            _insertINcolname.Append("DefectsUnitQty,");
                                            _insertINcolvalue.Append(SqlNumber(!string.IsNullOrEmpty(reqParam.billdefectslist[i].defectsunitqty) ? reqParam.billdefectslist[i].defectsunitqty : "0") + ",");

                                            // Each defect's base quantity uses this task's rate,
                                            // and an empty defectsunitqty counts as 0. Example: 3
                                            // units at rate 4 give "12".
                                            string insertdefectsbaseqtystr = (decimal.Parse(!string.IsNullOrEmpty(reqParam.billdefectslist[i].defectsunitqty) ? reqParam.billdefectslist[i].defectsunitqty : "0") * decimal.Parse(_ptyperate)).ToString("0.########");

                                            _insertINcolname.Append("DefectsBaseQty,");
                                            _insertINcolvalue.Append("'" + insertdefectsbaseqtystr + "',");

                                            _insertINcolname.Append("CreateTime,");
                                            _insertINcolvalue.Append("GETDATE(),");

                                            _insertINcolname.Append("IsStop,");
                                            _insertINcolvalue.Append("'0',");

                                            _insertINcolname.Append("Comment,");
                                            _insertINcolvalue.Append("'" + SqlText(reqParam.billdefectslist[i].comment) + "',");


                                            _insertdefectsbuilder.Append("insert into Aps_Bill_ReportWorkBillDefects(");
                                            _insertdefectsbuilder.Append(_insertINcolname.ToString().Remove(_insertINcolname.Length - 1));
                                            _insertdefectsbuilder.Append(")");
                                            _insertdefectsbuilder.Append(" values (");
                                            _insertdefectsbuilder.Append(_insertINcolvalue.ToString().Remove(_insertINcolvalue.Length - 1));
                                            _insertdefectsbuilder.Append(") ;");


                                        }

                                        // The user-defined header values are copied onto every
                                        // task's bill under the same id.
                                        for (int i = 0; i < reqParam.billheaduserdefineddata.Count; i++)
                                        {
                                            var _userdefinedINcolname = new StringBuilder();
                                            var _userdefinedINcolvalue = new StringBuilder();


                                            _userdefinedINcolname.Append("BillID,");
                                            _userdefinedINcolvalue.Append("'" + SqlText((!string.IsNullOrEmpty(reqParam.billheaddata.billid)) ? reqParam.billheaddata.billid : newguid) + "',");

                                            _userdefinedINcolname.Append("UserDefinedID,");
                                            _userdefinedINcolvalue.Append("'" + SqlText(reqParam.billheaduserdefineddata[i].userdefinedid) + "',");

                                            _userdefinedINcolname.Append("UserDefinedValue,");
                                            _userdefinedINcolvalue.Append("'" + SqlText(reqParam.billheaduserdefineddata[i].userdefinedvalue) + "',");

                                            _userdefinedINcolname.Append("CreateTime,");
                                            _userdefinedINcolvalue.Append("GETDATE(),");

                                            _userdefinedINcolname.Append("Comment,");
                                            _userdefinedINcolvalue.Append("'',");

                                            _insertuserdefinedbuilder.Append("insert into Aps_Bill_ReportWorkBillUserDefinedData(");
                                            _insertuserdefinedbuilder.Append(_userdefinedINcolname.ToString().Remove(_userdefinedINcolname.Length - 1));
                                            _insertuserdefinedbuilder.Append(")");
                                            _insertuserdefinedbuilder.Append(" values (");
                                            _insertuserdefinedbuilder.Append(_userdefinedINcolvalue.ToString().Remove(_userdefinedINcolvalue.Length - 1));
                                            _insertuserdefinedbuilder.Append(") ;");
                                        }

                                        // Rows are written in this order: the bill row, then the
                                        // defect rows, then the user-defined rows, all inside this
                                        // task's transaction.
                                        if (!string.IsNullOrEmpty(_insertbuilder.ToString()))
                                        {
                                            ctx.Execute(_insertbuilder.ToString(), null, trans);
                                        }
                                        // The defect and user-defined scripts run only when there
                                        // are entries to insert.
                                        if (!string.IsNullOrEmpty(_insertdefectsbuilder.ToString()))
                                        {
                                            ctx.Execute(_insertdefectsbuilder.ToString(), null, trans);
                                        }
                                        if (reqParam.billheaduserdefineddata.Count > 0)
                                        {
                                            ctx.Execute(_insertuserdefinedbuilder.ToString(), null, trans);
                                        }

                                        // Only the first report by this production user on this
                                        // task changes anything: it marks the task distributed and
                                        // adds a producer row. Later reports by the same user find
                                        // the row and leave both unchanged.
                                        var _updatetaskstateandproducersql = @"IF NOT EXISTS (SELECT 1 FROM Aps_Bill_TaskProducer WHERE BillID=@BillID AND LoginID=@LoginID)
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

                                        // The production user from the header, not the request
                                        // loginid, is recorded as the task's producer.
                                        ctx.Execute(_updatetaskstateandproducersql, new { BillID = dr.taskbillid, LoginID = reqParam.billheaddata.productionuserid}, trans);
                                    

                                        if (reqParam.billheaddata.billaudit == "1")
                                        {

                                            // An audited report starts the work order. State '0'
                                            // becomes '1', and RealityBeginTime is set to now if
                                            // it is still null; work orders already past '0' are
                                            // left unchanged.
                                            string _updateworkorderbillstate = "UPDATE dbo.Aps_Bill_WorkOrderIndex SET BillState='1',RealityBeginTime=ISNULL(RealityBeginTime,GETDATE()) where BillID=@BillID AND BillState='0';";

                                            ctx.Execute(_updateworkorderbillstate, new { BillID = dr.workorderbillid }, trans);
                                        }


                                        // Commit comes before Utils.CheckTaskWorkOrder, so that
                                        // call runs outside the transaction on committed data. If
                                        // it throws, the bill stays written, but the catch marks
                                        // this task as ERROR.
                                        ctx.Commit();

                                        Utils.CheckTaskWorkOrder(ctx,dr.workorderbillid,dr.taskbillid,"");
                                        #endregion


                                        // Success is added only after the commit and the follow-up
                                        // check have both completed.
                                        reqModel.billresultlist.Add(itemresult);
                                    }
                                    catch (Exception ex)
                                    {
                                        // HasBeginTransaction guards the rollback, so a failure
                                        // after commit does not call Rollback without an open
                                        // transaction.
                                        if (ctx.HasBeginTransaction())
                                        {
                                            ctx.Rollback();
                                        }
                                        // The exception text becomes the task's message, and the
                                        // loop continues with the next task.
                                        itemresult.resultcode = ResCodeEnum.ERROR.ToString();
                                        itemresult.resultmsg = ex.Message;
                                        reqModel.billresultlist.Add(itemresult);
                                    }
                                    #endregion

                                }

                                // One log entry is written per request, after all tasks.
                                // OperateType is "6" for scan-code reports and "3" otherwise, with
                                // matching Content text.
                                SubmitLogReqModel _log = new SubmitLogReqModel
                                {
                                    factoryappid = reqParam.factoryappid,
                                    dbname = reqParam.dbname,
                                    editionname = reqParam.editionname,
                                    loginid = reqParam.loginid,
                                    OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                    Platform = "MiniApp" /*小程序*/,
                                    IP = "",
                                    LogType = "0",
                                    OperateType = reqParam.billheaddata.reportworksource=="FromScanCode"?"6":"3",/*等于3表示任务批量报工;=6表示扫码报工*/
                                    ModuleType = "WorkOrder",
                                    DataID = "",
                                    DataCode = "",
                                    Content = reqParam.billheaddata.reportworksource=="FromScanCode"?"任务扫码报工": "任务批量报工",
                                    Comment = ""
                                };
                                // SubmitLog runs on the shared context outside any transaction. If
                                // it throws, the outer catch returns ERROR even though the bills
                                // are already committed.
                                SystemApiInvoker.SubmitLog(ctx, _log);

                            }
                            #endregion
                        }
                        else if(reqParam.forcedsubmitbymorethanplanbaseqty == "1")
                        {
                            #region 强制报工超计划数

                            // The forced loop follows the same steps as the capped loop, except
                            // that a stated good quantity is never compared with the plan.
                            foreach (SubmitBatchReportWorkBillData_billbodyprocess dr in reqParam.billbodyprocess)
                            {
                                #region 报工部分


                                SubmitBatchReportWorkBillData_billresult itemresult = new SubmitBatchReportWorkBillData_billresult
                                {
                                    workorderbillid = dr.workorderbillid,
                                    workorderbillcode = dr.workorderbillcode,
                                    productptypeid = dr.productptypeid,
                                    productptypename = dr.productptypename,
                                    taskbillid = dr.taskbillid,
                                    taskprocessid = dr.taskprocessid,
                                    taskprocessname = dr.taskprocessname,
                                    resultcode = ResCodeEnum.SUCCESS.ToString(),
                                    resultmsg = "报工成功"
                                };
                                try
                                {
                                    var _tasksinglemodel = ctx.QuerySingle<dynamic>("select CAST(BillState as VARCHAR(1)) AS BillState,CAST(Deleted as VARCHAR(1)) AS Deleted from Aps_Bill_TaskIndex where BillID=@billid", new { billid = dr.taskbillid });

                                    if (_tasksinglemodel == null)
                                    {
                                        SubmitBatchReportWorkBillData_billresult vtaskissueitemresult = itemresult;
                                        vtaskissueitemresult.resultcode = ResCodeEnum.ERROR.ToString();
                                        itemresult.resultmsg = "工单【" + dr.workorderbillcode + "】工序【" + dr.taskprocessname + "】的任务未找到；";

                                        reqModel.billresultlist.Add(itemresult);
                                        continue;
                                    }

                                    string _billstate = _tasksinglemodel.BillState;

                                    if ((string)_tasksinglemodel.Deleted == "1")
                                    {
                                        SubmitBatchReportWorkBillData_billresult vtaskissueitemresult = itemresult;
                                        vtaskissueitemresult.resultcode = ResCodeEnum.ERROR.ToString();
                                        itemresult.resultmsg = "工单【" + dr.workorderbillcode + "】工序【" + dr.taskprocessname + "】的任务已不存在；";

                                        reqModel.billresultlist.Add(itemresult);
                                        continue;
                                    }

                                    if (_billstate=="9")
                                    {
                                        SubmitBatchReportWorkBillData_billresult vtaskissueitemresult = itemresult;
                                        vtaskissueitemresult.resultcode = ResCodeEnum.ERROR.ToString();
                                        itemresult.resultmsg = "工单【" + dr.workorderbillcode + "】工序【" + dr.taskprocessname + "】的任务已结束；";

                                        reqModel.billresultlist.Add(itemresult);
                                        continue;
                                    }

                                    #region 报工数据


                                    // No transaction is open yet on this path. It starts just
                                    // before the price lookup, so the over-plan exit below has
                                    // nothing to roll back.
                                    var _insertbuilder = new StringBuilder();
                                    var _insertdefectsbuilder = new StringBuilder();
                                    var _insertuserdefinedbuilder = new StringBuilder();
                                    var _insertcolname = new StringBuilder();
                                    var _insertcolvalue = new StringBuilder();
                                    Guid guid = Guid.NewGuid();
                                    string newguid = guid.ToString();

                                    _insertcolname.Append("BillID,");
                                    _insertcolvalue.Append("'" + SqlText((!string.IsNullOrEmpty(reqParam.billheaddata.billid)) ? reqParam.billheaddata.billid : newguid) + "',");

                                    _insertcolname.Append("SourceReportWorkBillID,");
                                    _insertcolvalue.Append("'',");

                                    _insertcolname.Append("LoginID,");
                                    _insertcolvalue.Append("'" + SqlText(reqParam.loginid) + "',");

                                    _insertcolname.Append("BillCode,");
                                    _insertcolvalue.Append("'" + Utils.GetFormalBillCode(reqParam.dbname, "ReportWork") + "',");

                                    _insertcolname.Append("BillDate,");
                                    _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.billdate) + "',");

                                    _insertcolname.Append("ProductionUserID,");
                                    _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.productionuserid) + "',");

                                    _insertcolname.Append("ProductPTypeID,");
                                    _insertcolvalue.Append("'" + SqlText(dr.productptypeid) + "',");

                                    _insertcolname.Append("WorkOrderBillID,");
                                    _insertcolvalue.Append("'" + SqlText(dr.workorderbillid) + "',");

                                    _insertcolname.Append("TaskBillID,");
                                    _insertcolvalue.Append("'" + SqlText(dr.taskbillid) + "',");

                                    _insertcolname.Append("GoodsNumber,");
                                    _insertcolvalue.Append("'',");

                                    _insertcolname.Append("ProduceDate,");
                                    _insertcolvalue.Append("'',");

                                    _insertcolname.Append("ValidDate,");

                                    _insertcolvalue.Append("'',");

                                    _insertcolname.Append("erpitemid,");
                                    _insertcolvalue.Append("'',");

                                    _insertcolname.Append("TaskProcessID,");
                                    _insertcolvalue.Append("'" + SqlText(dr.taskprocessid) + "',");


                                    string _ProductUnitId = "";
                                    string _goodunitqtystr = "0";
                                    string _goodbaseqtystr = "0";
                                    string _defectsunitqtystr = "0";
                                    string _defectsbaseqtystr = "0";
                                    string _ptyperate = "1";
                                    if (string.IsNullOrEmpty(reqParam.billheaddata.ptypeunitid))
                                    {

                                        // As in the capped path, the default active unit is used
                                        // when the header has none, and the rate stays "1".
                                        _ProductUnitId = ctx.QuerySingle<string>("select UnitID from  Aps_Bas_PTypeUnit where IsStop=0 and IsDefault=1 and PTypeID=@ptypeid", new { ptypeid = dr.productptypeid }) ?? "";
                                        _defectsunitqtystr = string.IsNullOrEmpty(reqParam.billheaddata.defectsunitqty) ? "0" : reqParam.billheaddata.defectsunitqty;

                                        // The defect base quantity is copied from defectsunitqty
                                        // whenever defectsbaseqty is non-empty, and "0" otherwise.
                                        _defectsbaseqtystr = string.IsNullOrEmpty(reqParam.billheaddata.defectsbaseqty) ? "0" : reqParam.billheaddata.defectsunitqty;

                                        // Forcing takes effect here: stated good quantities are
                                        // accepted without reading the remaining plan.
                                        if (reqParam.billheaddata.goodqtytype == "0")
                                        {
                                            _goodunitqtystr = reqParam.billheaddata.goodunitqty;
                                            _goodbaseqtystr = reqParam.billheaddata.goodbaseqty;
                                        }
                                        else if (reqParam.billheaddata.goodqtytype == "1")
                                        {
                                            // A derived good quantity still needs the remaining
                                            // plan and is refused when the defects exceed it,
                                            // because the subtraction would otherwise produce a
                                            // negative good quantity.
                                            var _needplanbaseqtystr = ctx.QuerySingle<string>("select PlanBaseQty-GoodBaseQty-DefectsBaseQty from Aps_Bill_TaskIndex where Deleted=0 and BillID=@taskbillid", new { taskbillid = dr.taskbillid }) ?? "0";
                                            if (decimal.Parse(_needplanbaseqtystr) < 0)
                                            {
                                                _goodbaseqtystr = "0";
                                            }
                                            var planprebaseqty = decimal.Parse(_needplanbaseqtystr) - decimal.Parse(_defectsbaseqtystr);
                                            if (planprebaseqty < 0)
                                            {
                                                itemresult.resultcode = "MoreThanPlanBaseQty";
                                                itemresult.resultmsg = "【失败】报工数量超过计划数";
                                                reqModel.billresultlist.Add(itemresult);
                                                // No rollback is needed because the transaction has
                                                // not begun yet.
                                                continue;
                                            }
                                            else
                                            {
                                                _goodbaseqtystr = planprebaseqty.ToString("0.########");
                                                _goodunitqtystr = _goodbaseqtystr;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        _ProductUnitId = reqParam.billheaddata.ptypeunitid;
                                        // The rate is looked up for the chosen unit, falling back
                                        // to "1" when no active row exists.
                                        _ptyperate = ctx.QuerySingle<string>("select UnitRate from Aps_Bas_PTypeUnit where IsStop=0 and PTypeID=@ptypeid and UnitID=@unitid", new { ptypeid = dr.productptypeid, unitid = _ProductUnitId }) ?? "1";
                                        _defectsunitqtystr = string.IsNullOrEmpty(reqParam.billheaddata.defectsunitqty) ? "0" : reqParam.billheaddata.defectsunitqty;
                                        _defectsbaseqtystr = (decimal.Parse(_defectsunitqtystr) * decimal.Parse(_ptyperate)).ToString("0.########");
                                        if (reqParam.billheaddata.goodqtytype == "0")
                                        {
                                            _goodunitqtystr = reqParam.billheaddata.goodunitqty;
                                            // Example: 10 good units at rate 4 are written as 40
                                            // base units, whatever the plan says.
                                            _goodbaseqtystr = (decimal.Parse(_goodunitqtystr) * decimal.Parse(_ptyperate)).ToString("0.########");
                                        }
                                        else if (reqParam.billheaddata.goodqtytype == "1")
                                        {
                                            // A null remaining value becomes "" and fails to
                                            // parse; the catch then reports this task's error.
                                            var _needplanbaseqtystr = ctx.QuerySingle<string>("select PlanBaseQty-GoodBaseQty-DefectsBaseQty from Aps_Bill_TaskIndex where Deleted=0 and BillID=@taskbillid", new { taskbillid = dr.taskbillid })??"";
                                        
                                            if (decimal.Parse(_needplanbaseqtystr) < 0)
                                            {
                                                _goodbaseqtystr = "0";
                                            }
                                            var planprebaseqty = decimal.Parse(_needplanbaseqtystr) - decimal.Parse(_defectsbaseqtystr);
                                            if (planprebaseqty < 0)
                                            {
                                                itemresult.resultcode = "MoreThanPlanBaseQty";
                                                itemresult.resultmsg = "【失败】报工数量超过计划数";
                                                reqModel.billresultlist.Add(itemresult);
                                                continue;
                                            }
                                            else
                                            {
                                                _goodbaseqtystr = planprebaseqty.ToString("0.########");
                                                // The good unit quantity is the derived base divided
                                                // by the rate, as in the capped path, so a rate of 0
                                                // throws into the catch.
                                                _goodunitqtystr = (decimal.Parse(_goodbaseqtystr) / decimal.Parse(_ptyperate)).ToString("0.########");
                                            }
                                        }
                                    }


                                    _insertcolname.Append("PTypeUnitID,");
                                    _insertcolvalue.Append("'" + SqlText(_ProductUnitId) + "',");

                                    _insertcolname.Append("GoodUnitQty,");
                                    _insertcolvalue.Append(SqlNumber(_goodunitqtystr) + ",");

                                    _insertcolname.Append("GoodBaseQty,");
                                    _insertcolvalue.Append(SqlNumber(_goodbaseqtystr) + ",");

                                    _insertcolname.Append("DefectsUnitQty,");
                                    _insertcolvalue.Append(SqlNumber(_defectsunitqtystr) + ",");

                                    _insertcolname.Append("DefectsBaseQty,");
                                    _insertcolvalue.Append(SqlNumber(_defectsbaseqtystr) + ",");

                                    _insertcolname.Append("ReportWorkBeginTime,");
                                    _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.reportworkbegintime) + "',");

                                    _insertcolname.Append("ReportWorkEndTime,");
                                    _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.reportworkendtime) + "',");

                                    _insertcolname.Append("WorkHour,");
                                    _insertcolvalue.Append(SqlNumber(!string.IsNullOrEmpty(reqParam.billheaddata.workhour) ? reqParam.billheaddata.workhour : "0") + ",");

                                    _insertcolname.Append("WorkMinute,");
                                    _insertcolvalue.Append(SqlNumber(!string.IsNullOrEmpty(reqParam.billheaddata.workminute) ? reqParam.billheaddata.workminute : "0") + ",");

                                    _insertcolname.Append("WagePricingWay,");
                                    _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.wagepricingway) + "',");

                                    // The transaction begins here, after all quantity checks, and
                                    // covers the price lookup and every write for this task.
                                    IDbTransaction trans = ctx.BeginTransaction();
                                    // The price lookup and the wage total follow the same rules as
                                    // in the capped path.
                                    var _wagesprice = Utils.GetTaskReportPrice(ctx, trans, dr.productptypeid, _ProductUnitId, dr.taskprocessid, reqParam.billheaddata.wagepricingway);
                                    var _wagestotal = (decimal.Parse(_goodbaseqtystr) * decimal.Parse(_wagesprice)).ToString("0.########");
                                    _insertcolname.Append("WagesPrice,");
                                    _insertcolvalue.Append(_wagesprice + ",");

                                    _insertcolname.Append("WagesTotal,");
                                    _insertcolvalue.Append("'" + _wagestotal + "',");

                                    _insertcolname.Append("BillStatus,");
                                    _insertcolvalue.Append("'2',");

                                    _insertcolname.Append("CreateLoginID,");
                                    _insertcolvalue.Append("'" + SqlText(reqParam.loginid) + "',");

                                    _insertcolname.Append("CreateTime,");
                                    _insertcolvalue.Append("GETDATE(),");

                                    _insertcolname.Append("BillAudit,");
                                    _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.billaudit) + "',");

                                    if (reqParam.billheaddata.billaudit == "1")
                                    {
                                        _insertcolname.Append("AuditLoginID,");
                                        _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.auditloginid) + "',");

                                        _insertcolname.Append("AuditTime,");
                                        _insertcolvalue.Append("GETDATE(),");
                                    }

                                    _insertcolname.Append("Comment,");
                                    _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.comment) + "',");

                                    _insertbuilder.Append("insert into Aps_Bill_ReportWorkBillData(");
                                    _insertbuilder.Append(_insertcolname.ToString().Remove(_insertcolname.Length - 1));
                                    _insertbuilder.Append(")");
                                    _insertbuilder.Append(" values (");
                                    _insertbuilder.Append(_insertcolvalue.ToString().Remove(_insertcolvalue.Length - 1));
                                    _insertbuilder.Append(") ;");
                                    // Defect rows are built exactly as in the capped path, with
                                    // the header unit and this task's rate.
                                    for (int i = 0; i < reqParam.billdefectslist.Count; i++)
                                    {
                                        var _insertINcolname = new StringBuilder();
                                        var _insertINcolvalue = new StringBuilder();

                                        _insertINcolname.Append("BillID,");
                                        _insertINcolvalue.Append("'" + SqlText((!string.IsNullOrEmpty(reqParam.billheaddata.billid)) ? reqParam.billheaddata.billid : newguid) + "',");

                                        _insertINcolname.Append("ProductionUserID,");
                                        _insertINcolvalue.Append("'" + SqlText(reqParam.billheaddata.productionuserid) + "',");

                                        _insertINcolname.Append("TaskProcessID,");
                                        _insertINcolvalue.Append("'" + SqlText(dr.taskprocessid) + "',");

                                        _insertINcolname.Append("PTypeUnitID,");
                                        _insertINcolvalue.Append("'" + SqlText(reqParam.billheaddata.ptypeunitid) + "',");

                                        _insertINcolname.Append("DefectsID,");
                                        _insertINcolvalue.Append("'" + SqlText(reqParam.billdefectslist[i].defectsid) + "',");

                                        _insertINcolname.Append("DefectsUnitQty,");
                                        _insertINcolvalue.Append(SqlNumber(!string.IsNullOrEmpty(reqParam.billdefectslist[i].defectsunitqty) ? reqParam.billdefectslist[i].defectsunitqty : "0") + ",");

                                        string insertdefectsbaseqtystr = (decimal.Parse(!string.IsNullOrEmpty(reqParam.billdefectslist[i].defectsunitqty) ? reqParam.billdefectslist[i].defectsunitqty : "0") * decimal.Parse(_ptyperate)).ToString("0.########");

                                        _insertINcolname.Append("DefectsBaseQty,");
                                        _insertINcolvalue.Append("'" + insertdefectsbaseqtystr + "',");

                                        _insertINcolname.Append("CreateTime,");
                                        _insertINcolvalue.Append("GETDATE(),");

                                        _insertINcolname.Append("IsStop,");
                                        _insertINcolvalue.Append("'0',");

                                        _insertINcolname.Append("Comment,");
                                        _insertINcolvalue.Append("'" + SqlText(reqParam.billdefectslist[i].comment) + "',");


                                        _insertdefectsbuilder.Append("insert into Aps_Bill_ReportWorkBillDefects(");
                                        _insertdefectsbuilder.Append(_insertINcolname.ToString().Remove(_insertINcolname.Length - 1));
                                        _insertdefectsbuilder.Append(")");
                                        _insertdefectsbuilder.Append(" values (");
                                        _insertdefectsbuilder.Append(_insertINcolvalue.ToString().Remove(_insertINcolvalue.Length - 1));
                                        _insertdefectsbuilder.Append(") ;");


                                    }

                                    // User-defined rows share this task's bill id.
                                    for (int i = 0; i < reqParam.billheaduserdefineddata.Count; i++)
                                    {
                                        var _userdefinedINcolname = new StringBuilder();
                                        var _userdefinedINcolvalue = new StringBuilder();


                                        _userdefinedINcolname.Append("BillID,");
                                        _userdefinedINcolvalue.Append("'" + SqlText((!string.IsNullOrEmpty(reqParam.billheaddata.billid)) ? reqParam.billheaddata.billid : newguid) + "',");

                                        _userdefinedINcolname.Append("UserDefinedID,");
                                        _userdefinedINcolvalue.Append("'" + SqlText(reqParam.billheaduserdefineddata[i].userdefinedid) + "',");

                                        _userdefinedINcolname.Append("UserDefinedValue,");
                                        _userdefinedINcolvalue.Append("'" + SqlText(reqParam.billheaduserdefineddata[i].userdefinedvalue) + "',");

                                        _userdefinedINcolname.Append("CreateTime,");
                                        _userdefinedINcolvalue.Append("GETDATE(),");

                                        _userdefinedINcolname.Append("Comment,");
                                        _userdefinedINcolvalue.Append("'',");

                                        _insertuserdefinedbuilder.Append("insert into Aps_Bill_ReportWorkBillUserDefinedData(");
                                        _insertuserdefinedbuilder.Append(_userdefinedINcolname.ToString().Remove(_userdefinedINcolname.Length - 1));
                                        _insertuserdefinedbuilder.Append(")");
                                        _insertuserdefinedbuilder.Append(" values (");
                                        _insertuserdefinedbuilder.Append(_userdefinedINcolvalue.ToString().Remove(_userdefinedINcolvalue.Length - 1));
                                        _insertuserdefinedbuilder.Append(") ;");
                                    }

                                    // Bill, defect and user-defined rows are executed in that
                                    // order under the open transaction.
                                    if (!string.IsNullOrEmpty(_insertbuilder.ToString()))
                                    {
                                        ctx.Execute(_insertbuilder.ToString(), null, trans);
                                    }
                                    if (!string.IsNullOrEmpty(_insertdefectsbuilder.ToString()))
                                    {
                                        ctx.Execute(_insertdefectsbuilder.ToString(), null, trans);
                                    }
                                    if (reqParam.billheaduserdefineddata.Count > 0)
                                    {
                                        ctx.Execute(_insertuserdefinedbuilder.ToString(), null, trans);
                                    }

                                    // The producer row and distributed state change only on this
                                    // user's first report for the task.
                                    var _updatetaskstateandproducersql = @"IF NOT EXISTS (SELECT 1 FROM Aps_Bill_TaskProducer WHERE BillID=@BillID AND LoginID=@LoginID)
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
                                    ctx.Execute(_updatetaskstateandproducersql, new { BillID = dr.taskbillid ,LoginID=reqParam.billheaddata.productionuserid}, trans);


                                    // An audited report starts a work order still at state '0'.
                                    if (reqParam.billheaddata.billaudit == "1")
                                    {
                                        string _updateworkorderbillstate = "UPDATE dbo.Aps_Bill_WorkOrderIndex SET BillState='1',RealityBeginTime=ISNULL(RealityBeginTime,GETDATE()) where BillID=@BillID AND BillState='0';";

                                        ctx.Execute(_updateworkorderbillstate, new { BillID = dr.workorderbillid }, trans);
                                    }


                                    // Commit happens before the follow-up check, as in the capped
                                    // path.
                                    ctx.Commit();

                                    // This call runs outside the transaction; a failure here marks
                                    // the task ERROR even though its bill is committed.
                                    Utils.CheckTaskWorkOrder(ctx, dr.workorderbillid, dr.taskbillid, "");
                                    #endregion


                                    // A task is reported as successful only after its commit and
                                    // check.
                                    reqModel.billresultlist.Add(itemresult);
                                }
                                catch (Exception ex)
                                {
                                    // Rollback runs only if a transaction is still open, for
                                    // example when an INSERT failed.
                                    if (ctx.HasBeginTransaction())
                                    {
                                        ctx.Rollback();
                                    }
                                    // The exception message becomes this task's result, and the
                                    // loop continues.
                                    itemresult.resultcode = ResCodeEnum.ERROR.ToString();
                                    itemresult.resultmsg = ex.Message;
                                    reqModel.billresultlist.Add(itemresult);
                                }
                                #endregion

                            }

                            // This is the same log entry as in the capped path, written once after
                            // the loop.
                            SubmitLogReqModel _log = new SubmitLogReqModel
                            {
                                factoryappid = reqParam.factoryappid,
                                dbname = reqParam.dbname,
                                editionname = reqParam.editionname,
                                loginid = reqParam.loginid,
                                OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                Platform = "MiniApp" /*小程序*/,
                                IP = "",
                                LogType = "0",
                                OperateType = reqParam.billheaddata.reportworksource == "FromScanCode" ? "6" : "3",/*等于3表示任务批量报工;=6表示扫码报工*/
                                ModuleType = "WorkOrder",
                                DataID = "",
                                DataCode = "",
                                Content = reqParam.billheaddata.reportworksource == "FromScanCode" ? "任务扫码报工" : "任务批量报工",
                                Comment = ""
                            };
                            // The log call shares the context but not any task's transaction.
                            SystemApiInvoker.SubmitLog(ctx, _log);

                            #endregion
                        }

                        // Both capped branches return here, including a batch rejected by the
                        // pre-check, so the uncapped loop below runs only when the config value is
                        // not "true".
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", reqModel);
                    }
                   
                    #endregion
                    #region 提报数不超计划数
                    // The uncapped loop performs the same per-task steps without any plan
                    // comparison.
                    foreach (SubmitBatchReportWorkBillData_billbodyprocess dr in reqParam.billbodyprocess)
                    {
                        #region 报工部分


                        SubmitBatchReportWorkBillData_billresult itemresult = new SubmitBatchReportWorkBillData_billresult
                        {
                            workorderbillid = dr.workorderbillid,
                            workorderbillcode = dr.workorderbillcode,
                            productptypeid = dr.productptypeid,
                            productptypename = dr.productptypename,
                            taskbillid = dr.taskbillid,
                            taskprocessid = dr.taskprocessid,
                            taskprocessname = dr.taskprocessname,
                            resultcode = ResCodeEnum.SUCCESS.ToString(),
                            resultmsg = "报工成功"
                        };
                        try
                        {
                            // Not-found, deleted and ended tasks are refused exactly as in the
                            // other loops.
                            var _tasksinglemodel = ctx.QuerySingle<dynamic>("select CAST(BillState as VARCHAR(1)) AS BillState,CAST(Deleted as VARCHAR(1)) AS Deleted from Aps_Bill_TaskIndex where BillID=@billid", new { billid = dr.taskbillid });

                            if (_tasksinglemodel == null)
                            {
                                SubmitBatchReportWorkBillData_billresult vtaskissueitemresult = itemresult;
                                vtaskissueitemresult.resultcode = ResCodeEnum.ERROR.ToString();
                                itemresult.resultmsg = "工单【" + dr.workorderbillcode + "】工序【" + dr.taskprocessname + "】的任务未找到；";

                                reqModel.billresultlist.Add(itemresult);
                                continue;
                            }

                            // BillState arrives as a one-character string because of the CAST in
                            // the query.
                            string _billstate = _tasksinglemodel.BillState;

                            // Deleted is compared as text, so only "1" counts as deleted.
                            if ((string)_tasksinglemodel.Deleted == "1")
                            {
                                SubmitBatchReportWorkBillData_billresult vtaskissueitemresult = itemresult;
                                vtaskissueitemresult.resultcode = ResCodeEnum.ERROR.ToString();
                                itemresult.resultmsg = "工单【" + dr.workorderbillcode + "】工序【" + dr.taskprocessname + "】的任务已不存在；";

                                reqModel.billresultlist.Add(itemresult);
                                continue;
                            }

                            // State "9" is refused before any transaction or write.
                            if (_billstate=="9")
                            {
                                SubmitBatchReportWorkBillData_billresult vtaskissueitemresult = itemresult;
                                vtaskissueitemresult.resultcode = ResCodeEnum.ERROR.ToString();
                                itemresult.resultmsg = "工单【" + dr.workorderbillcode + "】工序【" + dr.taskprocessname + "】的任务已结束；";

                                reqModel.billresultlist.Add(itemresult);
                                continue;
                            }

                            #region 报工数据


                            // The transaction is opened before any quantity work, so a parse
                            // failure further down is rolled back by the catch.
                            IDbTransaction trans = ctx.BeginTransaction();
                            var _insertbuilder = new StringBuilder();
                            var _insertdefectsbuilder = new StringBuilder();
                            var _insertuserdefinedbuilder = new StringBuilder();
                            var _insertcolname = new StringBuilder();
                            var _insertcolvalue = new StringBuilder();
                            Guid guid = Guid.NewGuid();
                            string newguid = guid.ToString();

                            // The same BillID rule applies: the header billid if given, otherwise
                            // a new GUID for this task.
                            _insertcolname.Append("BillID,");
                            _insertcolvalue.Append("'" + SqlText((!string.IsNullOrEmpty(reqParam.billheaddata.billid)) ? reqParam.billheaddata.billid : newguid) + "',");

                            _insertcolname.Append("SourceReportWorkBillID,");
                            _insertcolvalue.Append("'',");

                            _insertcolname.Append("LoginID,");
                            _insertcolvalue.Append("'" + SqlText(reqParam.loginid) + "',");

                            _insertcolname.Append("BillCode,");
                            // Each task requests its own bill code.
                            _insertcolvalue.Append("'" + Utils.GetFormalBillCode(reqParam.dbname, "ReportWork") + "',");

                            _insertcolname.Append("BillDate,");
                            _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.billdate) + "',");

                            _insertcolname.Append("ProductionUserID,");
                            _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.productionuserid) + "',");

                            _insertcolname.Append("ProductPTypeID,");
                            _insertcolvalue.Append("'" + SqlText(dr.productptypeid) + "',");

                            _insertcolname.Append("WorkOrderBillID,");
                            _insertcolvalue.Append("'" + SqlText(dr.workorderbillid) + "',");

                            _insertcolname.Append("TaskBillID,");
                            _insertcolvalue.Append("'" + SqlText(dr.taskbillid) + "',");

                            _insertcolname.Append("GoodsNumber,");
                            _insertcolvalue.Append("'',");

                            _insertcolname.Append("ProduceDate,");
                            _insertcolvalue.Append("'',");

                            _insertcolname.Append("ValidDate,");

                            _insertcolvalue.Append("'',");

                            _insertcolname.Append("erpitemid,");
                            _insertcolvalue.Append("'',");

                            _insertcolname.Append("TaskProcessID,");
                            _insertcolvalue.Append("'" + SqlText(dr.taskprocessid) + "',");


                            // The defaults are overwritten by the unit branches below.
                            string _ProductUnitId = "";
                            string _goodunitqtystr = "0";
                            string _goodbaseqtystr = "0";
                            string _defectsunitqtystr = "0";
                            string _defectsbaseqtystr = "0";
                            string _ptyperate = "1";
                            if (string.IsNullOrEmpty(reqParam.billheaddata.ptypeunitid))
                            {

                                // The default active unit is used when the header names none, and
                                // the rate stays "1".
                                _ProductUnitId = ctx.QuerySingle<string>("select UnitID from  Aps_Bas_PTypeUnit where IsStop=0 and IsDefault=1 and PTypeID=@ptypeid", new { ptypeid = dr.productptypeid }) ?? "";
                                _defectsunitqtystr = string.IsNullOrEmpty(reqParam.billheaddata.defectsunitqty) ? "0" : reqParam.billheaddata.defectsunitqty;

                                // The defect base quantity is again copied from defectsunitqty
                                // when defectsbaseqty is non-empty, and "0" otherwise.
                                _defectsbaseqtystr = string.IsNullOrEmpty(reqParam.billheaddata.defectsbaseqty) ? "0" : reqParam.billheaddata.defectsunitqty;

                                if (reqParam.billheaddata.goodqtytype == "0")
                                {
                                    // Stated good quantities are taken as given, with no plan
                                    // check.
                                    _goodunitqtystr = reqParam.billheaddata.goodunitqty;
                                    _goodbaseqtystr = reqParam.billheaddata.goodbaseqty;
                                }
                                else if (reqParam.billheaddata.goodqtytype == "1")
                                {
                                    // Here the derived good quantity is plan minus good already
                                    // reported, without subtracting existing defects or this
                                    // report's defects. Example: plan 100 and good 60 give 40. A
                                    // null result becomes "" and fails to parse.
                                    _goodbaseqtystr = ctx.QuerySingle<string>("select PlanBaseQty-GoodBaseQty from Aps_Bill_TaskIndex where Deleted=0 and BillID=@taskbillid", new { taskbillid = dr.taskbillid }) ?? "";
                                    // A negative remainder is clamped to 0, so a negative quantity
                                    // is never written on this branch.
                                    if (decimal.Parse(_goodbaseqtystr) < 0)
                                    {
                                        _goodbaseqtystr = "0";
                                    }
                                    // With rate 1, the unit quantity equals the base quantity.
                                    _goodunitqtystr = _goodbaseqtystr;
                                }
                            }
                            else
                            {
                                // When a unit is chosen, the header unit is used as given and its
                                // rate is looked up next.
                                _ProductUnitId = reqParam.billheaddata.ptypeunitid;

                                // The rate for the chosen unit is "1" when no active row exists.
                                _ptyperate = ctx.QuerySingle<string>("select UnitRate from Aps_Bas_PTypeUnit where IsStop=0 and PTypeID=@ptypeid and UnitID=@unitid", new { ptypeid = dr.productptypeid, unitid = _ProductUnitId }) ?? "1";

                                if (reqParam.billheaddata.goodqtytype == "0")
                                {
                                    _goodunitqtystr = reqParam.billheaddata.goodunitqty;
                                    // Example: 10 units at rate 4 give 40 base units.
                                    _goodbaseqtystr = (decimal.Parse(_goodunitqtystr) * decimal.Parse(_ptyperate)).ToString("0.########");
                                }
                                else if (reqParam.billheaddata.goodqtytype == "1")
                                {
                                    // The derived base quantity uses the same plan-minus-good
                                    // formula but is not clamped, so a negative remainder is
                                    // written as is. The unit quantity is base divided by rate.
                                    _goodbaseqtystr = ctx.QuerySingle<string>("select PlanBaseQty-GoodBaseQty from Aps_Bill_TaskIndex where Deleted=0 and BillID=@taskbillid", new { taskbillid = dr.taskbillid }) ?? "";
                                    _goodunitqtystr = (decimal.Parse(_goodbaseqtystr) / decimal.Parse(_ptyperate)).ToString("0.########");
                                }
                                // Defects are converted after the good quantity; neither value
                                // depends on the other.
                                _defectsunitqtystr = string.IsNullOrEmpty(reqParam.billheaddata.defectsunitqty) ? "0" : reqParam.billheaddata.defectsunitqty;
                                _defectsbaseqtystr = (decimal.Parse(_defectsunitqtystr) * decimal.Parse(_ptyperate)).ToString("0.########");
                            }


                            // The bill unit is the header unit or the looked-up default.
                            _insertcolname.Append("PTypeUnitID,");
                            _insertcolvalue.Append("'" + SqlText(_ProductUnitId) + "',");

                            _insertcolname.Append("GoodUnitQty,");
                            _insertcolvalue.Append(SqlNumber(_goodunitqtystr) + ",");

                            _insertcolname.Append("GoodBaseQty,");
                            _insertcolvalue.Append(SqlNumber(_goodbaseqtystr) + ",");

                            _insertcolname.Append("DefectsUnitQty,");
                            _insertcolvalue.Append(SqlNumber(_defectsunitqtystr) + ",");

                            // The defect base quantity is written unquoted through SqlNumber.
                            _insertcolname.Append("DefectsBaseQty,");
                            _insertcolvalue.Append(SqlNumber(_defectsbaseqtystr) + ",");

                            _insertcolname.Append("ReportWorkBeginTime,");
                            _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.reportworkbegintime) + "',");

                            _insertcolname.Append("ReportWorkEndTime,");
                            _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.reportworkendtime) + "',");

                            _insertcolname.Append("WorkHour,");
                            // Missing work hours and minutes default to 0.
                            _insertcolvalue.Append(SqlNumber(!string.IsNullOrEmpty(reqParam.billheaddata.workhour) ? reqParam.billheaddata.workhour : "0") + ",");

                            _insertcolname.Append("WorkMinute,");
                            _insertcolvalue.Append(SqlNumber(!string.IsNullOrEmpty(reqParam.billheaddata.workminute) ? reqParam.billheaddata.workminute : "0") + ",");

                            _insertcolname.Append("WagePricingWay,");
                            _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.wagepricingway) + "',");

                            // Wages use the good base quantity and the price that
                            // Utils.GetTaskReportPrice returns under this transaction.
                            var _wagesprice = Utils.GetTaskReportPrice(ctx, trans, dr.productptypeid, _ProductUnitId, dr.taskprocessid, reqParam.billheaddata.wagepricingway);
                            var _wagestotal = (decimal.Parse(_goodbaseqtystr) * decimal.Parse(_wagesprice)).ToString("0.########");
                            _insertcolname.Append("WagesPrice,");
                            _insertcolvalue.Append(_wagesprice + ",");

                            _insertcolname.Append("WagesTotal,");
                            // The wage total is written as a quoted literal, while WagesPrice
                            // above is unquoted.
                            _insertcolvalue.Append("'" + _wagestotal + "',");

                            _insertcolname.Append("BillStatus,");
                            _insertcolvalue.Append("'2',");

                            _insertcolname.Append("CreateLoginID,");
                            // The creator is the request loginid.
                            _insertcolvalue.Append("'" + SqlText(reqParam.loginid) + "',");

                            _insertcolname.Append("CreateTime,");
                            _insertcolvalue.Append("GETDATE(),");

                            _insertcolname.Append("BillAudit,");
                            // BillAudit is taken from the header.
                            _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.billaudit) + "',");

                            // The audit columns are included only for bills submitted as audited.
                            if (reqParam.billheaddata.billaudit == "1")
                            {
                                _insertcolname.Append("AuditLoginID,");
                                _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.auditloginid) + "',");

                                _insertcolname.Append("AuditTime,");
                                _insertcolvalue.Append("GETDATE(),");
                            }

                            _insertcolname.Append("Comment,");
                            _insertcolvalue.Append("'" + SqlText(reqParam.billheaddata.comment) + "',");

                            // The INSERT is assembled from the paired builders after the trailing
                            // commas are removed.
                            _insertbuilder.Append("insert into Aps_Bill_ReportWorkBillData(");
                            _insertbuilder.Append(_insertcolname.ToString().Remove(_insertcolname.Length - 1));
                            _insertbuilder.Append(")");
                            _insertbuilder.Append(" values (");
                            _insertbuilder.Append(_insertcolvalue.ToString().Remove(_insertcolvalue.Length - 1));
                            _insertbuilder.Append(") ;");
                            // Each header defect entry becomes a row for this task's bill.
                            for (int i = 0; i < reqParam.billdefectslist.Count; i++)
                            {
                                var _insertINcolname = new StringBuilder();
                                var _insertINcolvalue = new StringBuilder();

                                _insertINcolname.Append("BillID,");
                                _insertINcolvalue.Append("'" + SqlText((!string.IsNullOrEmpty(reqParam.billheaddata.billid)) ? reqParam.billheaddata.billid : newguid) + "',");

                                _insertINcolname.Append("ProductionUserID,");
                                _insertINcolvalue.Append("'" + SqlText(reqParam.billheaddata.productionuserid) + "',");

                                _insertINcolname.Append("TaskProcessID,");
                                _insertINcolvalue.Append("'" + SqlText(dr.taskprocessid) + "',");

                                _insertINcolname.Append("PTypeUnitID,");
                                _insertINcolvalue.Append("'" + SqlText(reqParam.billheaddata.ptypeunitid) + "',");

                                _insertINcolname.Append("DefectsID,");
                                _insertINcolvalue.Append("'" + SqlText(reqParam.billdefectslist[i].defectsid) + "',");

                                _insertINcolname.Append("DefectsUnitQty,");
                                _insertINcolvalue.Append(SqlNumber(!string.IsNullOrEmpty(reqParam.billdefectslist[i].defectsunitqty) ? reqParam.billdefectslist[i].defectsunitqty : "0") + ",");

                                // An empty defect quantity counts as 0 before conversion with this
                                // task's rate.
                                string insertdefectsbaseqtystr = (decimal.Parse(!string.IsNullOrEmpty(reqParam.billdefectslist[i].defectsunitqty) ? reqParam.billdefectslist[i].defectsunitqty : "0") * decimal.Parse(_ptyperate)).ToString("0.########");

                                _insertINcolname.Append("DefectsBaseQty,");
                                _insertINcolvalue.Append("'" + insertdefectsbaseqtystr + "',");

                                _insertINcolname.Append("CreateTime,");
                                _insertINcolvalue.Append("GETDATE(),");

                                _insertINcolname.Append("IsStop,");
                                _insertINcolvalue.Append("'0',");

                                _insertINcolname.Append("Comment,");
                                _insertINcolvalue.Append("'" + SqlText(reqParam.billdefectslist[i].comment) + "',");


                                _insertdefectsbuilder.Append("insert into Aps_Bill_ReportWorkBillDefects(");
                                _insertdefectsbuilder.Append(_insertINcolname.ToString().Remove(_insertINcolname.Length - 1));
                                _insertdefectsbuilder.Append(")");
                                _insertdefectsbuilder.Append(" values (");
                                _insertdefectsbuilder.Append(_insertINcolvalue.ToString().Remove(_insertINcolvalue.Length - 1));
                                _insertdefectsbuilder.Append(") ;");


                            }

                            // The user-defined values are repeated for each task's bill.
                            for (int i = 0; i < reqParam.billheaduserdefineddata.Count; i++)
                            {
                                var _userdefinedINcolname = new StringBuilder();
                                var _userdefinedINcolvalue = new StringBuilder();


                                _userdefinedINcolname.Append("BillID,");
                                _userdefinedINcolvalue.Append("'" + SqlText((!string.IsNullOrEmpty(reqParam.billheaddata.billid)) ? reqParam.billheaddata.billid : newguid) + "',");

                                _userdefinedINcolname.Append("UserDefinedID,");
                                _userdefinedINcolvalue.Append("'" + SqlText(reqParam.billheaduserdefineddata[i].userdefinedid) + "',");

                                _userdefinedINcolname.Append("UserDefinedValue,");
                                _userdefinedINcolvalue.Append("'" + SqlText(reqParam.billheaduserdefineddata[i].userdefinedvalue) + "',");

                                _userdefinedINcolname.Append("CreateTime,");
                                _userdefinedINcolvalue.Append("GETDATE(),");

                                _userdefinedINcolname.Append("Comment,");
                                _userdefinedINcolvalue.Append("'',");

                                _insertuserdefinedbuilder.Append("insert into Aps_Bill_ReportWorkBillUserDefinedData(");
                                _insertuserdefinedbuilder.Append(_userdefinedINcolname.ToString().Remove(_userdefinedINcolname.Length - 1));
                                _insertuserdefinedbuilder.Append(")");
                                _insertuserdefinedbuilder.Append(" values (");
                                _insertuserdefinedbuilder.Append(_userdefinedINcolvalue.ToString().Remove(_userdefinedINcolvalue.Length - 1));
                                _insertuserdefinedbuilder.Append(") ;");
                            }

                            if (!string.IsNullOrEmpty(_insertbuilder.ToString()))
                            {
                                ctx.Execute(_insertbuilder.ToString(), null, trans);
                            }
                            // The defect script runs only when the defect list produced text.
                            if (!string.IsNullOrEmpty(_insertdefectsbuilder.ToString()))
                            {
                                ctx.Execute(_insertdefectsbuilder.ToString(), null, trans);
                            }
                            // User-defined rows are inserted only when the header has any.
                            if (reqParam.billheaduserdefineddata.Count > 0)
                            {
                                ctx.Execute(_insertuserdefinedbuilder.ToString(), null, trans);
                            }

                            // A producer row is added and the task marked distributed only when
                            // this user has not reported on it before.
                            var _updatetaskstateandproducersql = @"IF NOT EXISTS (SELECT 1 FROM Aps_Bill_TaskProducer WHERE BillID=@BillID AND LoginID=@LoginID)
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
                            // The producer update is bound to the header's production user.
                            ctx.Execute(_updatetaskstateandproducersql, new { BillID = dr.taskbillid ,LoginID=reqParam.billheaddata.productionuserid}, trans);


                            // Audited reports move a work order still at state '0' to '1' and
                            // stamp its start time if that time is empty.
                            if (reqParam.billheaddata.billaudit == "1")
                            {
                                string _updateworkorderbillstate = "UPDATE dbo.Aps_Bill_WorkOrderIndex SET BillState='1',RealityBeginTime=ISNULL(RealityBeginTime,GETDATE()) where BillID=@BillID AND BillState='0';";

                                ctx.Execute(_updateworkorderbillstate, new { BillID = dr.workorderbillid }, trans);
                            }


                            // Each task commits on its own, so earlier tasks remain written if a
                            // later one fails.
                            ctx.Commit();

                            // The follow-up check runs after commit, outside the transaction.
                            Utils.CheckTaskWorkOrder(ctx, dr.workorderbillid, dr.taskbillid, "");
                            #endregion


                            reqModel.billresultlist.Add(itemresult);
                        }
                        catch (Exception ex)
                        {
                            // Rollback happens only when a transaction is open; the error message
                            // is then attached to this task.
                            if (ctx.HasBeginTransaction())
                            {
                                ctx.Rollback();
                            }
                            // The task is marked ERROR, and its message replaces the success text.
                            itemresult.resultcode = ResCodeEnum.ERROR.ToString();
                            itemresult.resultmsg = ex.Message;
                            reqModel.billresultlist.Add(itemresult);
                        }
                        #endregion

                    }

                    // One log entry is written for the request after the loop, typed by
                    // reportworksource.
                    SubmitLogReqModel _submitlog = new SubmitLogReqModel
                    {
                        factoryappid = reqParam.factoryappid,
                        dbname = reqParam.dbname,
                        editionname = reqParam.editionname,
                        loginid = reqParam.loginid,
                        OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                        Platform = "MiniApp" /*小程序*/,
                        IP = "",
                        LogType = "0",
                        OperateType = reqParam.billheaddata.reportworksource == "FromScanCode" ? "6" : "3",/*等于3表示任务批量报工;=6表示扫码报工*/
                        ModuleType = "WorkOrder",
                        DataID = "",
                        DataCode = "",
                        Content = reqParam.billheaddata.reportworksource == "FromScanCode" ? "任务扫码报工" : "任务批量报工",
                        Comment = ""
                    };
                    // A logging failure ends in the outer catch even though the bills are
                    // committed.
                    SystemApiInvoker.SubmitLog(ctx, _submitlog);

                    #endregion

                    // SUCCESS is returned even when some or all tasks failed; the per-task outcome
                    // is in billresultlist.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", reqModel);

                }
                #endregion



            }
            catch (Exception ex)
            {
                // Failures outside the per-task try blocks, such as the config read, context
                // creation or logging, end the request with ERROR and drop any results already
                // collected.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", "");
            }

        }

        /// <summary>
        /// Prepares a value for use inside a single-quoted SQL literal by doubling each quote,
        /// while the caller adds the surrounding quotes. Null stays null, which concatenates as an
        /// empty literal.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Parses with the current culture and prints with the invariant culture, so the written
        /// number uses '.' as the decimal separator and carries no quotes. Null input throws
        /// ArgumentNullException, and empty or non-numeric input throws FormatException.
        /// </summary>
        private static string SqlNumber(string value)
        {
            return decimal.Parse(value).ToString(CultureInfo.InvariantCulture);
        }
    }
}
