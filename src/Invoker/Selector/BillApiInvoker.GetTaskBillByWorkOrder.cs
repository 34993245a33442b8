/*
 * Returns one page of task bills that belong to a given work order. The request is parsed from
 * Param, and its optional filters (assignee, process, overdue, priority, state) are gathered into
 * a SQL fragment of AND clauses. The method then opens a database context for the request's dbname
 * and stops if the work order is marked deleted. It adds a report-permission filter based on the
 * caller's SysType and runs one paged ROW_NUMBER query. On request it also fills each row's
 * allocated-user and report-scope-user lists with one extra query per row, and any exception
 * becomes an error result carrying its message.
 */
using TelriDor.MiniAppService.Dto;
using System;
using System.Collections.Generic;
using TelriDor.MiniAppService.Invoker.Basic;
using Carpa;
using TelriDor.DbConnection;
using Newtonsoft.Json;
using System.Linq;
using System.Web;
using TelriDor.MiniAppService.Dto.Input;
using System.Web.Security;
using TelriDor.MiniAppService.Dto.Enum;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Report;
using TelriDor.MiniAppService.Dto.Output.Report;
using TelriDor.MiniAppService.Dto.Output;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Output.Bill;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {

        #region 根据工单获取任务单
        /// <summary>
        /// Runs the whole request inside one try, so every failure returns ResCodeEnum.ERROR
        /// instead of throwing, whether it is a bad number, a missing ID or a database error.
        /// </summary>
        public ExecuteResult GetTaskBillByWorkOrder()
        {
            // Created before the try so that the error and "deleted" paths can still return an
            // output object; on those paths billdatalist is never assigned.
            var output = new GetTaskBillByWorkOrderResModel();
            try
            {
                var query = JsonConvert.DeserializeObject<GetTaskBillByWorkOrderReqModel>(Param.ToString());
                string strWhere = string.Empty;
                // Used as the OVER clause of row_number, so paging follows the process body's
                // sortnum and pages stay stable only as far as sortnum values are distinct.
                String orderBy = " ORDER BY body.sortnum ASC ";

                //分页
                int pageMaxNum = int.Parse(query.pagesize) * int.Parse(query.pagenum);
                // Example: pagesize "20" and pagenum "3" give pageMaxNum 60 and pageMinNum 40, so
                // the query takes the top 60 numbered rows and keeps rownumber > 40, which is rows
                // 41–60. Text that is not a number makes int.Parse throw, and the request ends in
                // the catch.
                int pageMinNum = int.Parse(query.pagesize) * (int.Parse(query.pagenum) - 1);
                //工单ID
                if (string.IsNullOrEmpty(query.workorderbillid))
                {
                    // Caught below and returned as an ERROR result whose message is this text.
                    throw new Exception("工单ID不能为空");
                }
                // Every fragment begins with AND because it is appended after the fixed
                // "task.BillStatus='2' and task.deleted=0" condition in the final query.
                strWhere += " AND task.workorderbillid=@workorderbillid ";
                //指派给
                if (!string.IsNullOrEmpty(query.allocatedloginid))
                {
                    // Keeps only tasks that have a producer row for the given login, meaning tasks
                    // assigned to that person.
                    strWhere += " and task.billid in (select BillID from Aps_Bill_TaskProducer where LoginID=@allocatedloginid)";
                }
                //工序ID查询条件
                if (!string.IsNullOrEmpty(query.processid))
                {
                    strWhere += " AND task.taskprocessid=@processid";
                }
                //工单超期查询条件
                if (!string.IsNullOrEmpty(query.billoverdue))
                {
                    // "All" and any unrecognised value add no condition.
                    switch (query.billoverdue)
                    {
                        case "All":
                            break;
                        case "Normal":
                            // Both branches compare dates only: CONVERT style 121 cut to 10
                            // characters gives yyyy-mm-dd. A task due today therefore counts as
                            // Normal here, and Overdue is the exact opposite of Normal. A NULL
                            // planendtime matches Normal only when the task is finished (state 9).
                            strWhere += " AND (task.BillState='9' OR CONVERT(VARCHAR(10),task.planendtime,121)>=CONVERT(VARCHAR(10),GETDATE(),121))";
                            break;
                        case "Overdue":
                            strWhere += " AND task.BillState!='9' AND CONVERT(VARCHAR(10),task.planendtime,121)<CONVERT(VARCHAR(10),GETDATE(),121) ";
                            break;
                    }
                }
                //工单优先级查询条件
                string billpriority = string.Empty;
                if (!string.IsNullOrEmpty(query.billpriority))
                {
                    // Maps request names to the stored priority codes; the SELECT's CASE maps the
                    // same codes back to these names.
                    switch (query.billpriority)
                    {
                        case "Normal":
                            billpriority = "0";
                            break;
                        case "Queue":
                            billpriority = "2";
                            break;
                        case "Stop":
                            billpriority = "-1";
                            break;
                        case "Urgency":
                            billpriority = "3";
                            break;
                    }

                    // An unrecognised priority name leaves billpriority empty, so no filter is
                    // added rather than one that matches an empty code.
                    if (!string.IsNullOrEmpty(billpriority))
                    {
                        strWhere += " AND task.BillPriority=@priority ";
                    }
                }
                //工单状态
                string billstate = string.Empty;
                if (!string.IsNullOrEmpty(query.billstate))
                {
                    // Same mapping scheme for states: NotStarted 0, Running 1, Finished 9,
                    // Canceled 10. Unknown names add no filter.
                    switch (query.billstate)
                    {
                        case "NotStarted":
                            billstate = "0";
                            break;
                        case "Running":
                            billstate = "1";
                            break;
                        case "Finished":
                            billstate = "9";
                            break;
                        case "Canceled":
                            billstate = "10";
                            break;
                    }
                    if (!string.IsNullOrEmpty(billstate))
                    {
                        strWhere += " AND task.BillState=@billstate ";
                    }
                }
                // The connection string comes from the request's dbname, and the using block
                // disposes the context on every path, including the early return for a deleted
                // work order.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(query.dbname)))
                {
                    // Deleted is cast to a one-character string; only "1" stops the request, so
                    // any other value, including NULL, lets the query proceed.
                    string deleted = db.QuerySingle<string>("select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_WorkOrderIndex where BillID=@billid", new { billid = query.workorderbillid });
                    if (deleted == "1")
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "工单已不存在", "", output);
                    }
                    #region 根据loginid获取用户类型
                    // The SysType read here is also bound as @IsSysType in the main query.
                    int issystype = db.QueryFirstOrDefault<int>("SELECT SysType FROM dbo.Aps_Sys_User WHERE LoginID=@loginid", new { loginid = query.loginid });
                    if (!string.IsNullOrEmpty(query.queryscope))
                    {
                        switch (query.queryscope)
                        {
                            case "MyReportWorkScope":
                                // Only users with SysType 0 are limited to tasks they may report
                                // on. Other types, the "AllTaskProcess" scope and unknown scopes
                                // add no restriction.
                                if (issystype == 0) 
                                {
                                    // A task passes if its ReportWorkScope is '0' (open to
                                    // everyone) or if the caller has a row in
                                    // Aps_Bill_TaskReportWorkScope for that task.
                                    strWhere += @" AND ((task.ReportWorkScope='0' OR @IsSysType='1')  --报工权限：全部、超级用户
                                             OR EXISTS(select 1 from Aps_Bill_TaskReportWorkScope taskscope where taskscope.BillID=task.billid and taskscope.LoginID=@LoginID)) --报工权限：指定人，我有报工权限 abp.ReportWorkScope='1'
                                            ";
                                }
                                break;
                            case "AllTaskProcess":
                                break;
                        }
                    }
                    #endregion
                    // Only the two page numbers, the ORDER BY and the built WHERE fragment are
                    // formatted into the text; request values reach SQL as parameters. The inner
                    // joins drop tasks missing a work order, process body, product type or process
                    // row. Quantities go through FN_Aps_NumberClearZero as strings. completeratio
                    // uses NULLIF, so a zero plan quantity gives NULL instead of a division error.
                    var strSql = string.Format(@" select * 
                                    from (
                                        select top {0} row_number() over({1}) as rownumber,task.billid ,task.billcode,task.billdate,task.workorderbillid,task.workorderdetailid,task.tasksource,bill.productptypeid,p.PTypeCode as productptypecode,p.PTypeName as productptypename,
                                        bill.goodsnumber,bill.producedate,bill.validdate,task.taskprocessid,abp.ProcessCode as taskprocesscode,abp.ProcessName as taskprocessname,
                                        dbo.FN_Aps_NumberClearZero(CAST(body.ReportWorkQtyRatio  AS VARCHAR(100)))  as reportworkqtyratio,task.reportworkscope,
                                        dbo.FN_Aps_NumberClearZero(CAST(task.planbaseqty AS VARCHAR(100))) AS planbaseqty,
                                        dbo.FN_Aps_NumberClearZero(CAST(task.completebaseqty AS VARCHAR(100))) AS completebaseqty,
                                        dbo.FN_Aps_NumberClearZero(CAST(task.goodbaseqty AS VARCHAR(100))) AS goodbaseqty,
                                        dbo.FN_Aps_NumberClearZero(CAST(task.defectsbaseqty AS VARCHAR(100))) AS defectsbaseqty,cast(task.complete as varchar(10)) AS complete,
                                        CAST((task.CompleteBaseQty/NULLIF(task.PlanBaseQty,0))*100 AS NUMERIC(5,0)) AS completeratio,
                                        task.planbegintime ,task.planendtime,task.realitybegintime,task.realityendtime,
                                        CASE WHEN task.billdistributedstate ='0' THEN 'Undistributed' WHEN task.billdistributedstate ='1' THEN 'Allocated' ELSE '' END AS  billdistributedstate,
                                        CASE WHEN task.BillState!='9' AND task.planendtime<GETDATE() THEN 'Overdue' 
                                        ELSE 'Normal' END as billoverdue, 
                                        CASE WHEN task.billpriority = '0' THEN 'Normal'
                                        WHEN task.billpriority = '2' THEN 'Queue'
                                        WHEN task.billpriority = '-1' THEN 'Stop'
                                        WHEN task.billpriority = '3' THEN 'Urgency'
                                        ELSE '' END AS billpriority,
                                        CASE WHEN task.BillState = '0' THEN 'NotStarted'
                                        WHEN task.BillState = '1' THEN 'Running'
                                        WHEN task.BillState = '9' THEN 'Finished'
                                        WHEN task.BillState = '10' THEN 'Canceled'
                                        ELSE '' END AS billstate,task.createtime,task.createloginid,createuser.UserName as createloginname,task.updateloginid,updateuser.UserName as updateloginname,task.updatetime,task.comment
                                        from Aps_Bill_TaskIndex task
                                        INNER JOIN Aps_Bill_WorkOrderIndex bill ON task.workorderbillid=bill.BillID
                                        INNER JOIN Aps_Bill_WorkOrderProcessBody body ON task.workorderdetailid=body.DetailID
                                        INNER JOIN Aps_Bas_PType p ON bill.ProductPTypeID=p.PTypeID 
                                        INNER JOIN Aps_Bas_Process abp ON task.taskprocessid=abp.ProcessID
                                        left JOIN dbo.Aps_Sys_User createuser ON task.CreateLoginID = createuser.LoginID
                                        left JOIN dbo.Aps_Sys_User updateuser ON task.UpdateLoginID = updateuser.LoginID
                                        where task.BillStatus='2' and task.deleted=0 {2}
                                    ) temp_row
                                    where rownumber>{3};", pageMaxNum,
                                            orderBy,
                                            strWhere,
                                            pageMinNum);


                    // Passes every parameter, even those whose clauses were not added; the query
                    // uses only the ones its text names.
                    var billdatalist = db.Query<GetTaskBillByWorkOrder_billdatalist>(strSql, new
                    {
                        loginid = query.loginid,
                        workorderbillid = query.workorderbillid,
                        allocatedloginid = query.allocatedloginid,
                        processid = query.processid,
                        priority = billpriority,
                        billstate = billstate,
                        IsSysType = issystype
                    }).ToList();
                    // The flag must be the string "1". Each row shown as Allocated costs one extra
                    // query, so a page of 20 allocated tasks runs 20 more queries.
                    if (query.hasallocateduser == "1" && billdatalist.Count > 0)
                    {
                        foreach (var item in billdatalist)
                        {
                            if (item.billdistributedstate == "Allocated")
                            {
                                string strSql1 = @"select task.LoginID as loginid,asuser.UserName as loginname,task.Comment as comment from Aps_Bill_TaskProducer task
                                                    INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
                                                    where task.BillID=@BillID";
                                // Reads the task's producer rows with user names; rows that are
                                // not Allocated keep whatever default allocateduserlist the model
                                // has.
                                item.allocateduserlist = db.Query<Allocateduser>(strSql1, new { BillID = item.billid }).ToList();
                            }
                        }

                    }
                    if (query.hasreportworkscopeuser == "1" && billdatalist.Count > 0)
                    {
                        foreach (var item in billdatalist)
                        {
                            // A reportworkscope of "1" means reporting is limited to named users,
                            // whose rows are loaded from Aps_Bill_TaskReportWorkScope.
                            if (item.reportworkscope == "1")
                            {
                                string strSql1 = @"select task.LoginID as loginid,asuser.UserName as loginname,task.Comment as comment from Aps_Bill_TaskReportWorkScope task
                                                    INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
                                                    where task.BillID=@BillID";
                                item.reportworkscopeuserlist = db.Query<Allocateduser>(strSql1, new { BillID = item.billid }).ToList();
                            }
                        }

                    }

                    // Assigned only after both optional enrichment passes, so the output holds the
                    // completed rows.
                    output.billdatalist = billdatalist;
                }
                // Reached only after the using block has closed the database context.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", output);

            }
            catch (Exception ex)
            {
                // Logs only the exception message, not the stack trace or the request parameters.
                Logger.Error("指尖工厂接口：GetTaskBillByWorkOrder ,错误内容:" + ex.Message);
                // The caller receives the exception message as the result text, together with the
                // possibly empty output.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", output);

            }
        }
        #endregion


    }
}
