/*
 * Routes bill-related API calls to handler methods by lower-cased method name, and implements two
 * task-bill handlers: one that edits a task bill and one that reads it. Both handlers deserialize
 * the JSON in Param into a request model and open a database context from the request's dbname.
 * Both also return an ExecuteResult whose data is a response model. The edit handler first rejects
 * deleted bills and bills that already have report-work rows. It then updates the task index, its
 * producers and its report-work scope, plus the owning work order's process row, inside one
 * transaction. The read handler loads a header row with states decoded into words, then adds user
 * lists depending on the header's flags.
 */
using Carpa.Logger;
using Carpa;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Input.Basic;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Hands the service type, method name and parameter object to BasicInvoker; Invoke and the
        /// handlers read the method name and Param that come from it.
        /// </summary>
        public BillApiInvoker(Type serviceType, string methodName, object param)
             : base(serviceType, methodName, param)
        {
        }

        /// <summary>
        /// 执行方法
        /// </summary>
        /// <returns></returns>
        public ExecuteResult Invoke()
        {
            // Starts as a bare ERROR result, so a method name that matches no case falls through
            // to the return with this value and no message.
            ExecuteResult executeResult = new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR);

            // Lower-casing makes the dispatch ignore case, e.g. "GetTaskBillData" and
            // "gettaskbilldata" reach the same handler.
            switch (MethodName.ToLower())
            {
                // Every case label must stay all lower-case; a label containing a capital letter
                // could never equal the lowered name and would be unreachable.
                case "getworkorderbilllist":                   //获取工单单据列表
                    executeResult = GetWorkOrderBillList();
                    break;
                case "getworkorderbodyprocesslist":                   //获取工单单据工序列表
                    executeResult = GetWorkOrderBodyProcessList();
                    break;
                case "getworkorderbommaterials":                   //获取工单单据BOM物料列表
                    executeResult = GetWorkOrderBomMaterials();
                    break;
                case "getworkordergenerategraspcompletionbilllist":             //获取工单的完工单列表（用于凿子系统选单生成在凿子）
                    executeResult = GetWorkOrderGenerateGraspCompletionBillList();
                    break;
                case "getworkorderproductioncourse":                   //获取工单的生产进度
                    executeResult = GetWorkOrderProductionCourse();
                    break;
                case "submitworkorderoperate":                   //工单操作（下达、结单、取消结单、取消下达）
                    executeResult = SubmitWorkOrderOperate();
                    break;
                case "submitworkorderrevocation":                  //撤销工单
                    executeResult = SubmitWorkOrderRevocation();
                    break;
                case "submitworkorderdelete":                  //删除工单
                    executeResult = SubmitWorkOrderDelete();
                    break;
                case "submitworkorderbilldata":                   //工单单据数据提交（保存、审核）
                    executeResult = SubmitWorkOrderBillData();
                    break;
                case "getworkorderuserdefineddata":                   //获取工单自定义栏位数据
                    executeResult = GetWorkOrderUserDefinedData();
                    break;
                case "getworkorderbillhead":                 //获取工单单据表头数据
                    executeResult = GetWorkOrderBillHead();
                    break;
                case "submitworkorderbommaterials":                //工单单据BOM物料提交（保存）
                    executeResult = SubmitWorkOrderBomMaterials();
                    break;
                case "getworkorderselector":                 //获取工单单据下拉框数据
                    executeResult = GetWorkOrderSelector();
                    break;
                case "getworkorderdataofwaitgenerategraspbill":             //获取工单待生成在凿单的信息
                    executeResult = GetWorkOrderDataOfWaitGenerateGraspBill();
                    break;
                case "submitgenerategraspcompletionbill":             //提交生成在凿单
                    executeResult = SubmitGenerateGraspCompletionBill();
                    break;
                case "workordercheckbillstate":                   //工单检查单据状态
                    executeResult = WorkOrderCheckBillState();
                    break;
                case "workorderrefreshsyncgraspdata":                   //工单刷新同步在凿系统已完工数量
                    executeResult = WorkOrderRefreshSyncGraspData();
                    break;
                case "batchsubmittaskbilloperate":                   //任务单批量操作
                    executeResult = BatchSubmitTaskBillOperate();
                    break;
                case "getbatchreportworktaskbilllist":                   //获取批量报工的各个任务列表
                    executeResult = GetBatchReportWorkTaskBillList();
                    break;
                case "getbatchtaskbillreportworkscope":                   //检查任务单报工范围
                    executeResult = GetBatchTaskBillReportWorkScope();
                    break;
                case "taskbillcheckbillstate":                   //任务单检查单据状态
                    executeResult = TaskBillCheckBillState();
                    break;
                case "submitedittaskbilldata":                   //编辑的任务单数据
                    executeResult = SubmitEditTaskBillData();
                    break;
                case "gettaskbilldata":                   //查看任务单数据
                    executeResult = GetTaskBillData();
                    break;
                case "submitworkorderaddtaskprocess":                   //工单明细新增工艺路线
                    executeResult = SubmitWorkOrderAddTaskProcess();
                    break;
                case "submiteditworkordertaskbilldata":                   //工单下的编辑的任务单数据
                    executeResult = SubmitEditWorkOrderTaskBillData();
                    break;
                case "submittaskbillbatchoperate":                   //任务单批量操作
                    executeResult = SubmitTaskBillBatchOperate();
                    break;
                case "submittaskbilldistributedoperate":                   //任务单批量分派
                    executeResult = SubmitTaskBillDistributedOperate();
                    break;
                case "submittaskbilloperate":                   //任务单操作（计划、开工、报工、结单）
                    executeResult = SubmitTaskBillOperate();
                    break;
                case "gettaskbillreportworkscope":                   //获取任务单报工范围
                    executeResult = GetTaskBillReportWorkScope();
                    break;
                case "gettaskbillbyworkorder":                   //按工单分组获取任务单列表
                    executeResult = GetTaskBillByWorkOrder();
                    break;
                case "gettaskbilllist":                   //获取任务单列表
                    executeResult = GetTaskBillList();
                    break;
                case "submitbatchreportworkbilldata":  //批量报工（保存、审核）
                    executeResult = SubmitBatchReportWorkBillData();
                    break;
                case "getreportworkdatabytaskbill":  //按任务单查看报工数据
                    executeResult = GetReportWorkDataByTaskBill();
                    break;
                case "getreportworkuserdefineddata":  //获取报工单据自定义栏位数据
                    executeResult = GetReportWorkUserDefinedData();
                    break;
                case "submitreportworkbilldata":
                    executeResult = SubmitReportWorkBillData();
                    break;
                case "getreportworksummarydata":  //报工汇总界面数据
                    executeResult = GetReportWorkSummaryData();
                    break;
                case "getreportworkbilllist":  //获取报工单据列表
                    executeResult = GetReportWorkBillList();
                    break;
                case "submitreportworkauditoperate":  //报工单据审核操作
                    executeResult = SubmitReportWorkAuditOperate();
                    break;
                case "getreportworkbilldata":
                    executeResult = GetReportWorkBillData();
                    break;
                case "submitworkorderaddmaterial":
                    executeResult = SubmitWorkOrderAddMaterial();
                    break;
                case "submitmaterialbackbilldata":
                    executeResult = SubmitMaterialBackBillData();
                    break;
                case "getmaterialbillviewqueryconditioninfo":
                    executeResult = GetMaterialBillViewQueryConditionInfo();
                    break;
                case "getmaterialbillreport":
                    executeResult = GetMaterialBillReport();
                    break;
                case "getmaterialbilldata":
                    executeResult = GetMaterialBillData();
                    break;
                case "deletematerialbill":
                    executeResult = DeleteMaterialBill();
                    break;
            }
            // Each matched case replaces the default, so the result here is whatever the chosen
            // handler returned.
            return executeResult;
        }

      
        /// <summary>
        /// Validates and then rewrites one task bill. Reportable failures come back as an ERROR
        /// result instead of propagating, because everything runs inside the try block.
        /// </summary>
        public ExecuteResult SubmitEditTaskBillData()
        {
            // Deserialization runs before the try, so malformed JSON in Param escapes this method
            // instead of becoming an ERROR result.
            var model = JsonConvert.DeserializeObject<SubmitEditTaskBillDataReqModel>(Param.ToString());
            // resultdata is created up front so the catch block can set resultcode and resultmsg
            // without a null check.
            SubmitEditTaskBillDataResModel returndata = new SubmitEditTaskBillDataResModel() { resultdata = new Resultdata() };
            try
            {
                using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(model.dbname)))
                {

                    //检查单据是否被删除
                    string detailsql = $"select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_TaskIndex where BillID=@billid";
                    // Deleted is cast to a one-character string, so a deleted bill reads as "1"
                    // and the comparison below is a plain string test.
                    var isdelete = db.QuerySingle<string>(detailsql, new
                    {
                        billid = model.billid
                    });
                    if (isdelete == "1")
                    {
                        // This early return leaves resultdata.resultcode unset, unlike failures
                        // that go through the catch block, which set it to "ERROR".
                        return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR, "任务已不存在；", "", returndata);
                    }

                    //如果任务单已存在报工数据则not allow
                    var count = db.ExecuteScalar<int>("select count(1) from Aps_Bill_ReportWorkBillData where Deleted='0' and TaskBillID=@billid", new { billid = model.billid });
                    // Any non-deleted report-work row tied to this task blocks the edit, e.g. a
                    // count of 1 already stops it.
                    if (count > 0)
                    {
                        // Throwing here instead of returning routes the message through the catch
                        // block, which logs it and fills resultcode and resultmsg.
                        throw new Exception("该任务单已存在报工数据，不允许编辑");
                    }

                    //同一任务，新修改的工艺路线和单据原有的工艺路线不同时，直接替换报工范围的工序
                    string oldtaskprocessid = db.QuerySingle<string>("select taskprocessid from Aps_Bill_TaskIndex where BillID=@billid", new { billid = model.billid });

                    // Rewrites the editable task fields and stamps the editor and the server time.
                    // WorkOrderDetailID is not touched, so it can still be read after this update.
                    string upsql = @"UPDATE Aps_Bill_TaskIndex SET taskprocessid=@taskprocessid ,reportworkscope=@reportworkscope,planbaseqty=@planbaseqty,planbegintime=@planbegintime,planendtime=@planendtime,comment=@comment,billdistributedstate = @billdistributedstate,
                            updateloginid=@LoginId,updatetime=GETDATE() WHERE billid=@billid";
                    // The distributed flag follows only the incoming list: "1" when at least one
                    // user is assigned, otherwise "0".
                    string billdistributedstate = "0";
                    if (model.allocateduserlist != null && model.allocateduserlist.Count > 0)
                    {
                        billdistributedstate = "1";
                    }
                    // Every write from here to Commit is passed this transaction, so the task
                    // update, producer rows, scope rows and process-body update are committed
                    // together.
                    var tran = db.BeginTransaction();
                    // The stored process ID was read before this update, so the comparison further
                    // down sees the old value rather than the one just written.
                    db.Execute(upsql, new { billid = model.billid, loginid = model.loginid, taskprocessid = model.taskprocessid, reportworkscope = model.reportworkscope, planbaseqty = model.planbaseqty, planbegintime = model.planbegintime, planendtime = model.planendtime, comment = model.comment, billdistributedstate = billdistributedstate }, tran);
                    //删除原来指派生产人员重新添加(模拟工序处理)
                    if (model.allocateduserlist != null && model.allocateduserlist.Count > 0)
                    {
                        // All existing producers for the bill are deleted before the new ones are
                        // inserted. Sending the same login twice therefore yields two rows, not an
                        // update.
                        string upallocateduserdetail = $"delete from Aps_Bill_TaskProducer where BillID=@billid";
                        db.Execute(upallocateduserdetail, new { billid = model.billid }, tran);
                        // Inserts one producer row per list item, each with the same bill ID and
                        // the server time.
                        model.allocateduserlist.ForEach(item =>
                        {
                            string detailsql = @"INSERT INTO  Aps_Bill_TaskProducer(BillID,LoginID,CreateTime) VALUES (@billid,@login,GETDATE());";
                            db.Execute(detailsql, new { billid = model.billid, login = item.loginid }, tran);
                        });

                    }

                    //模拟增加任务时写入报工范围
                    if (model.taskprocessid != oldtaskprocessid)
                    {
                        // Deletes the bill's scope rows and then copies every login and comment
                        // configured for the new process, so after a change the task's scope
                        // matches the process defaults exactly.
                        string taskreportworkscopesql = @"
                                                            DELETE FROM Aps_Bill_TaskReportWorkScope WHERE BillID=@billid           
                                                            INSERT INTO Aps_Bill_TaskReportWorkScope(BillID,LoginID,CreateTime,Comment) 
		                                                	SELECT @billid,LoginID,GETDATE(),Comment FROM Aps_Bas_ProcessReportWorkScope prw WHERE prw.ProcessID=@processid";
                        db.Execute(taskreportworkscopesql, new { processid = model.taskprocessid, billid = model.billid }, tran);
                    }

                    //根据任务单查找工单明细id
                    string detailidsql = @"select WorkOrderDetailID from Aps_Bill_TaskIndex where billid=@billid";
                    // Looks up the work order detail that owns this task, so the process
                    // parameters below land on that detail's process row.
                    string detailid = db.ExecuteScalar<string>(detailidsql,new { billid = model.billid });

                    //更新工单工序的参数
                    string detailsql1 = @"UPDATE Aps_Bill_WorkOrderProcessBody SET processtype=@processtype,reportworkqtyratio=@reportworkqtyratio,planmanhour=@planmanhour,planbaseqty=@planbaseqty where detailid=@detailid;";
                    // Copies the process type, report ratio, planned hours and planned base
                    // quantity onto the work order's process row. The planned base quantity is
                    // therefore written to both the task and that row.
                    db.Execute(detailsql1, new
                    {
                        detailid = detailid,
                        processtype=model.processtype,
                        reportworkqtyratio=model.reportworkqtyratio,
                        planmanhour=model.planmanhour,
                        planbaseqty = model.planbaseqty
                    }, tran);

                    // Commits the shared transaction; an exception before this point skips the
                    // commit and goes to the catch block.
                    db.Commit();
                }
                // The response carries resultcode "SUCCESS" inside the data in addition to the
                // SUCCESS code of the ExecuteResult.
                returndata.resultdata.resultcode = "SUCCESS";
                return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.SUCCESS, "成功", "", returndata);

            }
            catch (Exception ex)
            {
                // The exception message is written both into the response data and into the
                // ExecuteResult message, and is logged with the handler name.
                returndata.resultdata.resultcode = "ERROR";
                returndata.resultdata.resultmsg = ex.Message;
                LoggerExtension.Error(Logger, "指尖工厂接口：SubmitEditTaskBillData ,错误内容:" + ex.Message);
                return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR, ex.Message, "", returndata);

            }
        }

   
        /// <summary>
        /// Returns one task bill's header, formatted for display, plus its assigned producers and
        /// report-work scope users when the header's flags call for them.
        /// </summary>
        public ExecuteResult GetTaskBillData()
        {
            // As in the edit handler, deserialization sits outside the try, so bad JSON is not
            // turned into an ERROR result.
            var model = JsonConvert.DeserializeObject<GetTaskBillDataReqModel>(Param.ToString());
            GetTaskBillDataResModel returndata = new GetTaskBillDataResModel();
            try
            {
                //查询表头
                string wheresql = @"select task.billid ,task.billcode,task.billdate,task.workorderbillid,bill.billcode as workorderbillcode,task.workorderdetailid,task.tasksource,bill.productptypeid,p.PTypeCode as productptypecode,p.PTypeName as productptypename,p.ItemTypeID,CAST(p.UseBatch  AS VARCHAR(1)) AS usebatch,
                                        bill.goodsnumber,p.Standard,p.Type,p.Area,bill.producedate,bill.validdate,task.taskprocessid,abp.ProcessCode as taskprocesscode,abp.ProcessName as taskprocessname,
                                        dbo.FN_Aps_NumberClearZero(CAST(body.ReportWorkQtyRatio  AS VARCHAR(100))) as reportworkqtyratio,
                                        task.reportworkscope,abu.UnitName AS baseunitname,
                                        dbo.FN_Aps_NumberClearZero(CAST(task.planbaseqty  AS VARCHAR(100))) as planbaseqty,dbo.FN_Aps_NumberClearZero(CAST(task.completebaseqty  AS VARCHAR(100))) as completebaseqty,dbo.FN_Aps_NumberClearZero(CAST(task.goodbaseqty  AS VARCHAR(100))) as goodbaseqty,
                                        dbo.FN_Aps_NumberClearZero(CAST(task.defectsbaseqty  AS VARCHAR(100))) as defectsbaseqty,CAST(task.complete  AS VARCHAR(1)) as complete,
                                        CAST((task.CompleteBaseQty/NULLIF(task.PlanBaseQty,0))*100 AS NUMERIC(5,0)) AS completeratio,
										ISNULL(CASE WHEN CONVERT(varchar(10), task.planbegintime,120)='1900-01-01' THEN '' ELSE CONVERT(varchar(16), task.planbegintime , 120) END,'') as planbegintime ,
										ISNULL(CASE WHEN CONVERT(varchar(10), task.planendtime,120)='1900-01-01' THEN '' ELSE CONVERT(varchar(16), task.planendtime , 120) END,'') as planendtime  ,
										ISNULL(CASE WHEN CONVERT(varchar(10), task.realitybegintime,120)='1900-01-01' THEN '' ELSE CONVERT(varchar(16), task.realitybegintime , 120) END,'') as realitybegintime  ,
										ISNULL(CASE WHEN CONVERT(varchar(10), task.realityendtime,120)='1900-01-01' THEN '' ELSE CONVERT(varchar(16), task.realityendtime , 120) END,'') as realityendtime  ,
                                        CASE WHEN task.billdistributedstate ='0' THEN 'Undistributed' WHEN task.billdistributedstate ='1' THEN 'Allocated' ELSE '' END AS  billdistributedstate,
                                        CASE WHEN task.BillState!='9' AND task.planendtime<GETDATE() THEN 'Overdue' 
                                        ELSE 'Normal' END as billoverdue, 
                                        bill.erpitemid,--bpl.FullName AS erpitemname,
                                        CASE WHEN task.billpriority = '0' THEN 'Normal'
                                        WHEN task.billpriority = '2' THEN 'Queue'
                                        WHEN task.billpriority = '-1' THEN 'Stop'
                                        WHEN task.billpriority = '3' THEN 'Urgency'
                                        ELSE '' END AS billpriority,
                                        CASE WHEN task.BillState = '0' THEN 'NotStarted'
                                        WHEN task.BillState = '1' THEN 'Running'
                                        WHEN task.BillState = '9' THEN 'Finished'
                                        WHEN task.BillState = '10' THEN 'Canceled'
                                        ELSE '' END AS billstate,CONVERT(varchar, task.createtime , 120) as createtime,task.createloginid,createuser.UserName as createloginname,task.updateloginid,updateuser.UserName as updateloginname,CONVERT(varchar, task.updatetime , 120) as updatetime,task.comment
                                        from Aps_Bill_TaskIndex task
                                        LEFT JOIN Aps_Bill_WorkOrderIndex bill ON task.workorderbillid=bill.BillID
                                        LEFT JOIN Aps_Bill_WorkOrderProcessBody body ON task.workorderdetailid=body.DetailID
                                        INNER JOIN Aps_Bas_PType p ON bill.ProductPTypeID=p.PTypeID
                                        LEFT JOIN dbo.Aps_Bas_PTypeUnit abpu ON p.PTypeID=abpu.PTypeID AND abpu.IsDefault='1'
                                        LEFT JOIN dbo.Aps_Bas_Unit abu ON abpu.UnitID=abu.UnitID
                                        LEFT JOIN Aps_Bas_Process abp ON task.taskprocessid=abp.ProcessID
                                        LEFT JOIN dbo.Aps_Sys_User createuser ON task.CreateLoginID = createuser.LoginID
                                        LEFT JOIN dbo.Aps_Sys_User updateuser ON task.UpdateLoginID = updateuser.LoginID
                                        LEFT JOIN Bas_PType_Item bpl ON bill.erpitemid=bpl.ItemID
                                        where task.BillStatus='2' AND task.Deleted='0'  and task.billid=@billid ";

                
  
                // The header SQL only matches tasks with BillStatus '2' that are not deleted.
                // Numbers pass through FN_Aps_NumberClearZero and come back as strings.
                // completeratio uses NULLIF, so a zero planned quantity gives NULL instead of a
                // divide error, e.g. 30 done of 120 planned gives 25. Dates stored as 1900-01-01
                // come back as empty strings, and other dates as 'yyyy-mm-dd hh:mi'. billoverdue
                // is 'Overdue' when the state is not '9' and the planned end has passed. This
                // includes cancelled tasks ('10').
                using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(model.dbname)))
                {

                    //检查单据是否被删除
                    string issql = $"select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_TaskIndex where BillID=@billid";
                    var isdelete = db.QuerySingle<string>(issql, new
                    {
                        billid = model.billid
                    });
                    // A deleted task returns an error that still carries the empty returndata,
                    // whereas exceptions return an empty string as data.
                    if (isdelete == "1")
                    {
                        return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR, "任务已不存在；", "", returndata);
                    }

                    // QueryFirstOrDefault yields null when no row matches the filters, for example
                    // when BillStatus is not '2'. The INNER JOIN on the product type also drops
                    // tasks whose work order has no matching product row.
                    returndata.billheaddata = db.QueryFirstOrDefault<TaskBillData_billheaddata>(wheresql, new { billid = model.billid });
                    if (returndata.billheaddata == null)
                    {
                        // The missing-row case is thrown so that it is logged and returned through
                        // the catch block with the same error shape as other failures.
                        throw new Exception("任务未找到；");
                    }
                    // The header query selects only erpitemid, so the item name is filled in
                    // separately through Common.Utils.GetErpItemName on the same connection.
                    returndata.billheaddata.erpitemname = Common.Utils.GetErpItemName(db, returndata.billheaddata.erpitemid);
                    // This tests the decoded word "Allocated", which the SQL produces from
                    // billdistributedstate '1', not the raw flag value.
                    if (returndata.billheaddata.billdistributedstate == "Allocated")
                    {
                        // The INNER JOIN on Aps_Sys_User leaves out producer rows whose login has
                        // no user record.
                        string sql1 = @"select task.LoginID as loginid,asuser.UserName as loginname,task.Comment as comment from Aps_Bill_TaskProducer task
                                                    INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
                                                    where task.BillID=@BillID";
                        returndata.billheaddata.allocateduserlist = db.Query<Allocateduser>(sql1, new { BillID = model.billid }).ToList();
                    }
                    // The scope user list is loaded only when reportworkscope is "1". For any
                    // other value the list stays at its default.
                    if(returndata.billheaddata.reportworkscope == "1")
                    {
                        // Reads the task's own scope rows, which the edit handler rebuilds from
                        // the process defaults whenever the process changes.
                        string sql2 = @"select task.LoginID as loginid,asuser.UserName as loginname,task.Comment as comment from Aps_Bill_TaskReportWorkScope task
                                                    INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
                                                    where task.BillID=@BillID";
                        returndata.billheaddata.reportworkscopeuserlist = db.Query<Allocateduser>(sql2, new { BillID = model.billid }).ToList();
                    }
                }
                
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, "指尖工厂接口：GetTaskBillData ,错误内容:" + ex.Message);
                // Unlike the early-return path, this error result carries an empty string as data
                // rather than the response model.
                return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR, ex.Message, "", "");
            }
            // Success carries an empty message and the filled response model.
            return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.SUCCESS, "", "", returndata);
        }

    }
}
