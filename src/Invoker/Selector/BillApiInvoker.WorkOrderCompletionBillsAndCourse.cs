/*
 * Serves three work-order endpoints that read a JSON request from Param, open a database context
 * for the request's dbname through ConnectionUtils and the resolved IDbContextFactory, and return
 * an ExecuteResult. Two endpoints only read: the completion bills generated for a work order, and
 * a paged production history built from report-work rows. The third updates a work order's
 * priority and/or state in Aps_Bill_WorkOrderIndex, then writes an operation log through
 * SystemApiInvoker.SubmitLog on the same context. Every endpoint catches exceptions, logs the
 * message and returns it as an ERROR result.
 */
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

namespace TelriDor.MiniAppService.Invoker.Selector
{
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        #region 生产看板-获取生成齐套单列表
        /// <summary>
        /// Returns the generated completion bills whose billid equals the request's billid, newest
        /// first, with quantity columns passed through FN_Aps_NumberClearZero as strings.
        /// </summary>
        public ExecuteResult GetWorkOrderGenerateGraspCompletionBillList()
        {
            // Deserialization runs before the try block, so an exception thrown here is not turned
            // into an ERROR result by the handler below.
            GetWorkOrderGenerateGraspCompletionBillListReqModel reqModel = JsonConvert.DeserializeObject<GetWorkOrderGenerateGraspCompletionBillListReqModel>(Param.ToString());
            GetWorkOrderGenerateGraspCompletionBillListResModel resModel = new GetWorkOrderGenerateGraspCompletionBillListResModel();
            try
            {
                #region
                string strWhere = string.Empty;
                if (!string.IsNullOrEmpty(reqModel.billid))
                {
                    strWhere += " AND bill.TaskBillID=@TaskBillID";
                }
                else
                {
                    // An empty or null billid is rejected before any database work, and the result
                    // still carries the empty response model.
                    return new ExecuteResult(ResCodeEnum.ERROR, "工单ID不能为空", "", resModel);
                }

                // The user and product type are inner joins, so a bill without a matching creator
                // or product row is left out; the free-item join is left so bills with no
                // ErpItemID are still returned.
                string sqlstr = @" select bill.billid,CONVERT(varchar(16), bill.createtime, 120) as createtime,bill.createloginid,u.UserName as createloginname,u.RealName as createrealname,p.ErpPID,bill.ProductPTypeID as ptypeid ,
                                p.ptypecode, p.ptypename,bill.goodsnumber,bill.producedate,bill.validdate,bill.erpitemid,item.FullName,dbo.FN_Aps_NumberClearZero(CAST(bill.goodbaseqty AS VARCHAR(100))) goodbaseqty,dbo.FN_Aps_NumberClearZero(CAST(bill.defectsbaseqty AS VARCHAR(100))) as defectsbaseqty,dbo.FN_Aps_NumberClearZero(CAST(bill.wagesTotal AS VARCHAR(100))) as wagesTotal,bill.comment
                                from Aps_Bill_ErpGenerateCompletionBill bill
                                INNER JOIN Aps_Sys_User u ON bill.CreateLoginID =u.LoginID
                                INNER JOIN Aps_Bas_PType p ON bill.ProductPTypeID=p.PTypeID
                                LEFT JOIN Bas_PType_Item item ON bill.ErpItemID=item.ItemID   --自由项可能为空
                                WHERE bill.Deleted='0' AND bill.billid=@BillID  ORDER BY bill.CreateTime DESC ";

                // The connection string is chosen per request from dbname, so each call can target
                // a different database.
                var _connectionstring = ConnectionUtils.GetConnectionString(dbname: reqModel.dbname);
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(_connectionstring))
                {
                    // Rows are mapped by column name onto the completion bill item type, and an
                    // empty match gives an empty list rather than an error.
                    resModel.completionbilllist = db.Query<GetWorkOrderGenerateGraspCompletionBillListResModel_completionbill>(
                                                        sqlstr, new { BillID = reqModel.billid }).ToList();
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", resModel);
                #endregion
            }
            catch (Exception ex)
            {
                // Only the exception message is logged and returned, not the stack trace.
                Logger.Error("指尖工厂接口：GetWorkOrderGenerateGraspCompletionBillList,错误内容:" + ex.Message.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message.ToString(), "", resModel);
            }
        }
        #endregion

        #region 生产看板-获取工单生产历程列表
        /// <summary>
        /// Returns one page of report-work entries for a work order, optionally narrowed to one
        /// task bill, after refusing work orders marked deleted.
        /// </summary>
        public ExecuteResult GetWorkOrderProductionCourse()
        {
            GetWorkOrderProductionCourseReqModel reqModel = JsonConvert.DeserializeObject<GetWorkOrderProductionCourseReqModel>(this.Param.ToString());
            GetWorkOrderProductionCourseResModel resModel = new GetWorkOrderProductionCourseResModel();
            try
            {
                #region 
                string strWhere = string.Empty;

                // Rows are numbered from 1, so the page bounds are inclusive: pagenum 3 with
                // pagesize 10 gives rows 21 to 30. Non-numeric paging values throw here and are
                // reported through the catch block.
                Int32 pageBeginIndex = (Int32.Parse(reqModel.pagenum) - 1) * Int32.Parse(reqModel.pagesize) + 1;
                Int32 pageEndIndex = Int32.Parse(reqModel.pagenum) * Int32.Parse(reqModel.pagesize);
                // The task bill filter is added to the inner query only when taskbillid is given;
                // the TaskBillID parameter is always passed but is then not referenced.
                if (!string.IsNullOrEmpty(reqModel.taskbillid))
                {
                    strWhere += " AND bill.TaskBillID=@TaskBillID";
                }
                // ROW_NUMBER is computed inside the subquery after all filters, so the BETWEEN
                // range pages over the filtered rows ordered by BillDate then CreateTime, newest
                // first. CreateTime is reduced to hours and minutes by removing the seconds part
                // of style 108.
                string sqlstr = @" SELECT * FROM (
                                        SELECT ROW_NUMBER() OVER (ORDER BY bill.BillDate DESC,bill.CreateTime DESC) AS id,
                                        STUFF(CONVERT(varchar,bill.CreateTime, 108), 6, 3, '') AS CreateTime,asu.UserName,'ReportWork' AS productioncoursetype, 
                                        bill.BillID,bill.BillDate,bill.TaskProcessID AS taskprocessid,pro.ProcessCode AS taskprocesscode,
                                        pro.ProcessName AS taskprocessname,dbo.FN_Aps_NumberClearZero(bill.GoodBaseQty) AS GoodBaseQty,dbo.FN_Aps_NumberClearZero(bill.DefectsBaseQty) AS DefectsBaseQty,bill.WorkHour,bill.WorkMinute,bill.Comment
                                        FROM dbo.Aps_Bill_ReportWorkBillData bill
                                        INNER JOIN dbo.Aps_Sys_User asu ON asu.LoginID=bill.ProductionUserID
                                        LEFT JOIN dbo.Aps_Bas_Process pro ON bill.TaskProcessID=pro.ProcessID
                                        WHERE bill.Deleted='0' AND bill.WorkOrderBillID=@BillID" + strWhere + @"  
                                )  a WHERE a.id BETWEEN @pageBegin AND @pageEnd ";
                var _connectionstring = ConnectionUtils.GetConnectionString(dbname: reqModel.dbname);
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(_connectionstring))
                {
                    // Deleted is cast to a one-character string so the check below can compare it
                    // with "1".
                    string isDelete = db.QuerySingle<string>("select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_WorkOrderIndex where BillID=@billid", new
                    {
                        billid = reqModel.billid
                    });
                    // A deleted work order is reported as no longer existing, and no history rows
                    // are read.
                    if (isDelete == "1")
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "工单已不存在", "", resModel);
                    }
                    // Every row is tagged with the fixed productioncoursetype ReportWork.
                    resModel.coursebilllist = db.Query<ReturnWorkOrderProductionCourse>(sqlstr, new { BillID = reqModel.billid, TaskBillID = reqModel.taskbillid, pageBegin = pageBeginIndex, pageEnd = pageEndIndex }).ToList();
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", resModel);
                #endregion
            }
            catch (Exception ex)
            {
                Logger.Error("指尖工厂接口：GetWorkOrderProductionCourse,错误内容:" + ex.Message.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message.ToString(), "", resModel);
            }
        }
        #endregion

        #region 工单-提交操作工单
        /// <summary>
        /// Changes a work order's priority and/or state from the request's operate names, refuses
        /// deleted or already cancelled orders, then logs the change with the order's BillCode.
        /// </summary>
        public ExecuteResult SubmitWorkOrderOperate()
        {
            SubmitWorkOrderOperateReqModel reqModel = JsonConvert.DeserializeObject<SubmitWorkOrderOperateReqModel>(Param.ToString());
            try
            {
                #region 
                // These hold the codes for the SQL parameters and the log text, which is built
                // from one clause per requested change.
                string sqlPriority = ""; //单据的优先级
                string sqlState = ""; //单据的状态
                string content = ""; //日志
                string sqlset = "";
                //优先级
                if (!string.IsNullOrEmpty(reqModel.billpriorityoperate))
                {
                    // Normal, Queue, Urgency and Stop map to priority codes 0, 2, 3 and -1; any
                    // other non-empty value leaves sqlPriority empty.
                    switch (reqModel.billpriorityoperate)
                    {
                        case "Normal":
                            sqlPriority = "0"; content += "优先级变更为正常,";
                            break;
                        case "Queue":
                            sqlPriority = "2"; content += "优先级变更为插单,";
                            break;
                        case "Urgency":
                            sqlPriority = "3"; content += "优先级变更为加急,";
                            break;
                        case "Stop":
                            sqlPriority = "-1"; content += "优先级变更为暂停,";
                            break;
                    }
                    // The SET clause is added whenever billpriorityoperate is non-empty, whatever
                    // its value.
                    sqlset += " ,BillPriority=@BillPriority ";

                }
                //状态
                if (!string.IsNullOrEmpty(reqModel.billstateoperate))
                {
                    // NotStarted, Running, Finished and Canceled map to state codes 0, 1, 9 and
                    // 10.
                    switch (reqModel.billstateoperate)
                    {
                        case "NotStarted":
                            sqlState = "0";
                            content += "单据状态变为未开始,";
                            break;
                        case "Running":
                            sqlState = "1"; content += "单据状态变为执行中,";
                            break;
                        case "Finished":
                            sqlState = "9"; content += "单据状态变为已结束,";
                            break;
                        case "Canceled":
                            sqlState = "10"; content += "单据状态变为已取消,";
                            break;
                    }
                    //取消时保存上一个状态
                    if (reqModel.billstateoperate == "Canceled")
                    {
                        // In an UPDATE, the right-hand BillState reads the row's value before this
                        // statement, so the state held just before cancelling is kept in
                        // BillStateBeforeCancel.
                        sqlset += " ,BillState=@BillState,BillStateBeforeCancel=BillState ";
                    }
                    else
                    {
                        sqlset += " ,BillState=@BillState ";
                        if (reqModel.billstateoperate == "NotStarted")
                        {
                            // Returning to not started clears both actual times, so a later start
                            // records a fresh begin time.
                            sqlset += ",RealityBeginTime=NULL,RealityEndTime=NULL ";
                        }
                        if (reqModel.billstateoperate == "Running")
                        {
                            // Running keeps an existing begin time and stamps the current time
                            // only when none is set; the end time is cleared so a reopened order
                            // no longer shows as finished.
                            sqlset += ",RealityBeginTime=CASE WHEN ISNULL(RealityBeginTime,'')='' THEN GETDATE() ELSE RealityBeginTime END,RealityEndTime=NULL ";
                        }
                        if (reqModel.billstateoperate == "Finished")
                        {
                            // Finished stamps the end time only once and leaves the begin time as
                            // it is.
                            sqlset += ",RealityEndTime=CASE WHEN ISNULL(RealityEndTime,'')='' THEN GETDATE() ELSE RealityEndTime END ";
                        }
                    }
                }

                // SET BillID=BillID is a no-op that lets every clause in sqlset start with a
                // comma, and keeps the statement valid when neither priority nor state was
                // requested.
                string strSql = "UPDATE dbo.Aps_Bill_WorkOrderIndex SET BillID=BillID " + sqlset + " WHERE BillID=@BillID";

                var _connectionstring = ConnectionUtils.GetConnectionString(dbname: reqModel.dbname);
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(_connectionstring))
                {
                    string isDelete = db.QuerySingle<string>("select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_WorkOrderIndex where BillID=@billid", new
                    {
                        billid = reqModel.billid
                    });
                    if (isDelete == "1")
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "工单已不存在", "", "");
                    }
                    if (reqModel.billstateoperate == "Canceled")
                    {
                        //判断当前状态是否是取消状态
                        string sqlwherebillcode = @" select BillState from Aps_Bill_WorkOrderIndex where BillID=@BillID";
                        // A second cancel is refused so BillStateBeforeCancel is not overwritten
                        // with the cancelled code 10.
                        var isCancel = db.ExecuteScalar<string>(sqlwherebillcode, new { BillID = reqModel.billid });
                        if (isCancel == "10")
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "当前状态已经是取消状态,不能继续取消。", "", "");
                        }
                    }

                    // Both parameters are always bound; empty strings are ignored by the UPDATE
                    // when their SET clauses were not added.
                    db.Execute(strSql, new
                    {

                        BillPriority = sqlPriority,
                        BillState = sqlState,
                        BillID = reqModel.billid
                    });
                    //根据单据ID获取单据编号
                    string sqlwherebillcode1 = @" select BillCode from Aps_Bill_WorkOrderIndex where BillID=@BillID";
                    // The code is read after the update only to label the log entry.
                    var wherebillcode = db.ExecuteScalar<string>(sqlwherebillcode1, new { BillID = reqModel.billid });

                    //保存日志
                    var contentlog = "";
                    if (!string.IsNullOrEmpty(content))
                    {
                        // Drops the trailing comma from the last clause, so "A,B," becomes "A,B".
                        content = content.Substring(0, content.Length - 1);
                    }
                    contentlog = "工单【" + wherebillcode + "】" + content;
                    if (reqModel.billstateoperate == "Canceled")
                    {
                        // A cancel replaces the built text with a fixed cancel message, even when
                        // a priority change was also applied.
                        contentlog = "取消工单编号【" + wherebillcode + "】成功";
                    }
                    // The log entry reuses the caller's factory, database, edition and login
                    // identifiers and timestamps with the server's local time in milliseconds.
                    var reqModellog = new SubmitLogReqModel()
                    {
                        factoryappid = reqModel.factoryappid,
                        dbname = reqModel.dbname,
                        editionname = reqModel.editionname,
                        loginid = reqModel.loginid,
                        OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                        Platform = "MiniApp",
                        IP = "",
                        LogType = "0",
                        OperateType = "6",
                        ModuleType = "WorkOrder",
                        DataID = reqModel.billid,
                        DataCode = wherebillcode,
                        Content = contentlog,
                        Comment = ""
                    };

                    // The log is written through the same open context, after the update has
                    // already run.
                    SystemApiInvoker.SubmitLog(db, reqModellog);
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "");
                #endregion
            }
            catch (Exception ex)
            {
                // Failures from the update or the log write both end here, and the caller receives
                // an empty data payload.
                Logger.Error("指尖工厂接口：SubmitWorkOrderOperate,错误内容:" + ex.Message.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message.ToString(), "", "");
            }
        }
        #endregion
    }
}
