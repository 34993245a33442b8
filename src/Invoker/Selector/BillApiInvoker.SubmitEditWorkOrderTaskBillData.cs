/*
 * Replaces the full list of process steps on an existing work order and rebuilds the work order's
 * process task bills from the submitted rows. The request is deserialized from Param, and a
 * connection is opened for the named database. The edit is refused if the work order is deleted,
 * or if any process that already has report-work data is missing from the submitted rows. Inside
 * one transaction, the old process rows are deleted and the old task bills are marked deleted.
 * Then each row gets a new process row, task bill, producer rows and report-scope rows, and the
 * process and task counts are set. After commit, the code numbers the new task bills, refreshes
 * their report scope, points pending report-work data at the new bills, copies progress fields
 * from each edited row's old bill onto its replacement, and writes an operation log.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Basic;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.Invoker.System;
using TelriDor.Web.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    /// <summary>
    /// 工单业务接口调用
    /// </summary>
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Returns SUCCESS only when every step through the log call completes. A deleted work
        /// order, or a removed process that has been reported, returns an early error. Any
        /// exception is logged and returned as a CommonError result. Old task bills are
        /// soft-deleted rather than removed because the post-commit updates join each new bill to
        /// its old one through EditTaskBillID. Those updates copy report-work links, quantities,
        /// state and reality times forward.
        /// </summary>
        public ExecuteResult SubmitEditWorkOrderTaskBillData()
        {
            
            // The result object and its Resultdata are created before the try blocks, so every
            // return path, including the outer catch, can fill in resultcode and resultmsg.
            SubmitEditWorkOrderTaskBillDataResModel _result = new SubmitEditWorkOrderTaskBillDataResModel { resultdata = new Resultdata() };
            try
            {
                // Param carries the whole request. dbname picks the connection string, billid
                // names the work order, and bodydatalist is the complete new list of process rows,
                // not a list of changes.
                SubmitEditWorkOrderTaskBillDataReqModel _objreq = JsonConvert.DeserializeObject<SubmitEditWorkOrderTaskBillDataReqModel>(Param.ToString());

                // The connection is disposed when the using block ends, whether the method returns
                // normally, returns early or throws.
                using (var conn = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(_objreq.dbname)))
                {
                    // The inner handler rolls back and rethrows, so the outer catch is the single
                    // place that turns exceptions into an error result.
                    try
                    {
                        //先检查是否有已删除的工单，则不能编辑工单
                        var count = conn.QuerySingle<string>(@"select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_WorkOrderIndex where BillID=@billid", new { billid = _objreq.billid });
                        // Deleted is cast to one character, so a value of "1" marks a deleted work
                        // order. The method then returns before anything is read or written.
                        if (count == "1")
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "工单已不存在", "", _result);
                        }

                        #region 数据检查;1、判断新提交的行中是否存在原数据没有的行，若存在则报错；
                        //1、判断新提交的行中是否存在原数据没有的行，若存在则报错；
                        DataTable dt = conn.QueryDataTable(@"SELECT DISTINCT TaskBillID ,TaskProcessID FROM Aps_Bill_ReportWorkBillData WHERE deleted = '0' AND WorkOrderBillID =@BillID", new { BillID = _objreq.billid });

                        //有已报工的工序且不能编辑的清求下，
                        if (dt.Rows.Count > 0)
                        {
                            // Each distinct (TaskBillID, TaskProcessID) pair with undeleted
                            // report-work data must appear among the submitted rows. For example,
                            // if (T1, P3) has been reported and the rows only contain (T1, P2),
                            // the edit is rejected. Rows with no report-work data can be freely
                            // dropped.
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                // Both the task bill ID and the process ID must match on the same
                                // row. A row that keeps the process but carries a different or
                                // empty taskbillid does not satisfy the check.
                                if (!_objreq.bodydatalist.Exists(p =>
                                {
                                    return p.taskbillid == dt.Rows[i]["taskbillid"].ToString() && p.taskprocessid == dt.Rows[i]["taskprocessid"].ToString();
                                }))
                                {
                                    _result.resultdata.resultcode = "CommonError";
                                    _result.resultdata.resultmsg = "提交编辑工单工序失败，已报工的工序不能移除";
                                    return new ExecuteResult(ResCodeEnum.ERROR, "提交编辑工单工序失败，已报工的工序不能移除", "", _result);
                                }
                            }
                        }
                        #endregion

                        // The transaction starts only after the checks pass. Statements given
                        // trans are undone together if anything fails before the commit.
                        IDbTransaction trans = conn.BeginTransaction();

                        //2、移除原行数据 删除工单工序明细行数据、标记删除关联的工序任务单
                        string delstr = @"DELETE FROM Aps_Bill_WorkOrderProcessBody where BillID=@BillID;
                                                UPDATE Aps_Bill_TaskIndex SET Deleted=1,DeleteLoginID=@LoginID,DeleteTime=GETDATE() where WorkOrderBillID = @BillID;
                                                DELETE FROM Aps_Bill_TaskProducer where billid in (select billid from Aps_Bill_TaskIndex where WorkOrderBillID=@BillID);";
                        // Three statements run in one batch. The work order's process rows are
                        // hard-deleted. Every task bill of the work order is marked deleted, with
                        // the login and time recorded. Producer rows of those bills are deleted.
                        // The soft-deleted task bills stay in the table for the later
                        // EditTaskBillID joins.
                        conn.Execute(delstr, new { BillID = _objreq.billid, LoginID = _objreq.loginid }, trans);

                        #region 工单的产品组合类型的值

                        // The product combination type is read from the work order header so each
                        // new task bill can copy it.
                        string sql = "SELECT billid,productptypeid FROM Aps_Bill_WorkOrderIndex WHERE BillID=@BillID; ";

                        // If the header row is missing, productptypeid stays an empty string and
                        // is stored that way on every new task bill.
                        DataTable dtip = conn.QueryDataTable(sql, new { BillID = _objreq.billid }, null, null, CommandType.Text, true);

                        //产品组合类型
                        string productptypeid = string.Empty;
                        // Only the first row is used; the filter is on BillID.
                        if (dtip.Rows.Count > 0)
                        {
                            productptypeid = dtip.Rows[0]["productptypeid"].ToString();
                        }
                        #endregion
                        //需更新汇报范围的新工序任务单ID
                        List<string> reportscopetaskidList = new List<string>();

                        // Holds new task bill IDs only for rows that replaced an existing task
                        // bill. The report-work relinking after commit is limited to these IDs.
                        List<string> newtaskidList = new List<string>();

                        //3、列表中循环新增的每行数据
                        foreach (SubmitEditWorkOrderTaskBillData_bodydatalist data in _objreq.bodydatalist)
                        {
                            #region 工单工序插入
                            //3.1 工单工序插入
                            if (string.IsNullOrEmpty(data.detailid))
                            {
                                // A new row has no detailid, so an 18-character ID is taken from
                                // the start of a generated GUID.
                                string detailidsql = @"SELECT LEFT(CAST(NEWID() AS VARCHAR(50)),18);";
                                string detailid = conn.ExecuteScalar<string>(detailidsql);
                                // The generated ID is written back onto the row. The task bill
                                // inserted next then stores the same value as WorkOrderDetailID.
                                data.detailid = detailid;
                            }
                            // One process row is inserted per submitted row. EditDetailID receives
                            // the row's own detailid, which is either the existing one or the one
                            // just generated.
                            string detailsql = @"INSERT INTO Aps_Bill_WorkOrderProcessBody(DetailID,BillID,TaskSource,SortNum,LastProcess,ProcessType,TaskProcessID,ReportWorkQtyRatio,ProductionCycle,PlanManHour,Announcements,PlanBaseQty,CreateTime,Comment,EditDetailID,EditTaskBillID)
                                                    VALUES (
                                                    @DetailID,   --LEFT(CAST(NEWID() AS VARCHAR(50)),18)
                                                    @BillID,    --BillID -VARCHAR(50)
                                                    @TaskSource, --TaskSource -INT
                                                    @SortNum,   --SortNum -INT
                                                    @LastProcess, --LastProcess -BIT    
                                                    @ProcessType, --ProcessType -INT
                                                    @TaskProcessID, --TaskProcessID -VARCHAR(50)
                                                    @ReportWorkQtyRatio, --ReportWorkQtyRatio -NUMERIC(22,8)
                                                    @ProductionCycle, --ProductionCycle -NUMERIC(22,8)
                                                    @PlanManHour,   --PlanManHour -NUMERIC(22,8)
                                                    @Announcements, --Announcements -NVARCHAR(500)
                                                    @PlanBaseQty,   --PlanBaseQty -NUMERIC(22,8)
                                                    GETDATE(),      --CreateTime -DATETIME
                                                    @Comment,      --Comment -NVARCHAR(1000)
                                                    @EditDetailID, --EditDetailID -VARCHAR(50
                                                    @EditTaskBillID --EditTaskBillID -VARCHAR(50)
                                                    );";
                            // TaskSource is always 1 on the process row, while the task bill below
                            // uses the row's tasksource. LastProcess is 1 when sortnum equals the
                            // row count: with 4 rows, only the row whose sortnum is "4" is marked
                            // last. A non-numeric sortnum makes int.Parse throw, which rolls the
                            // transaction back.
                            conn.Execute(detailsql, new
                            {
                                DetailID = data.detailid,
                                BillID = _objreq.billid,//工单ID
                                TaskSource = 1, //0工单明细工序，1手工添加工序
                                SortNum = data.sortnum, //工序排序号 由1开始递增
                                LastProcess = int.Parse(data.sortnum) == _objreq.bodydatalist.Count ? 1 : 0,   //是否为最后一道工序 1-是,0F-否
                                ProcessType = data.processtype, //工序类型 1-普通工序 2-拆分工序 3-合并工序
                                TaskProcessID = data.taskprocessid, ////工序ID
                                ReportWorkQtyRatio = data.reportworkqtyratio, //报工折算比
                                ProductionCycle = data.productioncycle, //生产周期（天）
                                PlanManHour = data.planmanhour, //计划工时（小时）
                                Announcements = "",  //工序须知
                                PlanBaseQty = data.planbaseqty, //计划基准产量（每日）
                                Comment = data.comment,  //备注
                                EditDetailID = data.detailid,   //编辑的原工单工序明细行ID（工单编辑的原明细工序时有值）@DetailID的值
                                EditTaskBillID = data.taskbillid, //编辑的原工序任务单ID（工单编辑的原明细工序时有值）
                            }, trans);
                            #endregion

                            #region 工序任务单生成
                            //3.2 依据工序明细生成一条工序任务单
                            //生成一条工序任务单
                            //工序任务ID
                            string taskidsql = @"SELECT LEFT(CAST(NEWID() AS VARCHAR(50)),18);";
                            // Every row gets a fresh task bill ID, including rows that edit an
                            // existing bill. The old bill's ID survives only in EditTaskBillID.
                            string taskid = conn.ExecuteScalar<string>(taskidsql);

                            //额外判断BillDistributedState是１时，要增加TaskProducer数据

                            string tasksql = @"INSERT INTO Aps_Bill_TaskIndex(BillID,BillCode,BillDate,ProductPTypeID,WorkOrderBillID,WorkOrderDetailID,TaskSource,TaskProcessID,ReportWorkScope,PlanBaseQty,GoodBaseQty,DefectsBaseQty,Complete,
                                        PlanBeginTime,PlanEndTime,RealityBeginTime,RealityEndTime,BillPriority,BillDistributedState,BillState,BillStatus,CreateLoginID,CreateTime,UpdateLoginID,UpdateTime,Deleted,DeleteLoginID,DeleteTime,Explain,Comment,EditTaskBillID)
                                        values( @BillID,                --BillID VARCHAR(50) LEFT(CAST(NEWID() AS VARCHAR(50)),18)
                                                @BillCode,              --BillCode VARCHAR(50)
                                                @BillDate,              --BillDate VARCHAR(50) yyyy-MM-DD
                                                @ProductPTypeID,        --ProductPTypeID  -VARCHAR(50)
                                                @WorkOrderBillID,       --WorkOrderBillID -VARCHAR(50)
                                                @WorkOrderDetailID,     --WorkOrderDetailID -VARCHAR(50)
                                                @TaskSource,            --TaskSource -INT 0工单明细工序，1手工添加工序
                                                @TaskProcessID,         --TaskProcessID -VARCHAR(50)
                                                ISNULL((SELECT ReportWorkScope FROM dbo.Aps_Bas_Process WHERE ProcessID=@TaskProcessID),0),       --ReportWorkScope -INT
                                                @PlanBaseQty,           --PlanBaseQty -NUMERIC(22,8)
                                                0,                      --GoodBaseQty -NUMERIC(22,8)
                                                0,                      --DefectsBaseQty -NUMERIC(22,8)
                                                0,                      --Complete -BIT
                                                @PlanBeginTime,         --PlanBeginTime -DATETIME
                                                @PlanEndTime,           --PlanEndTime -DATETIME
                                                NULL,      --RealityBeginTime -DATETIME
                                                NULL,        --RealityEndTime -DATETIME
                                                0,          --BillPriority -INT  -1暂停，0正常，2插单（预留），3加急
                                                @BillDistributedState,              --BillDistributedState -INT 0未分配，1已分配
                                                0,             --BillState -INT 0未开始，1执行中，9已结束
                                                2,            --BillStatus -INT 1草稿（提交未处理，失败则删除），2正式单据（提交已处理）
                                                @CreateLoginID,         --CreateLoginID -VARCHAR(50)
                                                GETDATE(),            --CreateTime -DATETIME
                                                '',         --UpdateLoginID -VARCHAR(50)
                                                NULL,            --UpdateTime -DATETIME
                                                0,               --Deleted -BIT
                                                '',         --DeleteLoginID -VARCHAR(50
                                                NULL,            --DeleteTime -DATETIME
                                                '',               --Explain -VARCHAR(1000)
                                                @Comment,                --Comment -VARCHAR(1000)
                                                @EditTaskBillID         ----编辑的原工序任务单ID（工单编辑的原明细工序时有值）
                                                ); ";

                            // BillCode is left empty until the numbering pass after commit.
                            // ReportWorkScope is set inside the SQL from the process, or 0 if the
                            // process is not found, so the ReportWorkScope parameter here does not
                            // reach the column. WorkOrderBillID comes from each row's billid,
                            // while the later count, numbering and join steps filter on the
                            // request's billid. BillDistributedState is 1 exactly when the row has
                            // at least one allocated user.
                            conn.Execute(tasksql, new
                            {
                                BillID = taskid,//工单ID必须与ABRWBD.TaskBillID一致
                                BillCode = "", //到最后根据TaskBillID来更新工单编码回去
                                BillDate = DateTime.Now.ToString("yyyy-MM-dd"),  //yyyy-MM-dd
                                ProductPTypeID = productptypeid, //产品组合类型
                                WorkOrderBillID = data.billid, //工单ID
                                WorkOrderDetailID = data.detailid, //工单工序明细ID
                                TaskSource = data.tasksource, //工序来源（工序用0表示来自工单，1工序编辑中来自手工添加）类型：INT
                                TaskProcessID = data.taskprocessid, //工序ID
                                ReportWorkScope = 0, //汇报范围
                                PlanBaseQty = data.planbaseqty, //计划基准产量
                                PlanBeginTime = data.planbegintime, //开始时间
                                PlanEndTime = data.planendtime, //结束时间
                                BillDistributedState = data.allocateduserlist != null && data.allocateduserlist.Count > 0 ? 1 : 0, // 工序任务分配状态
                                CreateLoginID = _objreq.loginid,//创建人
                                Comment = data.comment, //备注
                                EditTaskBillID = data.taskbillid, //编辑的原工序任务单ID（工单编辑的原明细工序时有值）
                            }, trans);

                            //有已指派人员
                            if (data.allocateduserlist != null && data.allocateduserlist.Count > 0)
                            {
                                // One producer row is inserted per allocated user, in list order.
                                // A user listed twice gets two rows.
                                foreach (SubmitEditWorkOrderTaskBillData_allocateduserlist _produceruser in data.allocateduserlist)
                                {
                                    conn.Execute("insert into Aps_Bill_TaskProducer(BillID,LoginID,CreateTime,Comment) values (@BillID,@LoginID,GETDATE(),'编辑工单的任务清单数据时提交的任务分配人员');", new { BillID = taskid, LoginID = _produceruser.loginid }, trans);
                                }
                                //标记为已分配
                                conn.Execute("update Aps_Bill_TaskIndex SET BillDistributedState=1 where billid=@BillID;", new { BillID = taskid }, trans);
                            }
                            #endregion

                            #region 工序任务单汇报范围的赋值
                            //3.3 工序任务单汇报范围的赋值
                            string procsql = @"INSERT INTO Aps_Bill_TaskReportWorkScope(BillID,LoginID,CreateTime,Comment) 
		                                                	SELECT @billid,LoginID,GETDATE(),Comment FROM Aps_Bas_ProcessReportWorkScope prw WHERE prw.ProcessID=@processid;";

                            // Every new task bill is queued for the report-scope refresh that runs
                            // after commit.
                            reportscopetaskidList.Add(taskid);
                            // The process's configured report-scope logins are copied onto the new
                            // task bill. A process with none configured inserts nothing.
                            conn.Execute(procsql, new { billid = taskid, processid = data.taskprocessid }, trans);
                            #endregion

                            //关联的新工单任务单ID记录一下
                            if (!string.IsNullOrEmpty(data.taskbillid))
                            {
                                // Only rows carrying an original taskbillid are recorded, which
                                // limits the later report-work relinking to bills that replaced an
                                // old one.
                                newtaskidList.Add(taskid);
                            }

                        }




                        //4、工单工序中的工序数量、工序任务清单总量的更新
                        string sqlupdate = @"UPDATE dbo.Aps_Bill_WorkOrderIndex SET ProcessQty=@Qty,TaskQty=@Qty WHERE BillID=@billid";
                        // Both counts equal the number of submitted rows, since each row produced
                        // one process row and one task bill. For example, 5 rows set ProcessQty =
                        // 5 and TaskQty = 5.
                        conn.Execute(sqlupdate, new { billid = _objreq.billid, Qty = _objreq.bodydatalist.Count }, trans);

                        // Everything after this point runs outside the transaction. A failure in
                        // the numbering, relinking, copy or log steps leaves the rebuilt rows
                        // committed.
                        conn.Commit();

                        //由于重建了工序任务单，故工序任务单的BillCode编码要重算
                        //1、先查询新工单任务工序的工序任务单ID
                        string selectsql = @"SELECT SysID,billid from Aps_Bill_TaskIndex where Deleted='0' and WorkOrderBillID=@BillID ORDER BY SysID ASC";
                        // Old task bills were marked deleted, so only the bills just inserted are
                        // returned. Ordering by SysID numbers them in insertion order, which
                        // follows the order of the submitted rows.
                        DataTable dataTable = conn.QueryDataTable(selectsql, new { BillID = _objreq.billid }, null, null, CommandType.Text, true);
                        if (dataTable.Rows.Count > 0)
                        {
                            //2、循环单据ID获取单据编码
                            for (int i = 0; i < dataTable.Rows.Count; i++)
                            {
                                // Each bill gets its own code, so the code generator is called
                                // once per new task bill.
                                string tempbillid = dataTable.Rows[i]["billid"].ToString();
                                //获取单据编码
                                string taskBillCode = Utils.GetBillCodeByPR(conn, "Taskbill", "2");

                                // This runs without the transaction, after the commit.
                                conn.Execute("update Aps_Bill_TaskIndex set BillCode=@BillCode where BillID=@BillID;", new { BillCode = taskBillCode, BillID = tempbillid });
                            }
                        }


                        //更新工序任务单的汇报范围
                        if (reportscopetaskidList.Count > 0)
                        {
                            // The inner join leaves bills whose process row is missing at the
                            // ReportWorkScope written on insert. After this, pending report-work
                            // data is repointed from each old task bill to its replacement. Then
                            // each new bill takes the quantities, state, creator and reality times
                            // of the old bill it replaced.
                            conn.Execute(@"update ti set ti.ReportWorkScope =pro.ReportWorkScope from Aps_Bill_TaskIndex ti
                                                                INNER JOIN  Aps_Bas_Process pro ON ti.TaskProcessID=pro.ProcessID
                                                                where ti.Billid IN @taskids", new { taskids = reportscopetaskidList });
                        }


                        //5、特殊处理：更新已提交未生效的报工单关联任务单ID
                        conn.Execute(@"update ABRWBD SET ABRWBD.TaskBillID=ABTI.BillID FROM Aps_Bill_ReportWorkBillData ABRWBD
                                        INNER JOIN Aps_Bill_TaskIndex ABTI ON ABRWBD.WorkOrderBillID = ABTI.WorkOrderBillID AND ABRWBD.TaskBillID = ABTI.EditTaskBillID
                                        WHERE ABRWBD.Deleted = 0 AND ABTI.Deleted = 0 AND ABRWBD.WorkOrderBillID =@BillID and ABTI.BillID IN @newtaskidList", new { BillID = _objreq.billid, newtaskidList=newtaskidList });



                        //6、特殊处理：由于工单明细工序的基础信息不变换，只变化关联的工序任务单的信息，故实际可更新的信息为基础明细信息：完成情况、优良产量、不良产量、计划的开始和结束时间
                        conn.Execute(@"UPDATE ABT SET 
                                        GoodBaseQty=NABT.GoodBaseQty,DefectsBaseQty=NABT.DefectsBaseQty,Complete=NABT.Complete,CompleteBaseQty=NABT.CompleteBaseQty,
                                        BillPriority=NABT.BillPriority,BillState=NABT.BillState,BillStatus=NABT.BillStatus,
                                        CreateLoginID=NABT.CreateLoginID,CreateTime=NABT.CreateTime,BillDate=NABT.BillDate,
                                        UpdateLoginID=@loginid,UpdateTime=GETDATE(),ABT.RealityBeginTime=NABT.RealityBeginTime,ABT.RealityEndTime=NABT.RealityEndTime
                                        FROM 
                                        Aps_Bill_TaskIndex ABT,Aps_Bill_TaskIndex NABT
                                        WHERE NABT.WorkOrderBillID=@BillID AND abt.EditTaskBillID=NABT.BillID", new { BillID = _objreq.billid, loginid = _objreq.loginid });



                        //7、日志记录
                        var billcode = conn.ExecuteScalar<string>("select BillCode from Aps_Bill_WorkOrderIndex where BillID=@BillID", new { BillID = _objreq.billid });
                        // The log text names the work order by its header bill code, read again
                        // after the edits.
                        string log_content = "工单【" + billcode + "】中任务清单发生变化";
                        // The log entry reuses the request's factory, database, edition and login,
                        // and stamps the time to the millisecond. DataID and DataCode identify the
                        // work order.
                        SubmitLogReqModel _objstate = new SubmitLogReqModel
                        {
                            factoryappid = _objreq.factoryappid,
                            dbname = _objreq.dbname,
                            editionname = _objreq.editionname,
                            loginid = _objreq.loginid,
                            OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                            Platform = "MiniApp",
                            IP = "",
                            LogType = "0",
                            OperateType = "4",
                            ModuleType = "WorkOrder",
                            DataID = _objreq.billid,
                            DataCode = billcode,
                            Content = log_content,
                            Comment = ""
                        };
                        // The log is written on the same connection after the commit. If it
                        // throws, the edit is already saved, but the caller still receives an
                        // error result.
                        SystemApiInvoker.SubmitLog(conn, _objstate);
                    }
                    catch (Exception ex)
                    {
                        // For failures before the commit, this undoes every statement that ran
                        // with trans, including the deletes and all inserted rows.
                        conn.Rollback();
                        // Rethrowing hands the exception to the outer catch, which logs it and
                        // builds the error result.
                        throw ex;
                    }
                    // Reached only when the inner try finished without an early return or an
                    // exception.
                    _result.resultdata.resultcode = "SUCCESS";
                    _result.resultdata.resultmsg = "编辑成功";
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", _result);
                }
            }
            catch (Exception ex)
            {
                // The method name and the exception message are logged, and the same text becomes
                // resultmsg. The ExecuteResult message carries only ex.Message.
                Logger.Error("指尖工厂接口：SubmitEditWorkOrderTaskBillData ,错误内容:" + ex.Message);
                _result.resultdata.resultcode = "CommonError";
                _result.resultdata.resultmsg = "指尖工厂接口：SubmitEditWorkOrderTaskBillData ,错误内容:" + ex.Message;
                // Errors are returned as a result rather than thrown, so callers always receive an
                // ExecuteResult.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", _result);
            }
        }







    }
}
