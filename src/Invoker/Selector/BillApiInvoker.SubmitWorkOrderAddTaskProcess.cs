/*
 * Adds processes picked by the client to an existing work order, with one task per process, and
 * reports success or failure as an ExecuteResult. The request is parsed from Param, and its dbname
 * chooses the database. A deleted work order is rejected first. After that, each item in
 * addbodydatalist goes through its own cycle: duplicate check, begin transaction, writes, commit.
 * Each cycle appends a process row as the new last process, creates a task with its assigned users
 * and report scope, and resets the work order's reported quantities and wages.
 */
using Carpa.Logger;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Data;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Any exception from parsing or from opening the connection reaches the outer catch, which
        /// logs it. Errors raised during the database work are handled by the inner catch instead,
        /// which rolls back and returns without logging.
        /// </summary>
        public ExecuteResult SubmitWorkOrderAddTaskProcess()
        {
            // The same result model goes back on every path. Only the inner catch fills it in,
            // setting resultdata.resultcode.
            var res = new SubmitWorkOrderAddTaskProcessResModel();

            try
            {
                // The request carries dbname, billid, loginid and addbodydatalist. Each list item
                // supplies the process, quantity, plan times, report scope and allocated users for
                // one added process.
                var req = JsonConvert.DeserializeObject<SubmitWorkOrderAddTaskProcessReqModel>(Param.ToString());
                //获取连接池
                using (var _dbConnection = Manger.Resolve<TelriDor.DbConnection.IDbContextFactory>().CreateDbContext(TelriDor.DbConnection.ConnectionUtils.GetConnectionString(req.dbname)))
                {
                    #region 数据库操作
                    try
                    {
                        // Deleted is cast to a one-character string, so a set flag comes back as
                        // "1" and a cleared flag as "0".
                        var deleted_res = _dbConnection.QuerySingle<String>("select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_WorkOrderIndex where BillID=@billid", new { billid = req.billid });
                        // A deleted work order is rejected before any list item is looked at, so
                        // nothing is written.
                        if (deleted_res == "1")
                        {
                           return new ExecuteResult(ResCodeEnum.ERROR, "工单已不存在", "", res);
                        }

                        //查看是否存在相同工序
                        foreach (var bodydata in req.addbodydatalist)
                        {
                            // The duplicate check runs per item, just before that item is written.
                            // If a later item is a duplicate, the return leaves the earlier items
                            // already committed.
                            string sql = @"SELECT COUNT(1) FROM Aps_Bill_WorkOrderProcessBody WHERE BillID=@BillID AND TaskProcessID=@TaskProcessID";
                            // Any count above zero means the work order already has a body row for
                            // this TaskProcessID.
                            int chk = _dbConnection.ExecuteScalar<int>(sql, new { BillID = req.billid, TaskProcessID = bodydata.taskprocessid });
                            if (chk > 0)
                            {
                                //存在工序重复
                                return new ExecuteResult(ResCodeEnum.ERROR, "添加的工序已在工单中存在，请重新选择", "", res);
                            }

                            // Each list item gets its own transaction, begun here and committed at
                            // the end of the loop body. A failure therefore rolls back only the
                            // item being processed.
                            var transaction = _dbConnection.BeginTransaction();
                            #region 添加的工序设置为工单最后一个工序

                            #region 生成明细标识
                            // The 18-character prefix of a new GUID becomes the body row's
                            // DetailID. It is reused below as the task's WorkOrderDetailID, which
                            // links the task to this process row.
                            var sqlCode_Dtl = "SELECT LEFT(CAST(NEWID() AS VARCHAR(50)),18) ;";
                            string DetailID = _dbConnection.ExecuteScalar<string>(sqlCode_Dtl, null);
                            #endregion 生成明细标识

                            #region 获取最大排序号
                            // The first statement clears the current last-process flag on the work
                            // order. The second returns the next sort number, so the new row lands
                            // at the end. For example, existing SortNum values 1..3 give 4, and a
                            // work order with no body rows gives ISNULL(NULL,0)+1 = 1. Both run
                            // without the transaction argument.
                            int sort = _dbConnection.ExecuteScalar<int>(@"update Aps_Bill_WorkOrderProcessBody SET LastProcess=0 WHERE BillID=@BillID AND LastProcess=1 ;
                                                                  SELECT ISNULL(MAX(SortNum),0)+1 FROM Aps_Bill_WorkOrderProcessBody WHERE BillID=@BillID",
                                                                  new { BillID = req.billid });
                            #endregion 获取最大排序号

                            string sqlInsert = @"INSERT INTO Aps_Bill_WorkOrderProcessBody(DetailID,BillID,TaskSource,SortNum,ProcessType,TaskProcessID,ReportWorkQtyRatio,ProductionCycle,PlanManHour,Announcements,PlanBaseQty,CreateTime,Comment,LastProcess)
                                             VALUES (@DetailID, --DetailID- LEFT(CAST(NEWID() AS VARCHAR(50)),18)
                                                    @BillID,    --BillID -VARCHAR(50)
                                                    @TaskSource, --TaskSource -INT
                                                    @SortNum,   --SortNum -INT
                                                    @ProcessType, --ProcessType -INT
                                                    @TaskProcessID, --TaskProcessID -VARCHAR(50)
                                                    @ReportWorkQtyRatio, --ReportWorkQtyRatio -NUMERIC(22,8)
                                                    @ProductionCycle, --ProductionCycle -NUMERIC(22,8)
                                                    @PlanManHour,   --PlanManHour -NUMERIC(22,8)
                                                    @Announcements, --Announcements -NVARCHAR(500)
                                                    @PlanBaseQty,   --PlanBaseQty -NUMERIC(22,8)
                                                    GETDATE(),      --CreateTime -DATETIME
                                                    @Comment,      --Comment -NVARCHAR(1000)
                                                    @LastProcess 
                                                    );";
                            // TaskSource 0 and LastProcess 1 mark this row as a work-order body
                            // process and as the new final step. This matches the flag cleared
                            // just above.
                            _dbConnection.Execute(sqlInsert, new
                            {
                                DetailID = DetailID,
                                BillID = req.billid,
                                TaskSource = 0,
                                SortNum = sort,
                                ProcessType = bodydata.processtype,
                                TaskProcessID = bodydata.taskprocessid,
                                ReportWorkQtyRatio = bodydata.reportworkqtyratio,
                                ProductionCycle = bodydata.productioncycle,
                                PlanManHour = bodydata.planmanhour,
                                Announcements = "",
                                PlanBaseQty = bodydata.planbaseqty,
                                Comment = bodydata.comment,
                                LastProcess = 1
                            },transaction);

                            #region 生成任务编码 把工序中添加的任务插入Aps_Bill_WorkOrderTask表
                            //获得该工单的产品编码
                            string productptypesql = @"SELECT billid,productptypeid FROM Aps_Bill_WorkOrderIndex WHERE BillID=@BillID; ";
                            // The product type is read from the work order header so that the task
                            // can carry it. If no header row is found, productptypeid stays an
                            // empty string.
                            var data = _dbConnection.QueryDataTable(productptypesql, new { BillID = req.billid }, null, null, CommandType.Text);
                            string productptypeid = string.Empty;
                            if (data.Rows.Count > 0)
                            {
                                productptypeid = data.Rows[0]["productptypeid"].ToString();
                            }
                            #region 添加的任务
                            // The task's BillID is a separate 18-character GUID prefix. It keys
                            // the task row, its producer rows and its report-scope rows.
                            var sqlCode_task = "SELECT LEFT(CAST(NEWID() AS VARCHAR(50)),18);";
                            string taskbillid = _dbConnection.ExecuteScalar<string>(sqlCode_task, null);

                            string vSql = @"INSERT INTO Aps_Bill_TaskIndex(BillID,BillCode,BillDate,ProductPTypeID,WorkOrderBillID,WorkOrderDetailID,TaskSource,TaskProcessID,ReportWorkScope,PlanBaseQty,GoodBaseQty,DefectsBaseQty,Complete,
                                    PlanBeginTime,PlanEndTime,RealityBeginTime,RealityEndTime,BillPriority,BillDistributedState,BillState,BillStatus,CreateLoginID,CreateTime,UpdateLoginID,UpdateTime,Deleted,DeleteLoginID,DeleteTime,Explain,Comment)
                                    values( @BillID, --BillID VARCHAR(50)
                                            @BillCode,              --BillCode VARCHAR(50)
                                            @BillDate,              --BillDate VARCHAR(50) yyyy-MM-DD
                                            @ProductPTypeID,        --ProductPTypeID  -VARCHAR(50)
                                            @WorkOrderBillID,       --WorkOrderBillID -VARCHAR(50)
                                            @WorkOrderDetailID,     --WorkOrderDetailID -VARCHAR(50)
                                            @TaskSource,            --TaskSource -INT 0工单明细工序，1手工添加工序
                                            @TaskProcessID,         --TaskProcessID -VARCHAR(50)
                                            @ReportWorkScope,       --ReportWorkScope -INT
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
                                            @Comment                --Comment -VARCHAR(1000)
                                            ); ";
                            // Several values are fixed in the task row: TaskSource 1, zero good
                            // and defect quantities, not complete, normal priority, state not
                            // started and status formal. The actual begin and end times are left
                            // NULL.
                            _dbConnection.Execute(vSql, new
                            {
                                BillID = taskbillid,
                                BillCode = Common.Utils.GetBillCodeByPR(_dbConnection, transaction, "Taskbill", "2"),
                                BillDate = DateTime.Now.ToString("yyyy-MM-dd"),
                                ProductPTypeID = productptypeid,
                                WorkOrderBillID = req.billid,
                                WorkOrderDetailID = DetailID,
                                TaskSource = 1,
                                TaskProcessID = bodydata.taskprocessid,
                                ReportWorkScope = bodydata.reportworkscope,
                                PlanBaseQty = bodydata.planbaseqty,
                                PlanBeginTime = bodydata.planbegintime,
                                PlanEndTime = bodydata.planendtime,
                                BillDistributedState = bodydata.allocateduserlist.Count > 0 ? 1 : 0,//默认0未分配  1已分配
                                CreateLoginID = req.loginid,
                                Comment = bodydata.comment
                            },transaction);

                            #region  存储任务分配人
                            // Each allocated user becomes one Aps_Bill_TaskProducer row under the
                            // new task's BillID, with a fixed comment. Duplicate loginids in the
                            // list produce duplicate rows.
                            if (bodydata.allocateduserlist.Count > 0)
                            {
                                var allocateduserinsertsql = "insert into Aps_Bill_TaskProducer(BillID,LoginID,CreateTime,Comment) values (@BillID,@LoginID,GETDATE(),'添加任务时提交的分配人员');";
                                foreach (var t in bodydata.allocateduserlist)
                                {
                                    _dbConnection.Execute(allocateduserinsertsql, new { BillID = taskbillid, LoginID = t.loginid }, transaction);
                                }
                            }
                            #endregion 存储任务分配人

                            #region 复制工序可报工范围到任务可报工范围 Aps_Bill_TaskReportWorkScope
                            // The report scope is copied rather than referenced. Every login in
                            // the process's Aps_Bas_ProcessReportWorkScope is inserted for the new
                            // task, so later changes to the process scope do not reach this task.
                            // A process with no scope rows copies nothing.
                            string taskreportworkscopesql = @"INSERT INTO Aps_Bill_TaskReportWorkScope(BillID,LoginID,CreateTime,Comment) 
		                                                	SELECT @billid,LoginID,GETDATE(),Comment FROM Aps_Bas_ProcessReportWorkScope prw WHERE prw.ProcessID=@processid";
                            _dbConnection.Execute(taskreportworkscopesql, new { billid = taskbillid, processid = bodydata.taskprocessid },transaction);
                            #endregion

                            #endregion 添加的任务
                            #endregion 生成任务编码 把工序中添加的任务插入Aps_Bill_WorkOrderTask表

                            #endregion 添加的工序设置为工单最后一个工序

                            #region 最后统一更新工单节点汇报数量及工资
                            // After each added item, the work order's GoodBaseQty, DefectsBaseQty
                            // and WagesTotal are set to zero. This runs once per list item, so the
                            // header ends up reset whenever at least one item succeeds.
                            string sqlGetReportQty = @"update Aps_Bill_WorkOrderIndex SET GoodBaseQty=0,DefectsBaseQty=0,WagesTotal=0 WHERE BillID=@BillID;";
                            _dbConnection.Execute(sqlGetReportQty, new { BillID = req.billid },transaction);
                            #endregion
                            // Commit is called on the connection, not on the transaction variable.
                            // It closes this item's transaction before the next item begins its
                            // own.
                            _dbConnection.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rollback happens only if a transaction is open. A failure in the
                        // deleted-flag read or the duplicate check happens before
                        // BeginTransaction, so there is nothing to undo.
                        if (_dbConnection.HasBeginTransaction())
                        {
                            _dbConnection.Rollback();
                        }

                        // The inner catch tags the response with "CommonError" so the client can
                        // tell a database-stage failure apart. The outer catch leaves resultcode
                        // untouched.
                        res.resultdata.resultcode = "CommonError";
                        return new ExecuteResult(ResCodeEnum.ERROR, "提交编辑工单的添加任务工序失败：" + ex.Message, "", res);
                    }


                    #endregion 数据库操作
                }



                // Success is returned only after every list item has been committed. An empty
                // addbodydatalist also reaches this point, having written nothing.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", res);
            }
            catch (Exception ex)
            {
                // Only the outer catch logs, with the method name prefixed to the message. The
                // inner catch returns before control can reach this point.
                LoggerExtension.Error(Logger, "指尖工厂接口：SubmitWorkOrderAddTaskProcess ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", res);
            }
        }

    }
}
