/*
 * Builds and runs one SQL Server batch that returns a filtered, paged list of task bills together
 * with the total number of matching rows. WebGetTaskBillList reads the request JSON, looks up the
 * caller's SysType, then builds a status filter, a shared WHERE tail and two optional INNER JOINs
 * as text and splices them into the batch. The batch fills temporary tables of comma-joined user
 * names per task, combines the ReportWorkScope 0 and ReportWorkScope 1 rows into one numbered
 * table, and returns a count result set followed by one page. Success and failure both return a
 * total string and a DataTable, so callers always get the same shape.
 */
using Carpa;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Data;



namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker
    {
        public ExecuteResult WebGetTaskBillList()
        {
            try
            {
                // The whole request is read from Param's string form; if Param is not valid JSON
                // for this model, the exception lands in the catch below and the caller gets ERROR
                // with total "0".
                GetTaskBillListModel data = JsonConvert.DeserializeObject<GetTaskBillListModel>(Param.ToString());

                // The context is opened for the database named in the request and is disposed when
                // this block ends, after the batch has run.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(data.ZTDBName))
                {
                    var sqlcuid = string.Empty;
                    var strWhere = string.Empty;
                    string StatusWhere = string.Empty;
                    // These defaults matter only when the batch yields no result sets: then the
                    // method still returns SUCCESS with total "0" and an empty table.
                    DataTable[] dtBillQty = new DataTable[3];
                    string total = "0";
                    DataTable dt = new DataTable();
                    //获取当前人员权限： 看所有人的权限
                    int isEmployeeauthority = db.QueryFirstOrDefault<int>(
                        @"SELECT SysType FROM dbo.Aps_Sys_User WHERE LoginID=@LoginID", new { data.LoginID });
                    // StatusWhere is kept apart from strWhere because the ReportWorkScope 0 part
                    // of the batch uses it only when DataState is not "DispenseData"; the
                    // ReportWorkScope 1 part always uses it. An unknown State value leaves it
                    // empty, so no status filter applies.
                    if (!string.IsNullOrEmpty(data.State))
                    {
                        if (data.State == "execu")  //执行中
                        {
                            StatusWhere = " AND ABTI.BillState = '1'";
                        }
                        else if (data.State == "noSstarted") //未开始
                        {
                            StatusWhere = " AND ABTI.BillState = '0'";
                        }
                        else if (data.State == "over") //已完工
                        {
                            StatusWhere = " AND ABTI.BillState = '9'";
                        }
                        else if (data.State == "dispense") //已分配人员
                        {
                            // dispen is the #WebDispenList temp table built in the batch; UserStr
                            // is NULL for a task when the LEFT JOIN finds no assigned user, which
                            // is what the two assignment states test.
                            StatusWhere = " AND  dispen.UserStr IS NOT NULL";
                        }
                        else if (data.State == "nodispense") //未分配人员
                        {
                            StatusWhere = " AND  dispen.UserStr IS  NULL";
                        }

                    }


                    // Each list filter is added only when the list has items, so an empty list
                    // means no filter on that column. A null list throws here and ends in the
                    // catch.
                    if (data.PtypeID.Count > 0)
                    {
                        strWhere += " AND p.PTypeID in @PtypeID";
                    }

                    if (data.ProcessID.Count > 0)
                    {
                        strWhere += " AND  ABP.ProcessID in @ProcessID ";
                    }

                    //先做数据范围查询方案 强连接到 查询主语句中
                    string scopeInner = "";
                    string distributedInner = "";
                    // scopeInner is spliced only into the ReportWorkScope 1 part of the batch.
                    // With TaskScope [5, 7], a task stays if any of those logins is in its report
                    // scope; GROUP BY BillID keeps the join from repeating a task row per matching
                    // login.
                    if (data.TaskScope.Count > 0)
                    {
                        scopeInner += " INNER JOIN (SELECT BillID FROM Aps_Bill_TaskReportWorkScope WHERE LoginID IN @TaskScope GROUP BY BillID) ScopeShow ON ScopeShow.BillID = ABTI.BillID";
                    }
                    else if (isEmployeeauthority == 0)
                    {
                        scopeInner += " INNER JOIN (SELECT BillID FROM Aps_Bill_TaskReportWorkScope WHERE LoginID = @LoginID GROUP BY BillID) ScopeShow ON ScopeShow.BillID = ABTI.BillID";
                    }
                    //有分配人员的情况下
                    if (data.DistributedID.Count > 0)
                    {
                        distributedInner += " INNER JOIN (SELECT BillID FROM Aps_Bill_TaskProducer WHERE LoginID IN @DistributedID GROUP BY BillID) DistributedShow ON DistributedShow.BillID = ABTI.BillID";
                    }
                    else if (data.DataState == "MyData")
                    {
                        distributedInner += " INNER JOIN (SELECT BillID FROM Aps_Bill_TaskProducer WHERE LoginID = @LoginID GROUP BY BillID) DistributedShow ON DistributedShow.BillID = ABTI.BillID";
                    }


                    if (data.CreateUserID.Count > 0)
                    {
                        strWhere += " AND ABTI.CreateLoginID IN @CreateUserID ";
                    }

                    if (data.UpdateUserID.Count > 0)
                    {
                        strWhere += " AND  ABTI.UpdateLoginID IN @UpdateUserID ";
                    }

                    if (data.Priority.Count > 0)   //优先级Priority
                    {
                        strWhere += " AND ABTI.BillPriority IN @Priority ";
                    }

                    // Text filters match substrings: the value is wrapped in '%' on the SQL side,
                    // so "A12" matches any bill code containing it. Empty or null strings add no
                    // filter.
                    if (!string.IsNullOrEmpty(data.WorkBillCode))
                    {
                        strWhere += " AND WorkHead.BillCode like '%' + @WorkBillCode + '%'";
                    }

                    if (!string.IsNullOrEmpty(data.WorkComment))
                    {
                        strWhere += " AND WorkHead.Comment like '%' + @WorkComment + '%'";
                    }

                    if (!string.IsNullOrEmpty(data.WorkBillState))
                    {
                        strWhere += " AND WorkHead.BillState = @WorkBillState";
                    }

                    if (!string.IsNullOrEmpty(data.ProcessCode))
                    {
                        strWhere += " AND ABP.ProcessCode LIKE '%' + @ProcessCode + '%'";
                    }



                    #region 数量判空

                    // A range applies only when Min is not negative and Max is not zero. For Min 0
                    // and Max 0 nothing is added; for Min 5 and Max 10 the clause becomes BETWEEN
                    // '5' AND '10', with the numbers written into the SQL text and not passed as
                    // parameters.
                    if (data.PlanBaseQtyMin >= 0 && data.PlanBaseQtyMax != 0)
                    {
                        strWhere += " AND ABTI.PlanBaseQty BETWEEN '" + data.PlanBaseQtyMin.ToString() + "' AND '" + data.PlanBaseQtyMax.ToString() + "'";
                    }

                    if (data.GoodsQtyMin >= 0 && data.GoodsQtyMax != 0)
                    {
                        strWhere += " AND ABTI.GoodBaseQty BETWEEN '" + data.GoodsQtyMin.ToString() + "' AND '" + data.GoodsQtyMax.ToString() + "'";
                    }

                    if (data.DefectsQtyMin >= 0 && data.DefectsQtyMax != 0)
                    {
                        strWhere += " AND ABTI.DefectsBaseQty BETWEEN '" + data.DefectsQtyMin.ToString() + "' AND '" + data.DefectsQtyMax.ToString() + "'";
                    }

                    #endregion

                    #region 委托单号的查询处理

                    // @BillNumberId is not a request field: the batch declares it and sets it from
                    // SourceBillID before the task query runs. If no order matches that code it
                    // stays NULL, and WorkHead.SourceBillID = NULL matches no row, so the page is
                    // empty.
                    if (!string.IsNullOrEmpty(data.SourceBillID))
                    {
                        strWhere += " AND WorkHead.SourceBillID = @BillNumberId";
                    }

                    #endregion  

                    #region 时间判空

                    // Each date filter needs both ends. The column is turned into text with style
                    // 120 (yyyy-mm-dd hh:mi:ss) and compared as strings, so a bound such as
                    // "2020-01-31" ends before any time on that day.
                    if (!string.IsNullOrEmpty(data.PlanBeginTimeBegin) && !string.IsNullOrEmpty(data.PlanBeginTimeEnd))
                    {
                        strWhere += " AND CONVERT(NVARCHAR(50),ABTI.PlanBeginTime,120)  BETWEEN @PlanBeginTimeBegin AND @PlanBeginTimeEnd ";
                    }

                    if (!string.IsNullOrEmpty(data.PlanEndTimeBegin) && !string.IsNullOrEmpty(data.PlanEndTimeEnd))
                    {
                        strWhere += " AND CONVERT(NVARCHAR(50), ABTI.PlanEndTime,120) BETWEEN @PlanEndTimeBegin AND @PlanEndTimeEnd ";
                    }

                    if (!string.IsNullOrEmpty(data.RealityBeginTimeBegin) && !string.IsNullOrEmpty(data.RealityBeginTimeEnd))
                    {
                        strWhere += " AND CONVERT(NVARCHAR(50),ABTI.RealityBeginTime,120)  BETWEEN @RealityBeginTimeBegin AND @RealityBeginTimeEnd ";
                    }

                    if (!string.IsNullOrEmpty(data.RealityEndTimeBegin) && !string.IsNullOrEmpty(data.RealityEndTimeEnd))
                    {
                        strWhere += " AND CONVERT(NVARCHAR(50),ABTI.RealityEndTime,120)  BETWEEN @RealityEndTimeBegin AND @RealityEndTimeEnd ";
                    }

                    if (!string.IsNullOrEmpty(data.CreateTimeBegin) && !string.IsNullOrEmpty(data.CreateEndTimeEnd))
                    {
                        strWhere += " AND CONVERT(NVARCHAR(50),ABTI.CreateTime,120)  BETWEEN @CreateTimeBegin AND @CreateEndTimeEnd ";
                    }

                    if (!string.IsNullOrEmpty(data.UpdateTimeBegin) && !string.IsNullOrEmpty(data.UpdateEndTimeEnd))
                    {
                        strWhere += " AND CONVERT(NVARCHAR(50),ABTI.UpdateTime,120)  BETWEEN @UpdateTimeBegin AND @UpdateEndTimeEnd ";
                    }

                    #endregion


                    //搜索功能
                    if (!string.IsNullOrEmpty(data.SearchValue))
                    {
                        if (data.SearchKey == "default")
                        {
                            // The "default" key matches the value against bill code, product name
                            // and standard, process name and code, and the work order comment; a
                            // row passes if any one of them contains it.
                            strWhere += " AND (WorkHead.BillCode like '%' + @SearchValue + '%' or  p.PTypeName like '%' + @SearchValue + '%' or p.Standard like '%' + @SearchValue + '%' or ABP.ProcessName like '%' + @SearchValue + '%' or ABP.ProcessCode like '%' + @SearchValue + '%' or WorkHead.Comment like '%' + @SearchValue + '%')";
                        }
                        else if (data.SearchKey == "workCode")
                        {
                            strWhere += " AND WorkHead.BillCode like '%' + @SearchValue + '%'";
                        }
                        else if (data.SearchKey == "ptype")
                        {
                            // The "ptype" key looks only at product columns, including ones that
                            // "default" skips, and leaves out the bill code and comment.
                            strWhere += " AND (p.PTypeName like '%' + @SearchValue + '%'  or  p.PTypeCode like '%' + @SearchValue + '%' or  p.Standard like '%' + @SearchValue + '%' or  p.Type like '%' + @SearchValue + '%' or  p.NamePy like '%' + @SearchValue + '%' or  p.Name like '%' + @SearchValue + '%' or  p.Area like '%' + @SearchValue + '%' )";
                        }
                        else if (data.SearchKey == "process")
                        {
                            strWhere += " AND (ABP.ProcessCode like '%' + @SearchValue + '%' or ABP.ProcessName like '%' + @SearchValue + '%' )";
                        }
                        else if (data.SearchKey == "comment")
                        {
                            strWhere += " AND WorkHead.Comment like '%' + @SearchValue + '%'";
                        }
                    }
                    #region 分配状态判断
                    // whereTableAllDlist holds the ReportWorkScope 0 half of the union. Every
                    // branch ends in UNION ALL, which is valid only because the ReportWorkScope 1
                    // SELECT always follows it in the batch. That SELECT must keep the same column
                    // list and order as the halves built here.
                    string whereTableAllDlist = "";
                    // With DataState "DispenseData", State decides assignment directly in this
                    // half and StatusWhere is not added here. So "execu", "noSstarted" or "over"
                    // narrow only the ReportWorkScope 1 half.
                    if (data.DataState == "DispenseData") //已经分配人员 不论 所有人 还是 多人 都 显示 的 就是 已分配指定人员的 班组
                    {
                        if (data.State == "dispense") //DataState 和状态搜索 同时查询 
                        {

                            // Keeps only ReportWorkScope 0 tasks that have at least one assigned
                            // user. scopeInner is left out here, so these tasks show up whatever
                            // the caller's SysType or TaskScope.
                            whereTableAllDlist += $@"-- 所有人列表 无论是当前BS登录人 还是 查询语句选的都可以查询到所有人  （分配的时候 查询  已经分配的数据）
                                                SELECT ABTI.SysID,ABTI.BillID as TaskID,ABTI.WorkOrderDetailID,WorkHead.BillCode ,p.PTypeID,p.PTypeCode,p.PTypeName,p.Standard,p.Type,p.Area,ABP.ProcessID,ABP.ProcessCode,ABP.ProcessName,CASE WHEN ABTI.ReportWorkScope = 0 THEN '所有人' ELSE Scope.UserStr  END ReportWorkScope,dispen.
                                                UserStr,SUM(Workbody.ReportWorkQtyRatio) ReportWorkQtyRatio,SUM(ABTI.PlanBaseQty) PlanBaseQty,SUM(ABTI.GoodBaseQty) GoodBaseQty,SUM(ABTI.DefectsBaseQty) DefectsBaseQty,ABTI.BillState,ABTI.BillPriority
                                                ,CONVERT(NVARCHAR(16),MAX(ABTI.PlanBeginTime),120)  PlanBeginTime,CONVERT(NVARCHAR(16),MAX(ABTI.PlanEndTime),120) PlanEndTime,CONVERT(NVARCHAR(16),CONVERT(NVARCHAR(16),MAX(ABTI.RealityBeginTime),120),120) RealityBeginTime,CONVERT(NVARCHAR(16),MAX(ABTI.RealityEndTime),120) RealityEndTime,CreateUs.UserName AS CreateUserName,CONVERT(NVARCHAR(50),MAX(ABTI.CreateTime),120) CreateTime,UpdateUs.UserName AS UpdateUserName,
                                                CONVERT(NVARCHAR(50),MAX(ABTI.UpdateTime),120) UpdateTime,WorkHead.Comment,REPLACE(PItem.FullName,'я','/') as ErpItemName,WorkHead.ProduceDate,WorkHead.GoodsNumber,WorkHead.ValidDate
                                                  FROM Aps_Bill_TaskIndex ABTI 
                                                INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = ABTI.ProductPTypeID
                                                INNER JOIN Aps_Bas_Process ABP ON ABTI.TaskProcessID = ABP.ProcessID
                                                LEFT JOIN #WebScopeList Scope ON Scope.BillID = ABTI.BillID
                                                LEFT JOIN #WebDispenList dispen ON dispen.BillID = ABTI.BillID
                                                INNER JOIN dbo.Aps_Bill_WorkOrderProcessBody Workbody ON Workbody.DetailID = ABTI.WorkOrderDetailID AND Workbody.BillID = ABTI.WorkOrderBillID
                                                INNER JOIN Aps_Bill_WorkOrderIndex WorkHead ON WorkHead.BillID = ABTI.WorkOrderBillID
                                                LEFT JOIN Bas_PType_Item PItem ON PItem.ItemID = WorkHead.ErpItemID
                                                LEFT JOIN Aps_Sys_User CreateUs ON CreateUs.LoginID = ABTI.CreateLoginID
                                                LEFT JOIN Aps_Sys_User UpdateUs ON UpdateUs.LoginID = ABTI.UpdateLoginID
                                                 {distributedInner}
                                                WHERE 1=1 AND ABTI.Deleted ='0' AND ABTI.ReportWorkScope ='0'  {strWhere}   AND  dispen.UserStr IS NOT  NULL
                                                GROUP BY ABTI.SysID,ABTI.BillID,ABTI.WorkOrderDetailID,WorkHead.BillCode ,p.PTypeID,p.PTypeCode,p.PTypeName,p.Standard,p.Type,p.Area,ABP.ProcessID,ABP.ProcessCode,ABP.ProcessName,ABTI.ReportWorkScope,Scope.UserStr ,dispen.UserStr,ABTI.BillState,ABTI.BillPriority,CreateUs.UserName,UpdateUs.UserName
                                                ,WorkHead.Comment,PItem.FullName,WorkHead.ProduceDate,WorkHead.GoodsNumber,WorkHead.ValidDate

                                                UNION ALL";
                        }
                        else if (data.State == "nodispense")
                        {
                            // Same query as the assigned case, but only keeps ReportWorkScope 0
                            // tasks with no row in #WebDispenList.
                            whereTableAllDlist += $@"
                                                
                                                -- 所有人列表 无论是当前BS登录人 还是 查询语句选的都可以查询到所有人 （查询 未经分配的数据）
                                                SELECT ABTI.SysID,ABTI.BillID as TaskID,ABTI.WorkOrderDetailID,WorkHead.BillCode ,p.PTypeID,p.PTypeCode,p.PTypeName,p.Standard,p.Type,p.Area,ABP.ProcessID,ABP.ProcessCode,ABP.ProcessName,CASE WHEN ABTI.ReportWorkScope = 0 THEN '所有人' ELSE Scope.UserStr  END ReportWorkScope,dispen.
                                                UserStr,SUM(Workbody.ReportWorkQtyRatio) ReportWorkQtyRatio,SUM(ABTI.PlanBaseQty) PlanBaseQty,SUM(ABTI.GoodBaseQty) GoodBaseQty,SUM(ABTI.DefectsBaseQty) DefectsBaseQty,ABTI.BillState,ABTI.BillPriority
                                                ,CONVERT(NVARCHAR(16),MAX(ABTI.PlanBeginTime),120)  PlanBeginTime,CONVERT(NVARCHAR(16),MAX(ABTI.PlanEndTime),120)  PlanEndTime,CONVERT(NVARCHAR(16),MAX(ABTI.RealityBeginTime),120) RealityBeginTime,CONVERT(NVARCHAR(16),MAX(ABTI.RealityEndTime),120) RealityEndTime,CreateUs.UserName AS CreateUserName,CONVERT(NVARCHAR(50),MAX(ABTI.CreateTime),120) CreateTime,UpdateUs.UserName AS UpdateUserName,
                                                CONVERT(NVARCHAR(50),MAX(ABTI.UpdateTime),120) UpdateTime,WorkHead.Comment ,REPLACE(PItem.FullName,'я','/') as ErpItemName,WorkHead.ProduceDate,WorkHead.GoodsNumber,WorkHead.ValidDate 
                                                  FROM Aps_Bill_TaskIndex ABTI 
                                                INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = ABTI.ProductPTypeID
                                                INNER JOIN Aps_Bas_Process ABP ON ABTI.TaskProcessID = ABP.ProcessID
                                                LEFT JOIN #WebScopeList Scope ON Scope.BillID = ABTI.BillID
                                                LEFT JOIN #WebDispenList dispen ON dispen.BillID = ABTI.BillID
                                                INNER JOIN dbo.Aps_Bill_WorkOrderProcessBody Workbody ON Workbody.DetailID = ABTI.WorkOrderDetailID AND Workbody.BillID = ABTI.WorkOrderBillID
                                                INNER JOIN Aps_Bill_WorkOrderIndex WorkHead ON WorkHead.BillID = ABTI.WorkOrderBillID
LEFT JOIN Bas_PType_Item PItem ON PItem.ItemID = WorkHead.ErpItemID
                                                LEFT JOIN Aps_Sys_User CreateUs ON CreateUs.LoginID = ABTI.CreateLoginID
                                                LEFT JOIN Aps_Sys_User UpdateUs ON UpdateUs.LoginID = ABTI.UpdateLoginID
                                                {distributedInner}
                                                WHERE 1=1 AND ABTI.Deleted ='0' AND ABTI.ReportWorkScope ='0'  {strWhere}  AND  dispen.UserStr IS  NULL
                                                GROUP BY ABTI.SysID,ABTI.BillID,ABTI.WorkOrderDetailID,WorkHead.BillCode ,p.PTypeID,p.PTypeCode,p.PTypeName,p.Standard,p.Type,p.Area,ABP.ProcessID,ABP.ProcessCode,ABP.ProcessName,ABTI.ReportWorkScope,Scope.UserStr ,dispen.UserStr,ABTI.BillState,ABTI.BillPriority,CreateUs.UserName,UpdateUs.UserName
                                                ,WorkHead.Comment,PItem.FullName,WorkHead.ProduceDate,WorkHead.GoodsNumber,WorkHead.ValidDate

                                                UNION ALL";

                        }
                        else
                        {
                            // Any other State under "DispenseData" keeps both assigned and
                            // unassigned ReportWorkScope 0 tasks, with no status filter.
                            whereTableAllDlist += $@"-- 查询权限 等于所有人的数据 并且 包含 (已分配 和 未分配)的数据
                                                SELECT ABTI.SysID,ABTI.BillID as TaskID,ABTI.WorkOrderDetailID,WorkHead.BillCode ,p.PTypeID,p.PTypeCode,p.PTypeName,p.Standard,p.Type,p.Area,ABP.ProcessID,ABP.ProcessCode,ABP.ProcessName,CASE WHEN ABTI.ReportWorkScope = 0 THEN '所有人' ELSE Scope.UserStr  END ReportWorkScope,dispen.
                                                UserStr,SUM(Workbody.ReportWorkQtyRatio) ReportWorkQtyRatio,SUM(ABTI.PlanBaseQty) PlanBaseQty,SUM(ABTI.GoodBaseQty) GoodBaseQty,SUM(ABTI.DefectsBaseQty) DefectsBaseQty,ABTI.BillState,ABTI.BillPriority
                                                ,CONVERT(NVARCHAR(16),MAX(ABTI.PlanBeginTime),120)  PlanBeginTime,CONVERT(NVARCHAR(16),MAX(ABTI.PlanEndTime),120) PlanEndTime,CONVERT(NVARCHAR(16),CONVERT(NVARCHAR(16),MAX(ABTI.RealityBeginTime),120),120) RealityBeginTime,CONVERT(NVARCHAR(16),MAX(ABTI.RealityEndTime),120) RealityEndTime,CreateUs.UserName AS CreateUserName,CONVERT(NVARCHAR(50),MAX(ABTI.CreateTime),120) CreateTime,UpdateUs.UserName AS UpdateUserName,
                                                CONVERT(NVARCHAR(50),MAX(ABTI.UpdateTime),120) UpdateTime,WorkHead.Comment ,REPLACE(PItem.FullName,'я','/') as ErpItemName,WorkHead.ProduceDate,WorkHead.GoodsNumber,WorkHead.ValidDate
                                                  FROM Aps_Bill_TaskIndex ABTI 
                                                INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = ABTI.ProductPTypeID
                                                INNER JOIN Aps_Bas_Process ABP ON ABTI.TaskProcessID = ABP.ProcessID
                                                LEFT JOIN #WebScopeList Scope ON Scope.BillID = ABTI.BillID
                                                LEFT JOIN #WebDispenList dispen ON dispen.BillID = ABTI.BillID
                                                INNER JOIN dbo.Aps_Bill_WorkOrderProcessBody Workbody ON Workbody.DetailID = ABTI.WorkOrderDetailID AND Workbody.BillID = ABTI.WorkOrderBillID
                                                INNER JOIN Aps_Bill_WorkOrderIndex WorkHead ON WorkHead.BillID = ABTI.WorkOrderBillID
LEFT JOIN Bas_PType_Item PItem ON PItem.ItemID = WorkHead.ErpItemID
                                                LEFT JOIN Aps_Sys_User CreateUs ON CreateUs.LoginID = ABTI.CreateLoginID
                                                LEFT JOIN Aps_Sys_User UpdateUs ON UpdateUs.LoginID = ABTI.UpdateLoginID
                                                {distributedInner}
                                                WHERE 1=1 AND ABTI.Deleted ='0' AND ABTI.ReportWorkScope ='0'  {strWhere}
                                                GROUP BY ABTI.SysID,ABTI.BillID,ABTI.WorkOrderDetailID,WorkHead.BillCode ,p.PTypeID,p.PTypeCode,p.PTypeName,p.Standard,p.Type,p.Area,ABP.ProcessID,ABP.ProcessCode,ABP.ProcessName,ABTI.ReportWorkScope,Scope.UserStr ,dispen.UserStr,ABTI.BillState,ABTI.BillPriority,CreateUs.UserName,UpdateUs.UserName
                                                ,WorkHead.Comment,PItem.FullName,WorkHead.ProduceDate,WorkHead.GoodsNumber,WorkHead.ValidDate
                                                UNION ALL";

                        }
                    }
                    else
                    {
                        // Outside "DispenseData" this half takes the shared filters plus
                        // StatusWhere, so the state filter applies to both halves.
                        // distributedInner is still applied, so "MyData" limits these tasks to the
                        // caller's assignments.
                        whereTableAllDlist += $@"-- 所有人列表 无论是当前BS登录人 还是 查询语句选的都可以查询到所有人  即使是所有人权限   也要授分配给当前人控制
                                                SELECT ABTI.SysID,ABTI.BillID as TaskID,ABTI.WorkOrderDetailID,WorkHead.BillCode ,p.PTypeID,p.PTypeCode,p.PTypeName,p.Standard,p.Type,p.Area,ABP.ProcessID,ABP.ProcessCode,ABP.ProcessName,CASE WHEN ABTI.ReportWorkScope = 0 THEN '所有人' ELSE Scope.UserStr  END ReportWorkScope,dispen.
                                                UserStr,SUM(Workbody.ReportWorkQtyRatio) ReportWorkQtyRatio,SUM(ABTI.PlanBaseQty) PlanBaseQty,SUM(ABTI.GoodBaseQty) GoodBaseQty,SUM(ABTI.DefectsBaseQty) DefectsBaseQty,ABTI.BillState,ABTI.BillPriority
                                                ,CONVERT(NVARCHAR(16),MAX(ABTI.PlanBeginTime),120)  PlanBeginTime,CONVERT(NVARCHAR(16),MAX(ABTI.PlanEndTime),120)  PlanEndTime,CONVERT(NVARCHAR(16),MAX(ABTI.RealityBeginTime),120) RealityBeginTime,CONVERT(NVARCHAR(16),MAX(ABTI.RealityEndTime),120) RealityEndTime,CreateUs.UserName AS CreateUserName,CONVERT(NVARCHAR(50),MAX(ABTI.CreateTime),120) CreateTime,UpdateUs.UserName AS UpdateUserName,
                                                CONVERT(NVARCHAR(50),MAX(ABTI.UpdateTime),120) UpdateTime,WorkHead.Comment  ,REPLACE(PItem.FullName,'я','/') as  ErpItemName,WorkHead.ProduceDate,WorkHead.GoodsNumber,WorkHead.ValidDate
                                                  FROM Aps_Bill_TaskIndex ABTI 
                                                INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = ABTI.ProductPTypeID
                                                INNER JOIN Aps_Bas_Process ABP ON ABTI.TaskProcessID = ABP.ProcessID
                                                LEFT JOIN #WebScopeList Scope ON Scope.BillID = ABTI.BillID
                                                LEFT JOIN #WebDispenList dispen ON dispen.BillID = ABTI.BillID
                                                INNER JOIN dbo.Aps_Bill_WorkOrderProcessBody Workbody ON Workbody.DetailID = ABTI.WorkOrderDetailID AND Workbody.BillID = ABTI.WorkOrderBillID
                                                INNER JOIN Aps_Bill_WorkOrderIndex WorkHead ON WorkHead.BillID = ABTI.WorkOrderBillID
LEFT JOIN Bas_PType_Item PItem ON PItem.ItemID = WorkHead.ErpItemID
                                                LEFT JOIN Aps_Sys_User CreateUs ON CreateUs.LoginID = ABTI.CreateLoginID
                                                LEFT JOIN Aps_Sys_User UpdateUs ON UpdateUs.LoginID = ABTI.UpdateLoginID
                                                {distributedInner}
                                                WHERE 1=1 AND ABTI.Deleted ='0' AND ABTI.ReportWorkScope ='0'  {strWhere}{StatusWhere}  
                                                GROUP BY ABTI.SysID,ABTI.BillID,ABTI.WorkOrderDetailID,WorkHead.BillCode ,p.PTypeID,p.PTypeCode,p.PTypeName,p.Standard,p.Type,p.Area,ABP.ProcessID,ABP.ProcessCode,ABP.ProcessName,ABTI.ReportWorkScope,Scope.UserStr ,dispen.UserStr,ABTI.BillState,ABTI.BillPriority,CreateUs.UserName,UpdateUs.UserName
                                                ,WorkHead.Comment,PItem.FullName,WorkHead.ProduceDate,WorkHead.GoodsNumber,WorkHead.ValidDate

                                                UNION ALL 
                                                ";
                    }

                    #endregion


                    // Steps run in order: set @BillNumberId from sales or self-made order codes;
                    // build #WebDispenList and #WebScopeList, where STUFF(..., 1, 1, '') drops the
                    // leading comma of the FOR XML PATH list, giving ",Ann,Bo" becoming "Ann,Bo";
                    // fill #WebTaskList numbered by SysID descending; select the count; select one
                    // page; drop the temp tables. The temp tables must exist before the task query
                    // joins them. For Page 2 and PageSize 20 the page is RowIndex 21 to 40; Page 0
                    // gives a range that matches no rows.
                    sqlcuid = $@"--获取 管家婆ID
DECLARE @BillNumberId BIGINT;
SELECT @BillNumberId = ErpBill.BillNumberId FROM (
SELECT BillNumberId,'SaleOrder' AS  Billtype,Billcode FROM dbo.Bill_OrderIndex 
UNION ALL
SELECT BillNumberId,'ManufactureTaskBill' AS  Billtype,Billcode FROM dbo.Bill_SelfMadeOrderIndex
)ErpBill WHERE ErpBill.Billcode=@SourceBillID;
--分配人员列表
SELECT t1.BillID, STUFF((SELECT ',' + t2.UserName FROM (SELECT us.UserName,Tasku.BillID FROM Aps_Bill_TaskProducer Tasku  INNER JOIN dbo.Aps_Sys_User us ON Tasku.LoginID = us.LoginID) t2 WHERE t2.BillID = t1.BillID FOR XML PATH('')), 
1, 1, '') AS UserStr INTO #WebDispenList  FROM (SELECT us.LoginID,Tasku.BillID FROM Aps_Bill_TaskProducer Tasku  INNER JOIN dbo.Aps_Sys_User us ON Tasku.LoginID = us.LoginID WHERE  1=1) t1 GROUP BY BillID;
--报工权限数据
SELECT t1.BillID, STUFF((SELECT ',' + t2.UserName FROM (SELECT us.UserName,Tasku.BillID FROM Aps_Bill_TaskReportWorkScope Tasku  INNER JOIN dbo.Aps_Sys_User us ON Tasku.LoginID = us.LoginID) t2 WHERE t2.BillID = t1.BillID FOR XML PATH('')), 
1, 1, '') AS UserStr INTO #WebScopeList  FROM (SELECT us.LoginID,Tasku.BillID FROM Aps_Bill_TaskReportWorkScope Tasku  INNER JOIN dbo.Aps_Sys_User us ON Tasku.LoginID = us.LoginID WHERE 1=1) t1 GROUP BY BillID;

-- 所有人列表 无论是当前BS登录人 还是 查询语句选的都可以查询到所有人
SELECT ROW_NUMBER() OVER(ORDER BY T.SysID DESC) AS RowIndex, T.* INTO #WebTaskList FROM  (
{whereTableAllDlist}
-- 当前包含登录BS人 任务列表
SELECT ABTI.SysID,ABTI.BillID as TaskID,ABTI.WorkOrderDetailID,WorkHead.BillCode ,p.PTypeID,p.PTypeCode,p.PTypeName,p.Standard,p.Type,p.Area,ABP.ProcessID,ABP.ProcessCode,ABP.ProcessName,CASE WHEN ABTI.ReportWorkScope = 0 THEN '所有人' ELSE Scope.UserStr  END ReportWorkScope,dispen.
UserStr,SUM(Workbody.ReportWorkQtyRatio) ReportWorkQtyRatio,SUM(ABTI.PlanBaseQty) PlanBaseQty,SUM(ABTI.GoodBaseQty) GoodBaseQty,SUM(ABTI.DefectsBaseQty) DefectsBaseQty,ABTI.BillState,ABTI.BillPriority
,CONVERT(NVARCHAR(16),MAX(ABTI.PlanBeginTime),120)  PlanBeginTime,CONVERT(NVARCHAR(16),MAX(ABTI.PlanEndTime),120) PlanEndTime,CONVERT(NVARCHAR(16),CONVERT(NVARCHAR(16),MAX(ABTI.RealityBeginTime),120),120) RealityBeginTime,CONVERT(NVARCHAR(16),MAX(ABTI.RealityEndTime),120) RealityEndTime,CreateUs.UserName AS CreateUserName,CONVERT(NVARCHAR(50),MAX(ABTI.CreateTime),120) CreateTime,UpdateUs.UserName AS UpdateUserName,
CONVERT(NVARCHAR(50),MAX(ABTI.UpdateTime),120) UpdateTime,WorkHead.Comment  ,REPLACE(PItem.FullName,'я','/') as ErpItemName,WorkHead.ProduceDate,WorkHead.GoodsNumber,WorkHead.ValidDate
  FROM Aps_Bill_TaskIndex ABTI 
INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = ABTI.ProductPTypeID
INNER JOIN Aps_Bas_Process ABP ON ABTI.TaskProcessID = ABP.ProcessID
LEFT JOIN #WebScopeList Scope ON Scope.BillID = ABTI.BillID
LEFT JOIN #WebDispenList dispen ON dispen.BillID = ABTI.BillID
INNER JOIN dbo.Aps_Bill_WorkOrderProcessBody Workbody ON Workbody.DetailID = ABTI.WorkOrderDetailID AND Workbody.BillID = ABTI.WorkOrderBillID
INNER JOIN Aps_Bill_WorkOrderIndex WorkHead ON WorkHead.BillID = ABTI.WorkOrderBillID
LEFT JOIN Bas_PType_Item PItem ON PItem.ItemID = WorkHead.ErpItemID
LEFT JOIN Aps_Sys_User CreateUs ON CreateUs.LoginID = ABTI.CreateLoginID
LEFT JOIN Aps_Sys_User UpdateUs ON UpdateUs.LoginID = ABTI.UpdateLoginID
{scopeInner}
{distributedInner}
WHERE 1=1 AND ABTI.Deleted ='0' AND ABTI.ReportWorkScope ='1' {strWhere}{StatusWhere}   
GROUP BY ABTI.SysID,ABTI.BillID,ABTI.WorkOrderDetailID,WorkHead.BillCode ,p.PTypeID,p.PTypeCode,p.PTypeName,p.Standard,p.Type,p.Area,ABP.ProcessID,ABP.ProcessCode,ABP.ProcessName,ABTI.ReportWorkScope,Scope.UserStr ,dispen.UserStr,ABTI.BillState,ABTI.BillPriority,CreateUs.UserName,UpdateUs.UserName
,WorkHead.Comment,PItem.FullName,WorkHead.ProduceDate,WorkHead.GoodsNumber,WorkHead.ValidDate
) T
SELECT COUNT(*) total FROM #WebTaskList 
SELECT * FROM #WebTaskList WHERE 1=1 AND  RowIndex  BETWEEN {((data.Page - 1) * data.PageSize + 1).ToString()} AND {(data.Page * data.PageSize).ToString()};
DROP TABLE #WebDispenList,#WebTaskList,#WebScopeList";
                    // These properties supply every @name in the batch. The quantity bounds and
                    // page numbers are absent because they are written into the text, and
                    // @BillNumberId is set inside the batch.
                    var sqlParam = new
                    {
                        data.LoginID,
                        data.PtypeID,
                        data.ProcessID,
                        data.TaskScope,
                        data.DistributedID,
                        data.CreateUserID,
                        data.UpdateUserID,
                        data.Priority,
                        data.WorkBillCode,
                        data.WorkComment,
                        data.WorkBillState,
                        data.ProcessCode,
                        data.SourceBillID,
                        data.PlanBeginTimeBegin,
                        data.PlanBeginTimeEnd,
                        data.PlanEndTimeBegin,
                        data.PlanEndTimeEnd,
                        data.RealityBeginTimeBegin,
                        data.RealityBeginTimeEnd,
                        data.RealityEndTimeBegin,
                        data.RealityEndTimeEnd,
                        data.CreateTimeBegin,
                        data.CreateEndTimeEnd,
                        data.UpdateTimeBegin,
                        data.UpdateEndTimeEnd,
                        data.SearchValue
                    };
                    // The count SELECT comes before the page SELECT in the batch, so result set 0
                    // holds the total and result set 1 holds the rows.
                    dtBillQty = db.ExecuteProcedureEx(sqlcuid, sqlParam, null, null, CommandType.Text, true);
                    if (dtBillQty.Length > 0)
                    {
                        // The total is read as a string from the single row of the count set and
                        // is returned as it is, not parsed.
                        total = dtBillQty[0].Rows[0]["total"].ToString();
                        dt = dtBillQty[1];
                    }
                    // The anonymous object's properties are named total and dt, which is the shape
                    // callers receive on both success and error.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { total, dt });
                }
            }
            catch (Exception e)
            {
                // The error result keeps the same total/dt shape as success, with "0" and an empty
                // table, so callers can read both fields without checking the result code first.
                var total = "0";
                var dt = new DataTable();
                // The full exception text, including the stack trace, goes only to the log; the
                // returned messages are empty strings.
                Logger.Error(e.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { total, dt });
            }
        }
    }
}
