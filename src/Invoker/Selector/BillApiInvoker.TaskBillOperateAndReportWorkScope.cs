/*
 * Two task-bill endpoints share one pattern: each reads its request from the JSON in Param, opens
 * a database context chosen by the request's dbname, and returns an ExecuteResult.
 * SubmitTaskBillOperate turns priority and state keywords into one SQL batch. The batch updates
 * the task row, sets or clears its actual begin and end times based on the old and new state, and
 * can start the parent work order. A system log entry is written if rows were changed.
 * GetTaskBillReportWorkScope lists who may report work on a task, with the SysType=1 user placed
 * first. Any exception is logged and returned as an ERROR result instead of being thrown.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.Invoker.System;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    /// <summary>
    /// 指令单接口服务
    /// </summary>
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 提交任务单据操作
        /// </summary>
        /// <returns></returns>
        public ExecuteResult SubmitTaskBillOperate()
        {
            try
            {
                SubmitTaskBillOperateReqModel input = JsonConvert.DeserializeObject<SubmitTaskBillOperateReqModel>(Param.ToString());

                // Accumulates "column=value," fragments, each ending in a comma. It stays empty
                // when neither keyword is recognised, which skips all database work.
                string strSqlu = string.Empty;
                if (string.IsNullOrEmpty(input.taskbillid))
                {
                    throw new Exception("任务单单据ID不能为空");
                }
                string strPriority = string.Empty;
                // Gets one comma-terminated phrase for every recognised keyword, so it is
                // non-empty whenever strSqlu is. The trailing-comma trim before logging relies on
                // this.
                string strMessage = "";
                if (!string.IsNullOrEmpty(input.billpriorityoperate))
                {
                    switch (input.billpriorityoperate)
                    {
                        case "Normal":
                            strPriority = "0";
                            strMessage += "优先级变更为正常,";
                            break;
                        case "Queue":
                            strPriority = "2";
                            strMessage += "优先级变更为插单,";
                            break;
                        case "Stop":
                            strPriority = "-1";
                            strMessage += "优先级变更为暂停,";
                            break;
                        case "Urgency":
                            strPriority = "3";
                            strMessage += "优先级变更为加急,";
                            break;
                        // An unknown keyword leaves strPriority empty, so no priority column is
                        // added and no message is recorded.
                        default:
                            break;
                    }
                    if (!string.IsNullOrEmpty(strPriority))
                    {
                        strSqlu += " BillPriority=@priority,";
                    }
                }

                string strstate = string.Empty;

                if (!string.IsNullOrEmpty(input.billstateoperate))
                {
                    switch (input.billstateoperate)
                    {
                        case "NotStarted":
                            strstate = "0";
                            strMessage += "单据状态变为未开始,";
                            break;
                        case "Running":
                            strstate = "1";
                            strMessage += "单据状态变为已开始,";
                            break;
                        case "Finished":
                            strstate = "9";
                            strMessage += "单据状态变为已结束,";
                            break;
                        case "Canceled":
                            strstate = "10";
                            strMessage += "单据状态变为取消,";
                            break;

                        // As with priority, an unrecognised state keyword adds nothing and is
                        // silently ignored.
                        default:
                            break;
                    }

                    if (!string.IsNullOrEmpty(strstate))
                    {
                        strSqlu += " billstate=@billstate,";
                    }
                }
                if (!string.IsNullOrEmpty(strSqlu))
                {
                    using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(input.dbname)))
                    {
                        string strsql = @"select a.billstate,b.BillState as orderbillstate,a.WorkOrderBillID as workorderbillid from Aps_Bill_TaskIndex a
                                            inner join Aps_Bill_WorkOrderIndex b ON a.WorkOrderBillID=b.BillID and a.Deleted=0
                                            where a.deleted=0 and a.billid=@taskbillid;";
                        // Reads the task's current state and its work order ID. If no row matches,
                        // the old state stays empty and none of the transition branches below
                        // apply.
                        var dataTable = dbContext.QueryDataTable(strsql, new { taskbillid = input.taskbillid });
                        string workorderbillid = string.Empty;
                        string oldbillstate = string.Empty;
                        string oldtaskbillstate = string.Empty;
                        string strSqla = string.Empty;

                        if (dataTable.Rows.Count > 0)
                        {
                            workorderbillid = dataTable.Rows[0]["workorderbillid"].ToString();
                            oldbillstate = dataTable.Rows[0]["billstate"].ToString();
                            oldtaskbillstate = dataTable.Rows[0]["orderbillstate"].ToString();
                        }

                        string strSql = string.Empty;
                        string strtaskstate = string.Empty;

                        // Moving from not started (0) to started (1) stamps the task's begin time.
                        // It also moves the work order to state 1 and sets the work order's begin
                        // time only if it has none yet.
                        if (oldbillstate.Equals("0") && strstate == "1")
                        {
                            strtaskstate += "update Aps_Bill_TaskIndex  set   RealityBeginTime=GETDATE() where deleted=0 and billid=@taskbillid;  \n";
                            if (oldbillstate.Equals("0"))
                            {
                                strSqla = "update Aps_Bill_WorkOrderIndex set billstate='1' where deleted=0 and billid=@workorderbillid;\n";
                                strtaskstate += "update Aps_Bill_WorkOrderIndex set RealityBeginTime=GETDATE() where deleted=0 and billid=@workorderbillid and RealityBeginTime IS NULL ;\n";
                            }
                        }

                        // Finishing a started task records only the end time, because the begin
                        // time was set when it started.
                        if (oldbillstate.Equals("1") && strstate == "9")
                        {
                            strSqlu += " RealityEndTime=GETDATE(),";
                        }
                        // Jumping straight from 0 to 9 sets begin and end time to the same moment,
                        // so a finished task never lacks a begin time.
                        if (oldbillstate.Equals("0") && strstate == "9")
                        {
                            strSqlu += " RealityBeginTime=GETDATE() ,RealityEndTime=GETDATE(),";
                        }
                        // Reopening a finished task clears its end time and keeps the original
                        // begin time.
                        if (oldbillstate.Equals("9") && strstate == "1")
                        {
                            strSqlu += " RealityEndTime=null,";
                        }

                        // Resetting to not started clears both actual times, whatever the previous
                        // state was.
                        if (strstate.Equals("0"))
                        {
                            strSqlu += " RealityBeginTime=null, RealityEndTime=null,";
                        }

                        strSqlu += " UpdateTime=GETDATE(),UpdateLoginID=@login,";
                        // Drops the final comma so the SET list is valid SQL. This is safe because
                        // UpdateTime/UpdateLoginID is always appended just before it.
                        strSqlu = strSqlu.Substring(0, strSqlu.Length - 1);

                        // The task update comes first, followed by any extra task and work order
                        // statements. All of them share the parameter object passed to Execute
                        // below.
                        strSql = "update Aps_Bill_TaskIndex  set  " + strSqlu + " where deleted=0 and billid=@taskbillid  ;\n";
                        strSql += strtaskstate;
                        if (!string.IsNullOrEmpty(strSqla))
                        {
                            strSql += strSqla;
                        }

                        // Parameters not used by the batch are simply passed along unused.
                        // workorderbillid is empty when the earlier lookup found no row.
                        int num = dbContext.Execute(strSql, new { taskbillid = input.taskbillid, priority = strPriority, billstate = strstate, login = input.loginid, workorderbillid = workorderbillid });
                        // A positive affected-row count is treated as success and triggers the log
                        // entry. Zero means the task row was not updated, for example because it
                        // is deleted or does not exist.
                        if (num > 0)
                        {
                            //增加系统日志
                            string strfsql = @"SELECT woi.billcode,pro.processcode,pro.processname FROM Aps_Bill_TaskIndex  ti 
                                                    INNER JOIN Aps_Bill_WorkOrderIndex woi ON ti.WorkOrderBillID=woi.BillID
                                                    INNER JOIN Aps_Bas_Process pro ON ti.TaskProcessID=pro.ProcessID
                                                    WHERE ti.billid=@taskbillid";

                            var dataTabled = dbContext.QueryDataTable(strfsql, new { taskbillid = input.taskbillid });
                            var BillCode = string.Empty;
                            var ProcessCode = string.Empty;
                            var ProcessName = string.Empty;
                            string strCent = string.Empty;
                            if (dataTabled.Rows.Count > 0)
                            {
                                BillCode = dataTabled.Rows[0]["billcode"].ToString();
                                ProcessCode = dataTabled.Rows[0]["processcode"].ToString();
                                ProcessName = dataTabled.Rows[0]["processname"].ToString();
                            }

                            // Removes the trailing comma from the last phrase, for example
                            // "优先级变更为插单,单据状态变为已开始," becomes "优先级变更为插单,单据状态变为已开始".
                            strMessage = strMessage.Substring(0, strMessage.Length - 1);

                            strCent = "工单【" + BillCode + "】中的\"" + ProcessCode + "|" + ProcessName + "\"任务" + strMessage;
                            var logReqModel = new SubmitLogReqModel()
                            {
                                factoryappid = input.factoryappid,
                                dbname = input.dbname,
                                editionname = input.editionname,
                                loginid = input.loginid,
                                OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                Platform = "MiniApp",
                                IP = "",
                                LogType = "0",
                                OperateType = "6",
                                ModuleType = "Task",
                                DataID = input.taskbillid,
                                DataCode = BillCode,
                                Content = strCent,
                                Comment = ""
                            };
                            // The log is written through the same open context as the update. It
                            // goes into the same database selected by dbname.
                            SystemApiInvoker.SubmitLog(dbContext, logReqModel);

                            return new ExecuteResult(ResCodeEnum.SUCCESS, "操作成功", "", "操作成功");
                        }
                        else
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "失败：没有数据更新", "", "");
                        }
                    }
                }
                else
                {
                    // Nothing recognisable was requested, so success is reported without opening a
                    // connection or writing a log.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "操作成功", "", "操作成功");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("指尖工厂接口：SubmitTaskBillOperate ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", "");
            }
        }

        /// <summary>
        /// 作业执行人列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetTaskBillReportWorkScope()
        {
            // Created outside the try so that error results still carry an empty response model
            // instead of null.
            GetTaskBillReportWorkScopeResModel resdata = new GetTaskBillReportWorkScopeResModel();
            try
            {
                GetTaskBillReportWorkScopeReqModel input = JsonConvert.DeserializeObject<GetTaskBillReportWorkScopeReqModel>(Param.ToString());

                string strSql = string.Empty;
                if (string.IsNullOrEmpty(input.taskbillid))
                {
                    throw new Exception("任务单单据ID不能为空");
                }
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(input.dbname)))
                {
                    // A Deleted flag of "1" means the task was soft-deleted, so the request is
                    // refused before any user lookup.
                    if (dbContext.QuerySingle<string>("select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_TaskIndex where BillID=@billid", new { billid = input.taskbillid }) == "1")
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, $"任务已不存在；", "", resdata);
                    }

                    // Takes the first user with SysType=1. This user is treated specially in both
                    // branches below.
                    var adminuser = dbContext.QueryFirstOrDefault<Reportworkuser>("select LoginID as loginid,UserName as loginname,Comment as comment from Aps_Sys_User where SysType=1");

                    if (!string.IsNullOrEmpty(input.reportworkuserid))
                    {
                        // When the requested login is that user, the list contains only that user,
                        // even without an entry in the task's scope table.
                        if (input.reportworkuserid == adminuser.loginid)
                        {
                            resdata.reportworkuserlist = new List<Reportworkuser>();
                            resdata.reportworkuserlist.Add(adminuser);
                        }
                        else
                        {
                            // For any other login, the result is that login's scope entry for this
                            // task. It is an empty list if the login is not assigned.
                            strSql = @"select task.LoginID as loginid,asuser.UserName as loginname,task.Comment as comment from Aps_Bill_TaskReportWorkScope task
                                                    INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
                                                    where task.BillID=@BillID AND task.LoginID=@LoginID ;";

                            resdata.reportworkuserlist = dbContext.Query<Reportworkuser>(strSql, new { BillID = input.taskbillid, LoginID = input.reportworkuserid }).ToList();
                        }
                    }
                    else
                    {
                        strSql = @"select task.LoginID as loginid,asuser.UserName as loginname,task.Comment as comment from Aps_Bill_TaskReportWorkScope task
                                                    INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
                                                    where task.BillID=@BillID ;";
                        resdata.reportworkuserlist = dbContext.Query<Reportworkuser>(strSql, new { BillID = input.taskbillid }).ToList();
                        // Removes the first entry matching the SysType=1 login, then inserts that
                        // user's row at index 0. The full list therefore starts with this user.
                        // The comment comes from Aps_Sys_User, not from the scope table.
                        if (resdata.reportworkuserlist.Exists(x => x.loginid == adminuser.loginid))
                        {
                            resdata.reportworkuserlist.Remove(resdata.reportworkuserlist.Find(x => x.loginid == adminuser.loginid));
                        }
                        resdata.reportworkuserlist.Insert(0, adminuser);
                    }


                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, $"成功", "", resdata);
            }
            catch (Exception ex)
            {
                Logger.Error("指尖工厂接口：GetTaskBillReportWorkScope ,错误内容:" + ex.Message);
                // The message from the exception goes back to the caller. resdata may already be
                // partly filled if the failure happened after a query.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", resdata);
            }
        }

    }




}
