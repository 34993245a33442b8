/*
 * Runs batch and single-bill assignment or completion of task bills against the database named in
 * the request, with each public method reading its JSON input from Param.
 * SubmitTaskBillBatchOperate either rebuilds producer assignments for many bills or marks them
 * finished, in one transaction. It then stamps start and end times on work orders whose tasks all
 * have BillState '9'. SubmitTaskBillDistributedOperate claims, reassigns or unassigns one bill
 * with a single multi-statement Execute. Both methods turn every exception into an ERROR
 * ExecuteResult. Values that are spliced into SQL text go through EscapeSqlValue first.
 */
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Output;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System.Data;
using System;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {

        /// <summary>
        /// 任务单批量操作
        /// </summary>
        /// <returns>返回状态</returns>
        public ExecuteResult SubmitTaskBillBatchOperate()
        {

            // Created before the try so the outer catch can still return it, including any result
            // list the inner catch filled in.
            var outputObj = new SubmitTaskBillBatchOperateResModel();
            try
            {

                // Param holds the raw JSON request; every later step reads its fields from this
                // object.
                var pararesObj = JsonConvert.DeserializeObject<SubmitTaskBillBatchOperateReqModel>(this.Param.ToString());


                //SQL 语句
                string ExecuteSql = string.Empty;


                #region 传入参数非空验证
                //任务单ID
                if (pararesObj.taskbillids.Count == 0)
                {
                    // Thrown inside the outer try, so an empty ID list becomes an ERROR result
                    // with this message rather than escaping the method.
                    throw new Exception(message: "任务单单据ID不能为空");
                }


                // The connection string is picked by the request's dbname, so one endpoint can
                // serve several databases.
                using (var dbcontext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(pararesObj.dbname)))
                {

                    // 添加异常应对措施
                    try
                    {
                        #endregion

                        //判断批量操作信息

                        #region 批量分配
                        if (pararesObj.batchoperate == "Redistribution")
                        {
                            // Removing repeated IDs stops one bill from getting duplicate delete
                            // and insert statements. The deduplicated list is also what the later
                            // @billIds queries receive.
                            pararesObj.taskbillids = pararesObj.taskbillids.Distinct().ToList();
                            // Each bill that passes the checks adds its own delete, insert and
                            // update statements to ExecuteSql, so they all run together in the one
                            // transaction below.
                            foreach (var taskbillid in pararesObj.taskbillids)
                            {
                                #region 验证

                                //任务单BillID是否存这个任务单，是否删除了等等状态判断
                                DataTable taskdb = dbcontext.QueryDataTable("select  CAST(Deleted as VARCHAR(1)) as Deleted,BillState from Aps_Bill_TaskIndex where BillID=@billid"
                                    , new { billid = taskbillid });

                                // An ID with no row is skipped without error. It also drops out of
                                // the result list, because that list is re-read from
                                // Aps_Bill_TaskIndex.
                                if (taskdb.Rows.Count == 0)
                                {
                                    continue;
                                }
                                else
                                {

                                    // Deleted is cast to a one-character string so it can be
                                    // compared with StateConstraint.Yes.
                                    if (taskdb.Rows[0]["deleted"].ToString() == StateConstraint.Yes)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        
                                        // Finished bills keep their current producers. Like
                                        // deleted bills, they are still reported as SUCCESS in the
                                        // final list.
                                        if (taskdb.Rows[0]["billstate"].ToString() == StateConstraint.TaskBillState.Finished)
                                        {
                                            continue;
                                        }

                                    }
                                }



                                // ExecuteScalar takes the first column of the first row, which
                                // here is the Deleted text. BillState is ignored.
                                string taskisdelete = dbcontext.ExecuteScalar<string>("select  CAST(Deleted as VARCHAR(1)) as Deleted,BillState from Aps_Bill_TaskIndex where BillID=@billid"
                                    , new { billid = taskbillid });

                                // The negated condition skips the bill only when the value is
                                // non-empty and equals StateConstraint.Yes.
                                if (!(string.IsNullOrEmpty(taskisdelete) || taskisdelete != StateConstraint.Yes))
                                {
                                    continue;
                                }

                                #endregion
                                // Existing producers are removed first, so the inserts below
                                // replace the assignment instead of adding to it. With an empty
                                // allocateduserlist, the bill ends with no producers but is still
                                // marked distributed.
                                ExecuteSql += @"delete from  Aps_Bill_TaskProducer where BillID ='" + EscapeSqlValue(taskbillid) + @"';
";
                                //处理分配人员相匹配的SQL
                                foreach (SubmitTaskBillBatchOperate_allocateduser allocated in pararesObj.allocateduserlist)
                                {

                                    // Quotes in the bill ID and login are doubled by
                                    // EscapeSqlValue, because these values go straight into the
                                    // SQL text rather than being passed as parameters.
                                    ExecuteSql += @"insert into Aps_Bill_TaskProducer(BillID,LoginID,CreateTime,Comment) values ('" + EscapeSqlValue(taskbillid) + "','" + EscapeSqlValue(allocated.loginid) + @"',GETDATE(),'重新分配');
";



                                    //判断工单下报工人员范围 0：全部 1：领单人员和指定人员都能报工

                                    string reportworkscope = dbcontext.QuerySingle<string>("select ReportWorkScope from Aps_Bill_TaskIndex where BillID=@billid;", new { billid = taskbillid });

                                    // ReportWorkScope is read once per allocated user. Only the
                                    // value "1" also grants that user report-work scope.
                                    if (!string.IsNullOrEmpty(reportworkscope) && reportworkscope == "1")
                                    {
                                        // The "if not exists" guard keeps a user who is already in
                                        // Aps_Bill_TaskReportWorkScope from getting a second row.
                                        ExecuteSql += @"if not exists (select 1 from Aps_Bill_TaskReportWorkScope where BillID='" + EscapeSqlValue(taskbillid) + "' and LoginID='" + EscapeSqlValue(allocated.loginid) + "')insert into Aps_Bill_TaskReportWorkScope(BillID,LoginID,CreateTime,Comment) values ('" + EscapeSqlValue(taskbillid) + "','"+ EscapeSqlValue(allocated.loginid) + @"',GETDATE(),'分配添加的报工人员');
";
                                    }
                                }
                                //修改分配状态为已分配
                                ExecuteSql += "update Aps_Bill_TaskIndex set BillDistributedState='" + StateConstraint.Yes + "' where BillID='" + EscapeSqlValue(taskbillid) + @"';
";
                            }
                        }
                        #endregion

                        #region 批量完成

                        else if (pararesObj.batchoperate == "Finished")
                        {
                            //修改任务单单据的状态信息
                            ExecuteSql = @"update Aps_Bill_TaskIndex set BillState='" + StateConstraint.TaskBillState.Finished + @"',RealityBeginTime=CASE WHEN ISNULL(RealityBeginTime,'')='' THEN GETDATE() ELSE RealityBeginTime end,RealityEndTime=GETDATE()  where BillID in @billIds
";



                        }


                        #endregion




                        //开启事务机制 批量操作属于大量数据操作为确保数据正确性 使用事物机制
                        IDbTransaction operatetrans = dbcontext.BeginTransaction();

                        //进行数据的操作
                        dbcontext.Execute(ExecuteSql, new { billIds = pararesObj.taskbillids }, transaction: operatetrans);
                        //提交事物
                        dbcontext.Commit();


                        //已领单的的任务单所在工单更改为在手工单
                        var sql = @"UPDATE dbo.Aps_Bill_WorkOrderIndex SET 
                                                    RealityBeginTime=CASE WHEN ISNULL(RealityBeginTime,'')=''THEN GETDATE() ELSE RealityBeginTime END ,
                                                    RealityEndTime=CASE WHEN ISNULL(RealityEndTime,'')=''THEN GETDATE() ELSE RealityEndTime END 
                                                    WHERE BillID IN (
                                                    SELECT a.WorkOrderBillID FROM  (
	                                                    --查询出批次结束的工单总单的任务单数量 按照工单查询
	                                                    SELECT COUNT(1) AS ZDqty,WorkOrderBillID FROM Aps_Bill_TaskIndex WHERE WorkOrderBillID IN (
		                                                    SELECT WorkOrderBillID FROM  dbo.Aps_Bill_TaskIndex WHERE BillID in @billIds
		                                                    GROUP BY WorkOrderBillID
	                                                    )
	                                                    GROUP BY WorkOrderBillID 
	                                                    ) a
	                                                    INNER JOIN (
	                                                    --查询出批次结束的工单结束的任务单数量 按照工单查询
	                                                    SELECT COUNT(1) AS WCqty,WorkOrderBillID FROM Aps_Bill_TaskIndex WHERE WorkOrderBillID IN (
		                                                    SELECT WorkOrderBillID FROM  dbo.Aps_Bill_TaskIndex WHERE BillID in @billIds
		                                                    GROUP BY WorkOrderBillID
	                                                    ) AND BillState='9'
	                                                    GROUP BY WorkOrderBillID
	                                                    ) b ON b.WorkOrderBillID = a.WorkOrderBillID AND a.ZDqty=b.WCqty --工单对应并且完成数量一直的单据返回 并且执行修改
                                                    )";

                        // This update runs after Commit and outside the transaction. A work order
                        // is updated only when its total task count equals its count of tasks in
                        // state '9'. For example, with 3 of 3 tasks done the times are set, and
                        // with 2 of 3 nothing happens. Both time columns are filled only when they
                        // are empty.
                        dbcontext.Execute(sql, new { billIds = pararesObj.taskbillids });

                        //返回信息赋值
                        (outputObj.taskbillidlist = dbcontext.Query<SubmitTaskBillBatchOperate_taskbillid>("select BillID as taskbillid,billcode as taskbillcode from Aps_Bill_TaskIndex where BillID in @billIds",
                           new { billIds = pararesObj.taskbillids }).ToList())
                            .ForEach(item => { item.resultcode = StateConstraint.ResultCode.SUCCESS; });

                    }
                    catch (Exception ex)
                    {
                        //回滚事物
                        dbcontext.Rollback();
                        //返回信息赋值
                        (outputObj.taskbillidlist = dbcontext.Query<SubmitTaskBillBatchOperate_taskbillid>("select BillID as taskbillid,billcode as taskbillcode from Aps_Bill_TaskIndex where BillID in @billIds",
                            new { billIds = pararesObj.taskbillids }).ToList())
                             .ForEach(item => { item.resultcode = StateConstraint.ResultCode.ERROR; });
                        // The rethrow reaches the outer catch, which returns outputObj. The caller
                        // then receives the bill list marked with the ERROR result code.
                        throw;


                    }
                }



                #region 返回结果

                // The list holds every requested ID that still has an Aps_Bill_TaskIndex row, each
                // marked SUCCESS, including bills the validation loop skipped.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", outputObj);


                #endregion


            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace.
                Logger.Error("指尖工厂接口：SubmitTaskBillBatchOperate ,错误内容:" + ex.Message);
                // The message of any failure, such as an empty ID list, bad JSON or a SQL error,
                // is returned as the result text.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", outputObj);
            }




        }


        /// <summary>
        /// 任务单分配操作
        /// </summary>
        /// <returns>返回状态</returns>
        public ExecuteResult SubmitTaskBillDistributedOperate()
        {

            // Any exception below, including the validation throw, ends in the catch at the end,
            // which returns ERROR with the exception message.
            try
            {

                var pararesObj = JsonConvert.DeserializeObject<SubmitTaskBillDistributedOperateReqModel>(this.Param.ToString());




                //SQL 语句
                string ExecuteSql = string.Empty;
                // msg200 and msg500 are set per operation type and become the payload of the
                // success or failure result.
                string msg200 = string.Empty;//成功提示语
                string msg500 = string.Empty;//失败提示语

                // Report-scope inserts are collected separately, because whether they run depends
                // on ReportWorkScope, which is read after the operation branch.
                string rgwgsql = string.Empty;//人工完工SQL


                #region 传入参数非空验证
                //任务单ID
                if (string.IsNullOrEmpty(pararesObj.taskbillid))
                {
                    // Caught by the outer handler and returned as ERROR with this message.
                    throw new Exception(message: "任务单单据ID不能为空");
                }
                #endregion

                // The connection is chosen by dbname, as in the batch method.
                using (var dbcontext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(pararesObj.dbname)))
                {

                    // Only the Deleted flag of the single bill is read here. Unlike the batch
                    // method, finished bills are not filtered out.
                    string taskisdelete = dbcontext.QuerySingle<string>("select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_TaskIndex where BillID=@billid"
                        , new { billid = pararesObj.taskbillid });
                    if (taskisdelete == StateConstraint.Yes)
                    {
                        // Returns early, so a deleted bill never reaches the operation branches.
                        return new ExecuteResult(ResCodeEnum.ERROR, "任务已不存在；", "", "");
                    }

                    //判断分配的类型	MyAllocated：分配给自己（领单人）Redistribution：重新分配（分配员）Unassign：取消分配；
                    if (pararesObj.distributedoperate == "MyAllocated")
                    {
                        //分配给自己（领单人）

                        ExecuteSql = @"insert into Aps_Bill_TaskProducer(BillID,LoginID,CreateTime,Comment) values (@BillID,@LoginID,GETDATE(),'领单：分配给自己');
update Aps_Bill_TaskIndex set BillDistributedState='" + StateConstraint.Yes + @"',UpdateTime=GETDATE(),UpdateLoginID=@LoginID where BillID=@BillID
";
                        // MyAllocated adds the caller's LoginID as a producer without deleting
                        // existing producers, then marks the bill distributed.
                        msg200 = "领单成功";
                        msg500 = "领单失败";

                    }
                    else if (pararesObj.distributedoperate == "Redistribution")
                    {
                        //重新分配（分配员）

                        if (pararesObj.allocateduserlist == null || pararesObj.allocateduserlist.Count == 0)
                        {
                            // Rejecting an empty list here means a reassignment never leaves the
                            // bill with zero producers.
                            return new ExecuteResult(ResCodeEnum.ERROR, "重新分配人员不能为空", "", msg500);
                        }

                        // Producers are deleted first, so the inserts below replace the old
                        // assignment.
                        ExecuteSql = @"delete from  Aps_Bill_TaskProducer where BillID=@BillID;";
                        foreach (SubmitTaskBillDistributedOperate_allocateduser allocated in pararesObj.allocateduserlist)
                        {
                            // BillID is bound as a parameter, while each login is escaped and
                            // spliced into the SQL text.
                            ExecuteSql += @"insert into Aps_Bill_TaskProducer(BillID,LoginID,CreateTime,Comment) values (@BillID,'" + EscapeSqlValue(allocated.loginid) + @"',GETDATE(),'重新分配');
";

                            // Same duplicate-guarded insert as in the batch method, but it is only
                            // kept when ReportWorkScope is "1".
                            rgwgsql += @"if not exists (select 1 from Aps_Bill_TaskReportWorkScope where BillID='" + EscapeSqlValue(pararesObj.taskbillid) + "' and LoginID='" + EscapeSqlValue(allocated.loginid) + "')insert into Aps_Bill_TaskReportWorkScope(BillID,LoginID,CreateTime,Comment) values ('" + EscapeSqlValue(pararesObj.taskbillid) + "','" + EscapeSqlValue(allocated.loginid) + @"',GETDATE(),'领单添加的报工人员');
";
                        }

                        // UpdateLoginID is set to the caller's LoginID, not to any of the
                        // allocated users.
                        ExecuteSql += @"update Aps_Bill_TaskIndex set BillDistributedState='" + StateConstraint.Yes + @"' ,UpdateTime=GETDATE(),UpdateLoginID=@LoginID where BillID=@BillID;
";
                        // For MyAllocated and Unassign, rgwgsql stays empty, so appending it at
                        // the scope check adds nothing.
                        msg200 = "重新分配成功";
                        msg500 = "重新分配失败";
                    }
                    else if (pararesObj.distributedoperate == "Unassign")
                    {
                        //取消分配

                        ExecuteSql = @"delete from  Aps_Bill_TaskProducer where BillID=@BillID;
   update Aps_Bill_TaskIndex set BillDistributedState='" + StateConstraint.No + @"',UpdateTime=GETDATE(),UpdateLoginID=@LoginID where BillID=@BillID;
";
                        // Unassign clears every producer and sets the distributed state to
                        // StateConstraint.No. Report-scope rows are left untouched.
                        msg200 = "取消分配成功";
                        msg500 = "取消分配失败";
                    }



                    //判断工单下报工人员范围 0：全部 1：领单人员和指定人员都能报工
                    string reportworkscope = dbcontext.QuerySingle<string>("select ReportWorkScope from Aps_Bill_TaskIndex where BillID=@billid;", new { billid = pararesObj.taskbillid });

                    // Value "0" allows everyone to report work. Only "1" adds the collected
                    // report-scope inserts to the batch.
                    if (!string.IsNullOrEmpty(reportworkscope) && reportworkscope == "1")
                    {
                        ExecuteSql += rgwgsql;

                    }


                    //执行SQL语句
                    if (dbcontext.Execute(ExecuteSql, new { BillID = pararesObj.taskbillid, LoginID = pararesObj.loginid }) > 0)
                    {
                        // All statements run in one Execute call with BillID and LoginID shared.
                        // The call counts as success when it reports more than zero affected rows.
                        return new ExecuteResult(ResCodeEnum.SUCCESS, msg200, "", msg200);
                    }
                    else
                    {
                        // The "失败" text is the message, and the operation-specific msg500 is
                        // returned as the payload.
                        return new ExecuteResult(ResCodeEnum.ERROR, "失败", "", msg500);
                    }



                }

            }
            catch (Exception ex)
            {
                Logger.Error("指尖工厂接口：SubmitTaskBillDistributedOperate ,错误内容:" + ex.Message);
                // Unlike the batch method, the failure payload here is an empty string rather than
                // a result object.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", "");
            }



        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Doubling single quotes keeps a value inside its SQL string literal, so O'Neil
            // becomes O''Neil. A null stays null, and C# concatenation then inserts it as an empty
            // string.
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
