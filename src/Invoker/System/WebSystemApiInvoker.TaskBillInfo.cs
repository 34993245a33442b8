/*
 * Serves web requests that read and edit a production task bill's reporting setup. Each method
 * deserializes the shared Param into a request model and opens a database context for the database
 * named by ZTDBName. It runs its SQL there and turns both results and failures into an
 * ExecuteResult instead of letting exceptions escape. Both read methods return the reporting-scope
 * user list with the SysType=1 user moved to the front. WebUpdateTaskBillInfo refuses edits once
 * report data exists. Otherwise it updates the task row, the producer assignments, the reporting
 * scope and the linked work-order process row inside one transaction.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Dto.Output.System;
using TelriDor.MiniAppService.Invoker.Basic;
using NPOI.XSSF.Streaming;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// Web系统设置接口
    /// </summary>
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {

        #region 任务单报工信息
        /// <summary>
        /// 获取任务单报工信息
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetTaskBillInfo()
        {
            // Any exception below ends in the catch, which returns an ERROR result with an empty
            // message and an empty DataTable, so the not-found text only reaches the log.
            try
            {
                var request = Newtonsoft.Json.JsonConvert.DeserializeObject<GetTaskBillInfoModel>(Param.ToString());
                string strsql = string.Empty;
                string strsqlwhere = string.Empty;
                DataTable dt = new DataTable();

                // Without a TaskId no BillID condition is added, so the query covers every
                // undeleted task and the first row it returns is used.
                if (!string.IsNullOrEmpty(request.TaskId))
                {
                    strsqlwhere = $" AND ABTI.BillID = @TaskId";
                }
                #region 查询
                using (var context = Manger.Resolve<IDbContextFactory>().CreateDbContext(request.ZTDBName))
                {
                    // Grouping is per task and its descriptive columns, with quantities summed and
                    // times reduced to their maximum. Style 120 cut to 16 characters gives a form
                    // like 2024-01-05 08:30. The inner joins mean a task lacking its product, work
                    // order, process or process-body row yields no row and is reported as not
                    // found. The item name has each 'я' replaced by '/'.
                    strsql = @$"
SELECT ABTI.BillID as TaskID,ABTI.WorkOrderBillID,WorkHead.BillCode,ABTI.BillCode AS taskbillcode,p.PTypeID as PTypeID,p.PTypeName,P.PTypeCode,p.Standard,p.Type,p.Area,WorkHead.ErpItemID,p.ItemTypeID,CAST(p.UseBatch AS VARCHAR(1)) as usebatch,REPLACE(PItem.FullName,'я','/') as ErpItemName,WorkHead.GoodsNumber,WorkHead.ProduceDate,WorkHead.ValidDate,ABP.ProcessID,ABP.ProcessCode,ABP.ProcessName,SUM(Workbody.ReportWorkQtyRatio)  ReportWorkQtyRatio,SUM(ABTI.PlanBaseQty) PlanBaseQty,SUM(ABTI.GoodBaseQty)  GoodBaseQty,
SUM(ABTI.DefectsBaseQty)  DefectsBaseQty,SUM(ABTI.CompleteBaseQty)  CompleteBaseQty,CONVERT(NVARCHAR(16),MAX(ABTI.PlanBeginTime),120)  PlanBeginTime,CONVERT(NVARCHAR(16),MAX(ABTI.PlanEndTime),120) PlanEndTime,CONVERT(NVARCHAR(16),MAX(ABTI.RealityBeginTime),120) RealityBeginTime,CONVERT(NVARCHAR(16),MAX(ABTI.RealityEndTime),120) RealityEndTime,
ABTI.ReportWorkScope,ABTI.Comment,ABTI.billdistributedstate
FROM Aps_Bill_TaskIndex ABTI
INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = ABTI.ProductPTypeID
INNER JOIN Aps_Bill_WorkOrderIndex WorkHead ON WorkHead.BillID = ABTI.WorkOrderBillID
LEFT JOIN Bas_PType_Item PItem ON PItem.ItemID = WorkHead.ErpItemID
INNER JOIN Aps_Bas_Process ABP ON ABTI.TaskProcessID = ABP.ProcessID
INNER JOIN dbo.Aps_Bill_WorkOrderProcessBody Workbody ON Workbody.DetailID = ABTI.WorkOrderDetailID AND Workbody.BillID = ABTI.WorkOrderBillID
WHERE 1=1 AND ABTI.Deleted='0' {strsqlwhere}
GROUP BY ABTI.BillID,ABTI.WorkOrderBillID,WorkHead.BillCode,ABTI.BillCode,p.PTypeID,p.PTypeName,P.PTypeCode,p.Standard,p.Type,p.Area,WorkHead.ErpItemID,p.ItemTypeID,p.UseBatch,PItem.FullName,WorkHead.GoodsNumber,WorkHead.ProduceDate,WorkHead.ValidDate,ABP.ProcessID,ABP.ProcessCode,ABP.ProcessName,ABTI.ReportWorkScope,ABTI.Comment,ABTI.billdistributedstate;";
                    WebGetTaskBillInfoResModel res = new WebGetTaskBillInfoResModel();
                    // The object created above is replaced by the query result, which is null when
                    // no row matched.
                    res = context.QueryFirstOrDefault<WebGetTaskBillInfoResModel>(strsql, new { TaskId = request.TaskId });
                    if (res == null)
                    {
                        throw new Exception("任务未找到；");
                    }

                    // Producer logins are loaded only when the task is marked distributed ("1");
                    // otherwise allocateduserlist keeps whatever the model defaults to.
                    if (res.billdistributedstate == "1")
                    {
                        string strsql3 = @"select task.LoginID as loginid from Aps_Bill_TaskProducer task
                                                    INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
                                                    where task.BillID=@BillID";

                        // The join to Aps_Sys_User drops producer rows whose login has no user
                        // record.
                        res.allocateduserlist = context.Query<string>(strsql3, new { BillID = request.TaskId }).ToList();
                    }

                    // The scope list is filled only when the task restricts reporting to named
                    // users ("1").
                    if (res.reportworkscope == "1")
                    {
                        string strsql2 = @"select task.LoginID as loginid,asuser.UserName as loginname,task.Comment as comment from Aps_Bill_TaskReportWorkScope task
                                                    INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
                                                    where task.BillID=@BillID";

                        res.reportworkscopeuserlist = context.Query<Allocateduser>(strsql2, new { BillID = request.TaskId }).ToList();

                        // Takes the first SysType=1 user if several exist.
                        Allocateduser adminuser = context.QueryFirstOrDefault<Allocateduser>("select LoginID as loginid,UserName as loginname,Comment as comment from Aps_Sys_User where SysType=1");

                        // The SysType=1 user is moved to the head of the list: [A, admin, B]
                        // becomes [A, B] and then [admin, A, B]. Remove deletes only the first
                        // match.
                        if (res.reportworkscopeuserlist.Exists(x => x.loginid == adminuser.loginid))
                        {
                            res.reportworkscopeuserlist.Remove(res.reportworkscopeuserlist.Find(x => x.loginid == adminuser.loginid));
                        }

                        res.reportworkscopeuserlist.Insert(0, adminuser);
                    }


                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", res);
                }
                #endregion

            }
            catch (Exception ex)
            {
                DataTable data = new DataTable();
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", data);
            }
        }


        /// <summary>
        ///  获取任务报工人员
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetTaskBillReportWorkScope()
        {
            // Created before the try so the early return and the catch can both hand back the
            // same, possibly partly filled, object.
            GetTaskBillReportWorkScopeResModel res = new GetTaskBillReportWorkScopeResModel();
            try
            {
                var request = Newtonsoft.Json.JsonConvert.DeserializeObject<GetTaskBillInfoModel>(Param.ToString());
                string strsql = string.Empty;
                // This method rejects an empty TaskId. The catch returns the message to the
                // caller.
                if (string.IsNullOrEmpty(request.TaskId))
                {
                    throw new Exception("任务单单据ID不能为空");
                }

                using (var context = Manger.Resolve<IDbContextFactory>().CreateDbContext(request.ZTDBName))
                {
                    // Deleted is cast to a one-character string so it can be compared with "1".
                    string deleted = context.QuerySingle<string>("select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_TaskIndex where BillID=@billid", new { billid = request.TaskId });
                    if (deleted == "1")
                    {
                        // Returns directly, bypassing the catch and its logging.
                        return new ExecuteResult(ResCodeEnum.ERROR, "任务已不存在；", "", res);
                    }

                    // Unlike WebGetTaskBillInfo, the SysType=1 user is put first here regardless
                    // of the task's reportworkscope flag.
                    Reportworkuser adminuser = context.QueryFirstOrDefault<Reportworkuser>("select LoginID as loginid,UserName as loginname,Comment as comment from Aps_Sys_User where SysType=1");

                    string strsql2 = @"select task.LoginID as loginid,asuser.UserName as loginname,task.Comment as comment from Aps_Bill_TaskReportWorkScope task
                                                    INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
                                                    where task.BillID=@BillID ;";

                    res.reportworkuserlist = context.Query<Reportworkuser>(strsql2, new { BillID = request.TaskId }).ToList();

                    if (res.reportworkuserlist.Exists(x => x.loginid == adminuser.loginid))
                    {
                        res.reportworkuserlist.Remove(res.reportworkuserlist.Find(x => x.loginid == adminuser.loginid));
                    }

                    res.reportworkuserlist.Insert(0, adminuser);
                }


                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", res);
            }
            catch (Exception ex)
            {
                // Only the message is logged here, not the full exception text.
                Logger.Error("指尖工厂接口：WebGetTaskBillReportWorkScope ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", res);
            }
        }



        /// <summary>
        /// 修改任务单报工信息
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebUpdateTaskBillInfo()
        {
            try
            {
                var model = Newtonsoft.Json.JsonConvert.DeserializeObject<WebUpdateTaskBillInfoModel>(Param.ToString());
                string strsql = string.Empty;
                string strsql2 = string.Empty;
                DataTable dt = new DataTable();

                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(model.ZTDBName))
                {
                    // Same deleted check as in WebGetTaskBillReportWorkScope, run before any
                    // write.
                    string deleted = db.QuerySingle<string>("select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_TaskIndex where BillID=@billid", new { billid = model.taskid });
                    if (deleted == "1")
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "任务已不存在；", "", "");
                    }

                    #region 判断是否可以修改
                    // Any undeleted report-work row for this task blocks the edit. The thrown text
                    // reaches the caller through the catch.
                    string strs1 = "select count(1) from Aps_Bill_ReportWorkBillData where Deleted='0' and TaskBillID=@billid";
                    if (db.ExecuteScalar<int>(strs1, new { billid = model.taskid }) > 0)
                    {
                        throw new Exception("该任务单已存在报工数据，不允许编辑");
                    }
                    #endregion

                    // The current process id is read before the update so the comparison further
                    // down can detect a process change.
                    string srte = db.QuerySingle<string>("select taskprocessid from Aps_Bill_TaskIndex where BillID=@billid", new { billid = model.taskid });

                    strsql = "UPDATE Aps_Bill_TaskIndex SET taskprocessid=@taskprocessid ,reportworkscope=@reportworkscope,planbaseqty=@planbaseqty,planbegintime=@planbegintime,planendtime=@planendtime,comment=@comment,billdistributedstate = @billdistributedstate,\r\n                            updateloginid=@LoginId,updatetime=GETDATE() WHERE billid=@billid";


                    // The distributed flag comes from the request list: two logins give "1", while
                    // a null or empty list gives "0".
                    string str = "0";
                    if (model.allocateduserlist != null && model.allocateduserlist.Count > 0)
                    {
                        str = "1";
                    }
                    // The transaction starts only after the read-only checks. Every write below
                    // passes tran.
                    var tran = db.BeginTransaction();

                    db.Execute(strsql, new { billid = model.taskid, LoginId = model.LoginID,taskprocessid= model.processid, reportworkscope = model.reportworkscope, planbaseqty = model.planbaseqty, planbegintime = model.planbegintime, planendtime = model.planendtime, comment = model.comment, billdistributedstate = str }, tran);

                    // With a null or empty list the existing producer rows are left untouched even
                    // though the flag is written as "0". Otherwise they are replaced wholesale.
                    if (model.allocateduserlist != null && model.allocateduserlist.Count > 0)
                    {
                        string strsql3 = "delete from Aps_Bill_TaskProducer where BillID=@billid";

                        db.Execute(strsql3, new { billid = model.taskid }, tran);

                        // Each list entry is inserted as a LoginID, so a login listed twice
                        // produces two rows.
                        model.allocateduserlist.ForEach(item =>
                        {
                            string strsql5 = "INSERT INTO  Aps_Bill_TaskProducer(BillID,LoginID,CreateTime) VALUES (@billid,@login,GETDATE());";
                            db.Execute(strsql5, new { billid = model.taskid, login = item }, tran);
                        });
                    }

                    // Compared as strings, so changing the process from P1 to P2 replaces the
                    // task's scope rows with P2's defaults from Aps_Bas_ProcessReportWorkScope. An
                    // unchanged process keeps its scope rows.
                    if (model.processid != srte)
                    {
                        strsql2 = @"
                                                            DELETE FROM Aps_Bill_TaskReportWorkScope WHERE BillID=@billid           
                                                            INSERT INTO Aps_Bill_TaskReportWorkScope(BillID,LoginID,CreateTime,Comment) 
		                                                	SELECT @billid,LoginID,GETDATE(),Comment FROM Aps_Bas_ProcessReportWorkScope prw WHERE prw.ProcessID=@processid";
                        db.Execute(strsql2, new { billid = model.taskid, processid = model.processid }, tran);
                    }


                    #region 记得和任务一同修改
                    string strsql_t1 = @"select WorkOrderDetailID from Aps_Bill_TaskIndex where billid=@billid";

                    // Reads the task's single work-order detail id, which selects the process-body
                    // row to update.
                    string strsql_t1WorkOrderDetailIDlist = db.ExecuteScalar<string>(strsql_t1, new { billid = model.taskid });

                  
                    string strsql_t2 = @"UPDATE Aps_Bill_WorkOrderProcessBody SET processtype=@processtype,reportworkqtyratio=@reportworkqtyratio,planmanhour=@planmanhour,planbaseqty=@planbaseqty where detailid=@detailid;";

                 
                    // processtype is always set to 1, and the same planbaseqty is written to both
                    // the task row and the process-body row.
                    db.Execute(strsql_t2, new { detailid = strsql_t1WorkOrderDetailIDlist, processtype = 1, reportworkqtyratio = model.reportworkqtyratio, planmanhour = model.planmanhour, planbaseqty = model.planbaseqty }, tran);

                    #endregion

                    // Commits only after every write has succeeded. An exception before this point
                    // goes straight to the catch.
                    db.Commit();
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", "编辑成功");


            }
            catch (Exception ex)
            {
                DataTable data = new DataTable();
                Logger.Error(ex.ToString());
                // The message is returned, so texts such as the report-data block reach the caller
                // along with an empty DataTable.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", data);
            }
        }

        #endregion

    }
}
