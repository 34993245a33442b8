/*
 * Implements three request handlers of the bill invoker. Each one deserializes the JSON in Param
 * into its request model, opens a database context for the connection named by the model's dbname,
 * and wraps its outcome in an ExecuteResult. The first finds the users allowed to report work on
 * every task bill in a batch and puts the SysType=1 user first. The second builds a filtered query
 * that lists the task bills of one work order. The third appends a material row to a work order's
 * BOM materials. Deserialization runs before each try block, and exceptions raised inside it
 * become an ERROR result carrying the exception message.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;

using TelriDor.DbConnection;
using System.Data.Common;
using Carpa.Dependency;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using System.Linq;
using Newtonsoft.Json;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    /// <summary>
    /// 单据相关接口实现类
    /// </summary>
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 根据工作范围批量报工OWMS
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetBatchTaskBillReportWorkScope()
        {
            var model = JsonConvert.DeserializeObject<GetBatchTaskBillReportWorkScopeReqModel>(Param.ToString());

            GetBatchTaskBillReportWorkScopeResModel result = new GetBatchTaskBillReportWorkScopeResModel();
            string sql = string.Empty;
            try
            {
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(model.dbname)))
                {

                    sql = @"select task.BillID,task.ReportWorkScope,us.LoginID,u.UserName as loginname,u.Comment from Aps_Bill_TaskIndex task
                                        left join Aps_Bill_TaskReportWorkScope us ON task.BillID=us.BillID
                                        inner join Aps_Sys_User u ON us.LoginID=u.LoginID
                                        where task.BillID in (@billids)";

                    DataTable dataTable = dbContext.QueryDataTable(sql, new { billids = model.taskbillids });
                    List<string> taskids_zd = new List<string>();
                    List<string> loginids = new List<string>();
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        // loginids starts as the union of every login assigned to any of the
                        // bills. taskids_zd keeps only bills whose ReportWorkScope is "1"
                        // (specified users), so bills with any other scope value never narrow the
                        // set.
                        loginids = dataTable.AsEnumerable().Select(r => r["loginid"].ToString()).Distinct().ToList();
                        taskids_zd = dataTable.AsEnumerable().Where(r => r["reportworkscope"] != null && r["reportworkscope"].ToString() == "1").Select(r => r["billid"].ToString()).Distinct().ToList();
                    }  
                    //循环com据  工单1（指定1、2、3） ；工单2（指定3、4）；结果只能选择3   指定数据选交集
                    //停止条件  1工单有一个是全部或者 2无交集
                    for (int i = taskids_zd.Count - 1; i >= 0; i--)
                    {
                        // Walks j downward so that RemoveAt(j) only shifts entries already checked
                        // for this bill.
                        for (int j = loginids.Count - 1; j >= 0; j--)
                        {
                            // Counts rows pairing this bill with this login; zero means the login
                            // is not assigned to the bill and is dropped.
                            var count = dataTable.AsEnumerable().Where(r => r["billid"].ToString() == taskids_zd[i] && r["loginid"].ToString() == loginids[j]).Count();
                            if (count == 0)
                            {
                                loginids.RemoveAt(j);
                                if (loginids.Count == 0)
                                {
                                    // An empty set means the bills share no user, so the remaining
                                    // checks cannot change the result.
                                    break;
                                }
                            }
                        }
                        // Propagates the inner early exit to the outer loop.
                        if (loginids.Count == 0)
                        {
                            break;
                        }
                    }
                    // Reads the SysType=1 user, which is always placed at the head of the returned
                    // list.
                    Reportworkuser adminuser = dbContext.QueryFirstOrDefault<Reportworkuser>("select LoginID as loginid,UserName as loginname,Comment as comment from Aps_Sys_User where SysType=1");
                    if (loginids != null && loginids.Count>0)
                    {
                        // The user details are only loaded when the intersection is non-empty; the
                        // IN list is bound from the remaining login IDs.
                        result.reportworkuserlist = dbContext.Query<Reportworkuser>("select LoginID as loginid,UserName as loginname,Comment as comment from Aps_Sys_User where LoginID IN @loginids ",
                            new {loginids }).ToList();
                    }
                    // Removing an existing admin entry before the insert below keeps the admin
                    // from appearing twice.
                    if ( result.reportworkuserlist != null && result.reportworkuserlist.Exists(x=>x.loginid == adminuser.loginid))
                    {
                        //管理员已在列表中时先移除，再置于首位
                      result.reportworkuserlist.Remove(result.reportworkuserlist.Find(x=>x.loginid== adminuser.loginid));
                    }
                    // The admin goes to index 0 whether or not it was in the intersection.
                    result.reportworkuserlist.Insert(0, adminuser);
                   
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", result);
            }
            catch (Exception err)
            {
                Logger.Error("指尖工厂接口：TaskBillCheckBillState ,错误内容:" + err.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, err.Message, "", "");
            }
        }


        /// <summary>
        /// 批量报工生产任务单列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetBatchReportWorkTaskBillList()
        {
            var model = JsonConvert.DeserializeObject<GetBatchReportWorkTaskBillListReqModel>(Param.ToString());

            GetBatchReportWorkTaskBillListResModel result = new GetBatchReportWorkTaskBillListResModel();
            string sql = string.Empty;
            try
            {
                string whereSQl = string.Empty;
                // The work order ID is mandatory; the throw lands in the catch below and becomes
                // an ERROR result with this message.
                if (string.IsNullOrEmpty(model.workorderbillid))
                {
                    throw new Exception("工单ID不能为空");
                }
                else
                {
                    whereSQl += " AND task.workorderbillid=@workorderbillid ";
                }
                List<string> billstates = new List<string>();
                // Maps client state names to stored BillState codes: NotStarted 0, Running 1,
                // Finished 9, Canceled 10. Unknown names are ignored, so ["Running","Other"]
                // yields ["1"].
                if (model.billstates != null && model.billstates.Count > 0)
                {
                    foreach (var state in model.billstates)
                    {
                        switch (state)
                        {
                            case "NotStarted":
                                billstates.Add("0");
                                break;
                            case "Running":
                                billstates.Add("1");
                                break;
                            case "Finished":
                                billstates.Add("9");
                                break;
                            case "Canceled":
                                billstates.Add("10");
                                break;
                            default:
                                break;
                        }
                    }
                    // If no name was recognized, no state filter is added and all states are
                    // listed.
                    if (billstates.Count>0)
                    {
                        whereSQl += " AND task.BillState IN @billstates ";
                    }
                    
                }
                // The search only applies for searchtype "Default" and matches the text anywhere
                // in the process code or the process name.
                if (!string.IsNullOrEmpty(model.searchvalue) && model.searchtype == "Default")
                {
                    //默认工序代码编码
                    whereSQl += " AND (abp.ProcessCode like '%'+@searchvalue+'%' OR abp.ProcessName like '%'+@searchvalue+'%')";
                }
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(model.dbname)))
                {
                    // Deleted is cast to a one-character string; "1" ends the request with an
                    // error before any task bills are read.
                    string flag = dbContext.QuerySingle<string>("select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_WorkOrderIndex where BillID=@billid", new { billid = model.workorderbillid });
                    if (flag == "1")
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "工单已不存在", "", result);
                    }
                    // Keeps only tasks that still have quantity left to report. The config value
                    // decides whether defects count toward that quantity.
                    if (!string.IsNullOrEmpty(model.planbaseqtyunfinished) && model.planbaseqtyunfinished == "1")
                    {
                        //允许报工数大于计划数标记
                        string eTrue = dbContext.QuerySingle<string>("select ConfigValue from Aps_Sys_ConfigData where ConfigKey='WorkOrderReportWorkCanNotMoreThanPlanBaseQty'");
                        // Example: plan 100, good 90, defects 10. With "true" the remainder is 0
                        // and the task is excluded; otherwise 100-90=10 and it is kept.
                        if (eTrue.ToLower() == "true")
                        {
                            //计划数-良品数-不良品数
                            whereSQl += " AND (task.planbaseqty-task.goodbaseqty-task.defectsbaseqty)>0";
                        }
                        else
                        {
                            //计划数-良品数
                            whereSQl += " AND task.planbaseqty-task.goodbaseqty>0";
                        }
                    }
                    // 用户角色SysType=1 为管理员  管理员可查看所有任务单
                    int usersystype = dbContext.QueryFirstOrDefault<int>("SELECT SysType FROM dbo.Aps_Sys_User WHERE LoginID=@loginid", new { loginid = model.loginid });
                    if (!string.IsNullOrEmpty(model.queryscope))
                    {
                        // Only users with SysType 0 get the permission filter. Under it they see
                        // bills whose scope is 0 (everyone) or bills where they are listed in
                        // Aps_Bill_TaskReportWorkScope. Other SysType values see every bill of the
                        // work order.
                        if (usersystype == 0)
                        {
                            //报工范围：我有报工权限
                            whereSQl += @" AND ((task.ReportWorkScope='0' OR @IsSysType='1')  --报工权限：全部、超级用户
                                             OR EXISTS(select 1 from Aps_Bill_TaskReportWorkScope taskscope where taskscope.BillID=task.billid and taskscope.LoginID=@LoginID)) --报工权限：指定人，我有报工权限 abp.ReportWorkScope='1'
                                            ";
                        }


                        //参数 所有生产任务单sonar AllTaskBill   我的分配任务单(任务派工人) MyAllocated 
                        if (model.queryscope == "MyAllocated" && !string.IsNullOrEmpty(model.allocatedloginid))
                        {
                            whereSQl += " and task.billid in (select BillID from Aps_Bill_TaskProducer where LoginID=@allocatedloginid)";
                        }
                    }
                    // Base query for released bills only (BillStatus '2', not deleted), with
                    // whereSQl appended. Numeric codes for distribution, priority and state are
                    // translated into the same names the request uses. completeratio is
                    // complete/plan*100: complete 45 with plan 60 gives 75, and NULLIF turns a
                    // zero plan into NULL instead of a division error. Rows are ordered by the
                    // process step's sortnum.
                    sql = @"select task.billid ,task.billcode,task.billdate,task.workorderbillid,bill.billcode as workorderbillcode,detail.sortnum,task.workorderdetailid,task.tasksource,
		                                bill.productptypeid,p.PTypeCode as productptypecode,p.PTypeName as productptypename,task.taskprocessid,abp.ProcessCode as taskprocesscode,abp.ProcessName as taskprocessname,
                                        detail.ReportWorkQtyRatio as reportworkqtyratio,task.ReportWorkScope as reportworkscope,
		                                u.UnitName as baseunitname,dbo.FN_Aps_NumberClearZero(CAST(task.planbaseqty AS VARCHAR(100))) AS planbaseqty,
                                        dbo.FN_Aps_NumberClearZero(CAST(task.completebaseqty AS VARCHAR(100))) AS completebaseqty,
                                        dbo.FN_Aps_NumberClearZero(CAST(task.goodbaseqty AS VARCHAR(100))) AS goodbaseqty,
                                        dbo.FN_Aps_NumberClearZero(CAST(task.defectsbaseqty AS VARCHAR(100))) AS defectsbaseqty,cast(task.complete as varchar(10)) AS complete,
                                        CAST((task.CompleteBaseQty/NULLIF(task.PlanBaseQty,0))*100 AS NUMERIC(5,0)) AS completeratio,
                                        CASE WHEN task.billdistributedstate ='0' THEN 'Undistributed' WHEN task.billdistributedstate ='1' THEN 'Allocated' ELSE '' END AS  billdistributedstate,
                                        CASE WHEN task.BillState!='9' AND task.planendtime<GETDATE() THEN 'Overdue' ELSE 'Normal' END as billoverdue, 
                                        CASE WHEN task.billpriority = '0' THEN 'Normal'
                                        WHEN task.billpriority = '2' THEN 'Queue'
                                        WHEN task.billpriority = '-1' THEN 'Stop'
                                        WHEN task.billpriority = '3' THEN 'Urgency'
                                        ELSE '' END AS billpriority,
                                        CASE WHEN task.BillState = '0' THEN 'NotStarted'
                                        WHEN task.BillState = '1' THEN 'Running'
                                        WHEN task.BillState = '9' THEN 'Finished'
                                        WHEN task.BillState = '10' THEN 'Canceled'
                                        ELSE '' END AS billstate,task.createtime,task.comment
                                        from Aps_Bill_TaskIndex task
                                        INNER JOIN Aps_Bill_WorkOrderIndex bill ON task.workorderbillid=bill.BillID
                                        INNER JOIN Aps_Bill_WorkOrderProcessBody detail ON task.WorkOrderDetailID=detail.DetailID
                                        INNER JOIN Aps_Bas_PType p ON bill.ProductPTypeID=p.PTypeID 
                                        INNER JOIN Aps_Bas_PTypeUnit pu ON P.PTypeID =pu.PTypeID AND pu.IsDefault=1 and pu.isStop=0
		                                INNER JOIN Aps_Bas_Unit u ON u.UnitID=pu.UnitID
                                        INNER JOIN Aps_Bas_Process abp ON task.taskprocessid=abp.ProcessID
                                        where task.BillStatus='2' and task.deleted=0  " + whereSQl + @"
                                        ORDER BY detail.sortnum";

                    // Every parameter is supplied even when its SQL fragment was not appended, so
                    // the conditional fragments can be combined freely.
                    var billDataList=dbContext.Query<GetBatchReportWorkTaskBillList_billDataList>(sql, new { loginid = model.loginid,
                        workorderbillid=model.workorderbillid, allocatedloginid = model.allocatedloginid, billstates = billstates, IsSysType = usersystype
                        , searchvalue= model.searchvalue }).ToList();

                    result.billdatalist = billDataList;
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", result);
            }
            catch (Exception err)
            {
                Logger.Error("指尖工厂接口：GetBatchReportWorkTaskBillList ,错误内容:" + err.Message);
                // The result object is returned even on failure; billdatalist is only filled on
                // success.
                return new ExecuteResult(ResCodeEnum.ERROR, err.Message, "", result);
            }
        }

        /// <summary>
        /// 工单追加物料
        /// </summary>
        /// <returns></returns>
        public ExecuteResult SubmitWorkOrderAddMaterial()
        {
            var model = JsonConvert.DeserializeObject<SubmitWorkOrderAddMaterialReqModel>(Param.ToString());

            SubmitWorkOrderAddMaterialResModel result = new SubmitWorkOrderAddMaterialResModel();
            // resultdata is created up front so the duplicate branch below can set its message.
            result.resultdata = new Dto.Input.Basic.Resultdata();
            try
            {
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(model.dbname)))
                {
                    // A material counts as a duplicate when the same product type already feeds
                    // the same process on this work order; COUNT is read back as a string and
                    // compared with "1".
                    string havePType = dbContext.QuerySingle<string>("select COUNT(1) from Aps_Bill_WorkOrderBomMaterials where BillID=@billid and PTypeID=@ptypeid and FeedProcessID=@feedprocessid", new { billid = model.workorderbillid, ptypeid = model.ptypeid  , feedprocessid = model.feedprocessid });
                    if (havePType == "1")
                    {
                        result.resultdata.resultmsg = "相同物料相同投料工序已存在；";
                        // A duplicate is rejected with the message both in the ExecuteResult and
                        // in resultdata.resultmsg.
                        return new ExecuteResult(ResCodeEnum.ERROR, "相同物料相同投料工序已存在；", "", result);
                    }
                    // The next sort number is the current maximum plus one; ISNULL makes the first
                    // material on a work order get 1.
                    int sortnum = dbContext.QuerySingle<int>("select ISNULL(MAX(SortNum),0)+1 from Aps_Bill_WorkOrderBomMaterials where  BillID=@billid ", new { billid = model.workorderbillid });
                    // CreateTime comes from the database server clock, and MaterialSource is fixed
                    // to 1 for rows added through this handler.
                    string sql = @"INSERT INTO dbo.Aps_Bill_WorkOrderBomMaterials(BillID,SortNum,PTypeID,FeedProcessID,GoodsNumber,ProduceDate,ValidDate,PerBaseQty,CreateTime,Comment,ErpItemID,MaterialSource)
                                        VALUES(@BillID, @SortNum, @PTypeID, @FeedProcessID, @GoodsNumber, @ProduceDate, @ValidDate, @PerBaseQty, GETDATE(), @Comment, @ErpItemID, 1)";

                    dbContext.Execute(sql, new
                    {
                        BillID = model.workorderbillid,
                        SortNum = sortnum,
                        PTypeID = model.ptypeid,
                        FeedProcessID = model.feedprocessid,
                        GoodsNumber = model.goodsnumber,
                        ProduceDate = model.producedate,
                        ValidDate = model.validdate,
                        PerBaseQty = model.perbaseqty,
                        Comment = model.comment,
                        ErpItemID = model.erpitemid
                    });
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "添加成功", "", result);

            }
            catch (Exception err)
            {
                // Unlike the other two handlers, failures here are returned without being logged.
                return new ExecuteResult(ResCodeEnum.ERROR, err.Message, "", result);
            }
        }
    }
}
