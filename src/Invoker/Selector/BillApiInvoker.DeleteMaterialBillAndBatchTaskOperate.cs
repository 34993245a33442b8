/*
 * Two API handlers on this partial invoker class. Each reads its request from the Param JSON,
 * opens a database context for the database named in the request, and returns an ExecuteResult.
 * DeleteMaterialBill has a stored procedure delete a material bill and turns the procedure's
 * status columns into a result message. When the delete succeeds, it writes a work-order log entry
 * through SystemApiInvoker.SubmitLog on the same connection. BatchSubmitTaskBillOperate goes
 * through a list of task bills, builds an UPDATE from each requested priority and state change,
 * moves the parent work order to started when a task starts, and logs every update that touched
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Carpa;
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Basic;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.Invoker.System;
using Newtonsoft.Json;


namespace TelriDor.MiniAppService.Invoker.Selector
{
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {

        public ExecuteResult DeleteMaterialBill()
        {
            // Deserialization happens before the try block, so malformed Param JSON throws to the
            // caller instead of producing an ERROR result.
            DeleteMaterialBillReqModel _param = JsonConvert.DeserializeObject<DeleteMaterialBillReqModel>(Param.ToString());
            // The response model is built outside the try so that the catch block can still fill
            // resultdata.
            DeleteMaterialBillResModel reqmodel = new DeleteMaterialBillResModel();
            reqmodel.resultdata = new Resultdata();

            try
            {


                var databaseFactory = Manger.Resolve<IDbContextFactory>();
                // The connection string is resolved from the request's dbname. The using block
                // disposes the context on every exit, including the early ERROR return.
                using (var cnn = databaseFactory.CreateDbContext(ConnectionUtils.GetConnectionString(_param.dbname)))
                {

                    // Only the first returned row is read. The code expects the columns
                    // ReturnValue, BillStatus, AppBillStatus and ErrorMsg.
                    DataTable dt = cnn.QueryDataTable("EXEC PR_Aps_DeletedMaterialBackBillData @billid,@loginid", new { billid = _param.billid, loginid = _param.loginid }, null, null, CommandType.Text, wirteRecord: true);
                    // If the procedure returns no rows, neither branch runs. The method still
                    // returns SUCCESS, with resultcode and resultmsg left unset.
                    if (dt.Rows.Count > 0)
                    {
                        // Values are compared as strings. A DBNull becomes "" through ToString, so
                        // anything other than "1" takes the failure path.
                        if(dt.Rows[0]["ReturnValue"].ToString() == "1")
                        {
                            reqmodel.resultdata.resultcode = "SUCCESS";
                            reqmodel.resultdata.resultmsg = "删除成功";
                        }
                        else
                        {

                            // The two status flags choose the message, and ErrorMsg is appended to
                            // it. For example, BillStatus "0" with AppBillStatus "1" gives the
                            // second message. Combinations not listed here leave resultmsg unset,
                            // but the method still returns ERROR.
                            if (dt.Rows[0]["BillStatus"].ToString() == "0" && dt.Rows[0]["AppBillStatus"].ToString() == "0")
                            {
                                reqmodel.resultdata.resultmsg = "单据删除失败：erp数据和指尖工厂数据都删除失败。" + dt.Rows[0]["ErrorMsg"].ToString();

                            }
                            if (dt.Rows[0]["BillStatus"].ToString() == "0" && dt.Rows[0]["AppBillStatus"].ToString() == "1")
                            {
                                reqmodel.resultdata.resultmsg = "单据删除失败：erp数据删除失败，指尖工厂数据删除成功。" + dt.Rows[0]["ErrorMsg"].ToString();
                            }
                            if (dt.Rows[0]["BillStatus"].ToString() == "1" && dt.Rows[0]["AppBillStatus"].ToString() == "0")
                            {
                                reqmodel.resultdata.resultmsg = "单据删除失败：erp数据删除成功，指尖工厂数据删除失败。" + dt.Rows[0]["ErrorMsg"].ToString();
                            }

                            // A failure returns here, before any logging, with resultcode left
                            // unset. The catch block is the only place that sets "CommonError".
                            return new ExecuteResult(ResCodeEnum.ERROR, "失败", "", reqmodel);
                        }

                        // This point is reached only when ReturnValue was "1", so a log entry is
                        // written only for deletions the procedure reported as successful.
                        if (reqmodel.resultdata.resultcode == "SUCCESS") //删除成功才记录日志
                        {
                           // Looks up the material bill code together with its parent work order's
                           // ID and code, so that the log entry can be filed against the work
                           // order.
                           var workorderbill = cnn.QueryDataTable("SELECT mi.BillCode,mi.WorkOrderBillID,wi.BillCode AS WorkOrderBillCode FROM dbo.Aps_Bill_MaterialBillIndex mi INNER JOIN dbo.Aps_Bill_WorkOrderIndex wi ON mi.WorkOrderBillID = wi.BillID WHERE mi.BillID = @billid", new { billid = _param.billid });

                            #region 日志

                            // The entry is recorded under ModuleType "WorkOrder" with OperateType
                            // "5". DataID and DataCode are the parent work order's, and the
                            // Content names the deleted material bill. OperateTime is local time
                            // with milliseconds.
                            SubmitLogReqModel reqModel = new SubmitLogReqModel
                            {
                                factoryappid = _param.factoryappid,
                                dbname = _param.dbname,
                                editionname = _param.editionname,
                                loginid = _param.loginid,
                                OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                Platform = "MiniApp",
                                IP = "",
                                LogType = "0",
                                OperateType = "5",
                                ModuleType = "WorkOrder",
                                DataID = workorderbill.Rows[0]["WorkOrderBillID"].ToString(),
                                DataCode = workorderbill.Rows[0]["WorkOrderBillCode"].ToString(),
                                Content = string.Format("单据【{0}】已删除", workorderbill.Rows[0]["BillCode"]),
                                Comment = ""
                            };
                            // The open connection is passed in, so the log is written through this
                            // same database context.
                            SystemApiInvoker.SubmitLog(cnn, reqModel);

                            #endregion
                        }

                    }
                   

                       
                }
                // Also reached when the procedure returned no rows, as described above.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", reqmodel);

            }
            catch (Exception ex)
            {

                // The error text is prefixed with the method name. Its resultcode "CommonError"
                // separates exceptions from failures the procedure reported.
                Logger.Error("指尖工厂接口：" + "DeleteMaterialBill" + " ,错误内容:" + ex.Message);
                reqmodel.resultdata.resultcode = "CommonError";
                reqmodel.resultdata.resultmsg = "指尖工厂接口：" + "DeleteMaterialBill" + " ,错误内容:" + ex.Message;
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", reqmodel);
            }

        }

        //批量任务单操作
        public ExecuteResult BatchSubmitTaskBillOperate()
        {
            // Items are handled one by one on a single connection. An exception partway through
            // stops the loop. Updates and logs already applied for earlier items stay in place,
            // and the method returns ERROR.
            try
            {
                // Unlike DeleteMaterialBill, deserialization is inside the try, so bad JSON or a
                // null taskbilllist ends in an ERROR result.
                BatchSubmitTaskBillOperateReqModel _param = JsonConvert.DeserializeObject<BatchSubmitTaskBillOperateReqModel>(Param.ToString());
                var databaseFactory = Manger.Resolve<IDbContextFactory>();
                using (var cnn = databaseFactory.CreateDbContext(ConnectionUtils.GetConnectionString(_param.dbname)))
                {
                    
                    foreach(var item in _param.taskbilllist)
                    {
                        // Entries with an empty taskbillid are skipped with no update and no log
                        // entry.
                        if (!string.IsNullOrEmpty(item.taskbillid))
                        {
                            //单据优先级
                            string billprioritysql = string.Empty;

                            string billpriority = string.Empty;

                            // Collects comma-terminated phrases from both switches. The trailing
                            // comma is removed before the text goes into the log.
                            string logContent = "";

                            if (!string.IsNullOrEmpty(item.billpriorityoperate))
                            {
                                // Maps the requested priority to a stored code, for example
                                // Urgency to "3". An unrecognized value leaves billpriority empty,
                                // so no SET clause and no log phrase are added.
                                switch (item.billpriorityoperate)
                                {
                                    case "Normal":
                                        billpriority = "0";
                                        logContent += "优先级变更为正常,";                                   
                                        break;
                                    case "Queue":
                                        billpriority = "2";
                                        logContent += "优先级变更为插单,";
                                        break;
                                    case "Stop":
                                        billpriority = "-1";
                                        logContent += "优先级变更为暂停,";
                                        break;
                                    case "Urgency":
                                        billpriority = "3";
                                        logContent += "优先级变更为加急,";
                                        break;
                                }
                                if (!string.IsNullOrEmpty(billpriority))
                                {
                                    // Each SET fragment ends in a comma, and the last comma is cut
                                    // off before the statement is built.
                                    billprioritysql += " BillPriority=@priority,";
                                }
                            }


                            //单据状态
                            string billstatesql = string.Empty;

                            string billstate = string.Empty;

                            if (!string.IsNullOrEmpty(item.billstateoperate))
                            {
                                // Maps the requested state: NotStarted to "0", Running to "1",
                                // Finished to "9", Canceled to "10". An unrecognized value adds
                                // nothing.
                                switch (item.billstateoperate)
                                {
                                    case "NotStarted":
                                        billstate = "0";
                                        logContent += "单据状态变为未开始,";                                 
                                        break;
                                    case "Running":
                                        billstate = "1";
                                        logContent += "单据状态变为已开始,";
                                        break;
                                    case "Finished":
                                        billstate = "9";
                                        logContent += "单据状态变为已结束,";
                                        break;
                                    case "Canceled":
                                        billstate = "10";
                                        logContent += "单据状态变为取消,";
                                        break;
                                }
                                if (!string.IsNullOrEmpty(billstate))
                                {
                                    // The state clause goes into the same builder as the priority
                                    // clause, so billprioritysql collects every SET fragment for
                                    // the task row.
                                    billprioritysql += " billstate=@billstate,";
                                }
                            }

                            // Continues only when at least one recognized priority or state was
                            // requested. Otherwise this item runs no SQL and writes no log.
                            if (!string.IsNullOrEmpty(billprioritysql))
                            {

                                // Reads the task's current state and its parent work order's ID,
                                // so that the transition rules below can compare the old state
                                // with the new one.
                                string ssql = @"select a.billstate,b.BillState as orderbillstate,a.WorkOrderBillID as workorderbillid from Aps_Bill_TaskIndex a
                                            inner join Aps_Bill_WorkOrderIndex b ON a.WorkOrderBillID=b.BillID and a.Deleted=0
                                            where a.deleted=0 and a.billid=@taskbillid;";

                                DataTable dt = cnn.QueryDataTable(ssql, new { taskbillid = item.taskbillid});

                                string workorderbillid = string.Empty;             
                                string task_billstate = string.Empty; //当前任务单状态
                                string workorder_billstate = string.Empty;//当前工单单状态
                                // If no row is found, task_billstate and workorderbillid stay
                                // empty. None of the transition checks that compare the old task
                                // state then match, but the task UPDATE still runs.
                                if(dt.Rows.Count > 0)
                                {
                                    workorderbillid = dt.Rows[0]["workorderbillid"].ToString();
                                    task_billstate = dt.Rows[0]["billstate"].ToString();
                                    workorder_billstate = dt.Rows[0]["orderbillstate"].ToString();
                                }

                                //处理工单
                                string orderupsql = string.Empty;
                                // orderupspan holds extra timestamp statements and orderupsql
                                // holds the work order state change. Both are appended after the
                                // task UPDATE in the same batch.
                                string orderupspan = string.Empty;
                                //第一个任务单开始，第一个任务单改成已开始，工单改为 已开始
                                if (task_billstate == "0" && billstate == "1")
                                {
                                    // The move from NotStarted to Running stamps the task's actual
                                    // start time.
                                    orderupspan += "update Aps_Bill_TaskIndex  set   RealityBeginTime=GETDATE() where deleted=0 and billid=@taskbillid;  \n";
                                    //第一个任务单开始，第一个任务单改成已开始，工单改为 已开始
                                    if (task_billstate == "0")
                                    {
                                        // The work order is set to state '1'. Its start time is
                                        // set only while it is still NULL, so a later task
                                        // starting does not overwrite it.
                                        orderupsql = "update Aps_Bill_WorkOrderIndex set billstate='1' where deleted=0 and billid=@workorderbillid;\n";
                                        orderupspan += "update Aps_Bill_WorkOrderIndex set RealityBeginTime=GETDATE() where deleted=0 and billid=@workorderbillid and RealityBeginTime IS NULL ;\n";
                                    }

                                }

                                //任务结束
                                if (task_billstate == "1" && billstate == "9")
                                {
                                    // The move from Running to Finished stamps the actual end
                                    // time.
                                    billprioritysql += " RealityEndTime=GETDATE(),";
                                }

                                //直接从未开始跳过到已结束
                                if (task_billstate == "0" && billstate == "9")
                                {
                                    // Jumping from NotStarted straight to Finished stamps the
                                    // start and end times together.
                                    billprioritysql += " RealityBeginTime=GETDATE() ,RealityEndTime=GETDATE(),";                                  
                                }
                                if (task_billstate == "9" && billstate == "1")
                                {
                                    // Reopening a finished task clears its end time and keeps its
                                    // start time.
                                    billprioritysql += " RealityEndTime=null,";
                                }
                                // Any move to NotStarted clears both times, whatever the previous
                                // state was.
                                if (billstate == "0")
                                {
                                    billprioritysql += " RealityBeginTime=null, RealityEndTime=null,";
                                }
                                // This fragment is always appended, so the builder always ends in
                                // a comma and the Substring below only ever removes that comma.
                                // Example: Queue priority with Running state on a task in state
                                // "0" gives " BillPriority=@priority, billstate=@billstate,
                                // UpdateTime=GETDATE(),UpdateLoginID=@login".
                                billprioritysql += " UpdateTime=GETDATE(),UpdateLoginID=@login,";

                                billprioritysql = billprioritysql.Substring(0, billprioritysql.Length - 1);

                                // Only fixed fragments are concatenated here. All item values
                                // reach the database as parameters.
                                string sql = "update Aps_Bill_TaskIndex  set  " + billprioritysql  + " where deleted=0 and billid=@taskbillid  ;\n";
                                sql += orderupspan;
                                if (!string.IsNullOrEmpty(orderupsql))
                                {
                                    sql += orderupsql;
                                }

                                // Every parameter is supplied even when a statement doesn't use
                                // it. A positive count from Execute is the only condition for
                                // writing the log.
                                if (cnn.Execute(sql, new
                                {
                                    taskbillid = item.taskbillid,
                                    priority = billpriority,
                                    billstate = billstate,
                                    login = _param.loginid,
                                    workorderbillid = workorderbillid
                                }) > 0)
                                {

                                    // Fetches the work order code and the process code and name so
                                    // that the log text can identify the task.
                                    string taskbillsql = @"SELECT woi.billcode,pro.processcode,pro.processname FROM Aps_Bill_TaskIndex  ti 
                                                    INNER JOIN Aps_Bill_WorkOrderIndex woi ON ti.WorkOrderBillID=woi.BillID
                                                    INNER JOIN Aps_Bas_Process pro ON ti.TaskProcessID=pro.ProcessID
                                                    WHERE ti.billid=@taskbillid";

                                    DataTable dt1 = cnn.QueryDataTable(taskbillsql, new { taskbillid = item.taskbillid});

                                    string workbillcode = string.Empty;
                                    string proccessfsn = string.Empty;
                                    string processname = string.Empty;

                                    string newcontent = string.Empty;

                                    // If no row is found, the work order code and process fields
                                    // stay blank in the log text.
                                    if (dt1.Rows.Count > 0)
                                    {
                                        workbillcode = dt1.Rows[0]["billcode"].ToString();
                                        proccessfsn = dt1.Rows[0]["processcode"].ToString();
                                        processname = dt1.Rows[0]["processname"].ToString();
                                    }

                                    // At least one recognized case added a comma-terminated
                                    // phrase, so logContent is not empty here and this removes
                                    // only its last comma.
                                    logContent = logContent.Substring(0, logContent.Length - 1);

                                     // Example shape of the result: work order code in brackets,
                                     // then "processcode|processname" in quotes, then the change
                                     // phrases.
                                     newcontent = "工单【" +  workbillcode + "】中的\"" + proccessfsn + "|" + processname + "\"任务" + logContent;

                                    #region 日志
                                    // Recorded under ModuleType "Task" with OperateType "6".
                                    // DataID is the task bill ID and DataCode is its work order
                                    // code.
                                    var reqModel = new SubmitLogReqModel
                                    {
                                        factoryappid = _param.factoryappid,
                                        dbname = _param.dbname,
                                        editionname = _param.editionname,
                                        loginid = _param.loginid,
                                        OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                        Platform = "MiniApp",
                                        IP = "",
                                        LogType = "0",
                                        OperateType = "6",
                                        ModuleType = "Task",
                                        DataID = item.taskbillid,
                                        DataCode = workbillcode,
                                        Content = newcontent,
                                        Comment = ""
                                    };
                                   SystemApiInvoker.SubmitLog(cnn, reqModel);

                                    #endregion
                                }
                            }
                        }


                    }

                 
                }
                // Returns SUCCESS even if items were skipped or updated no rows. The response
                // gives no per-item outcome.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "操作成功", "", "操作成功");
            }
            catch (Exception ex)
            {

                // Logs the exception message and returns ERROR with empty data.
                Logger.Error("指尖工厂接口：" + "SubmitTaskBillOperate" + " ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", "");
            }
        }

    }
}
