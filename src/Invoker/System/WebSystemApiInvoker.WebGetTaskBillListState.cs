/*
 * Counts task bills in each state for a filtered web task list. WebGetTaskBillListState reads the
 * request from Param and opens the database named by ZTDBName. It then builds SQL fragments for
 * each filter the request sets. List filters go through AddInParameters, which adds one numbered
 * parameter per value to the shared sqlParams dictionary and returns the matching placeholder
 * list. The fragments are spliced into one T-SQL batch that fills temporary tables, returns one
 * row of five counts and drops the tables. Any exception is logged and answered with an error
 * result that carries an empty table.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.Web;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// WEB - 任务状态
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetTaskBillListState()
        {
            // Every failure below lands in the catch, including a bad Param, an unknown database
            // or a SQL error. In each case the caller gets a default payload instead of an
            // exception.
            try
            {
                //将Json字符串写入类
                GetTaskBillListModel JSON = JsonConvert.DeserializeObject<GetTaskBillListModel>(Param.ToString());
                // The context is disposed when the block ends, whether the method returns normally
                // or throws.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(JSON.ZTDBName))
                {
                    // 查询当前BS登录人的用户类型(SysType)
                    var execuSql = "SELECT SysType FROM dbo.Aps_Sys_User WHERE LoginID=@LoginID"; 
                    // The login's SysType is read once. It only decides, further down, whether
                    // tasks with report scope are limited to the current login when no TaskScope
                    // filter is given.
                    int  LoginUserType = db.QueryFirstOrDefault<int>(execuSql, new { LoginID = JSON.LoginID ?? "" });

                    ///BS 批量查询Sql   
                    string strERP = "";//输出参数
                    // Collects the " AND ..." conditions that apply to both halves of the final
                    // UNION ALL. Each fragment starts with AND so it can be appended straight
                    // after the fixed WHERE clause.
                    string BStrustsql = "";//BS查询语句
                    // Holds at most one state condition, chosen from JSON.State. It is left out of
                    // the first UNION half when DataState is DispenseData.
                    string DispenState = ""; //是否已经分配
                    // Holds an INNER JOIN that is spliced only into the second UNION half, the
                    // rows with ReportWorkScope = '1'.
                    string TaskScopesql = ""; //任务权限人
                    // Holds an INNER JOIN that is spliced into both UNION halves.
                    string DistributedTypesql = ""; //任务分配人

                    // This placeholder array is replaced by the array that ExecuteProcedureEx
                    // returns.
                    DataTable[] ret = new DataTable[3];
                    // An empty table is returned as Data if the batch yields no result set.
                    DataTable sqlresult = new DataTable();

                    //SQL参数
                    var sqlParams = new Dictionary<string, object>();
                    // Always set, even when empty, because the scope and producer joins built
                    // below can refer to @LoginID.
                    sqlParams["LoginID"] = JSON.LoginID ?? "";
                    // Always set, because the batch always resolves @BillNumberId from
                    // @SourceBillID, even when no source-bill filter is applied.
                    sqlParams["SourceBillID"] = JSON.SourceBillID ?? "";



                    /// <summary>
                    /// 任务状态
                    /// </summary>
                    if (!string.IsNullOrEmpty(JSON.State)) 
                    {

                        // The checks are independent ifs compared against distinct enum names. A
                        // State that matches none of them leaves DispenState empty, so no state
                        // condition is applied.
                        if (JSON.State == TaskBillListState.execu.ToString())
                        {
                            // The enum names map to BillState codes here: execu to '1', noSstarted
                            // to '0' and over to '9'. The final counting query uses the same
                            // codes.
                            DispenState = " AND ABTI.BillState = '1'";
                        }
                        if (JSON.State == TaskBillListState.noSstarted.ToString())
                        {
                            DispenState = " AND ABTI.BillState = '0'";
                        }
                        if (JSON.State == TaskBillListState.over.ToString())
                        {
                            DispenState = " AND ABTI.BillState = '9'";
                        }
                        if (JSON.State == TaskBillListState.dispense.ToString())
                        {
                            // dispen is the alias of #WebDispenList. A non-null UserStr means the
                            // bill has at least one producer row that joins to a user.
                            DispenState = " AND  dispen.UserStr IS NOT NULL";
                        }
                        if (JSON.State == TaskBillListState.nodispense.ToString())
                        {
                            // A bill with no producer rows gets no #WebDispenList row, so the LEFT
                            // JOIN leaves UserStr NULL.
                            DispenState = " AND  dispen.UserStr IS  NULL";

                        }

                    }

                    //物料前端传入数组
                    if (JSON.PtypeID.Count > 0)
                    {
                        // For example, PtypeID ["A","B"] adds PtypeID0 = A and PtypeID1 = B, and
                        // returns "@PtypeID0,@PtypeID1" for the IN list.
                        string PtypeString = AddInParameters(sqlParams, "PtypeID", JSON.PtypeID);
                        BStrustsql += " AND p.PTypeID in (" + PtypeString + ")";
                    }

                    //任务工序
                    if (JSON.ProcessID.Count > 0)
                    {


                        // A prefix different from every other call keeps the numbered parameter
                        // names from colliding in the shared dictionary.
                        string ProcessIDString = AddInParameters(sqlParams, "ProcessID", JSON.ProcessID);

                        BStrustsql += " AND  ABP.ProcessID in(" + ProcessIDString + ") ";

                    }



                    /// <summary>
                    ///  日期：2024/6/17 - 人员过滤器:【权限 OR 分配信息  有条件时查询当前选择条件人】
                    /// </summary>


                    if (JSON.TaskScope.Count > 0)
                    {
                        // Each selected login ID becomes its own parameter, in the same way as the
                        // other list filters.
                        string TaskScopeStr = AddInParameters(sqlParams, "TaskScope", JSON.TaskScope);
                        // The GROUP BY BillID yields one row per bill, so the INNER JOIN filters
                        // tasks without multiplying them when several selected logins share a
                        // bill.
                        TaskScopesql += @" INNER JOIN (SELECT BillID FROM Aps_Bill_TaskReportWorkScope WHERE LoginID IN (" + TaskScopeStr + ") GROUP BY BillID) ScopeShow ON ScopeShow.BillID = ABTI.BillID";
                    }
                    else
                    {
                        // With no explicit TaskScope and a SysType of 0, tasks with report scope
                        // are limited to bills that have a scope row for the current login. Any
                        // other SysType leaves them unrestricted.
                        if (LoginUserType == 0)
                        {
                            // The join uses @LoginID, which was always added to sqlParams above.
                            TaskScopesql += @" INNER JOIN (SELECT BillID FROM Aps_Bill_TaskReportWorkScope WHERE LoginID = @LoginID GROUP BY BillID) ScopeShow ON ScopeShow.BillID = ABTI.BillID";
                        }
                    }


                    // An explicit DistributedID list takes precedence over DataState. MyData only
                    // applies when the list is empty.
                    if (JSON.DistributedID.Count > 0)
                    {
                        string DistributedTypeidStr = AddInParameters(sqlParams, "DistributedID", JSON.DistributedID);
                        // The GROUP BY BillID gives one row per bill, so each task appears once
                        // however many of the chosen producers it has.
                        DistributedTypesql += @" INNER JOIN (SELECT BillID FROM Aps_Bill_TaskProducer WHERE LoginID IN (" + DistributedTypeidStr + ") GROUP BY BillID) DistributedShow ON DistributedShow.BillID = ABTI.BillID";
                    }
                    else
                    {
                        if (JSON.DataState == TaskDataState.MyData.ToString())
                        {
                            // MyData keeps only bills where the current login is recorded as a
                            // producer.
                            DistributedTypesql += @" INNER JOIN (SELECT BillID FROM Aps_Bill_TaskProducer WHERE LoginID = @LoginID GROUP BY BillID) DistributedShow ON DistributedShow.BillID = ABTI.BillID";
                        }
                    }




                    //日期：2024/6/17 - 创建人ID
                    if (JSON.CreateUserID.Count > 0)
                    {
                        // The matching is against the task's CreateLoginID, not a user name.
                        string CreateUserIDStr = AddInParameters(sqlParams, "CreateUserID", JSON.CreateUserID);

                        BStrustsql += " AND ABTI.CreateLoginID IN (" + CreateUserIDStr + ") ";
                    }

                    //日期：2024/6/17 - 修改人ID
                    if (JSON.UpdateUserID.Count > 0)
                    {
                        // The fragment has no leading space, so the SQL relies on the previous
                        // fragment ending in a space or on this being the first fragment after the
                        // WHERE clause.
                        string UpdateUserIDStr = AddInParameters(sqlParams, "UpdateUserID", JSON.UpdateUserID);
                        BStrustsql += @"AND  ABTI.UpdateLoginID IN (" + UpdateUserIDStr + ") ";
                    }


                    //日期：2024/6/17 - 任务优先级
                    if (JSON.Priority.Count > 0)
                    {
                        // Priorities are passed as string parameters and compared against
                        // BillPriority.
                        string PriorityString = AddInParameters(sqlParams, "Priority", JSON.Priority);


                        BStrustsql += " AND ABTI.BillPriority IN (" + PriorityString + ") ";

                    }

                    //日期：2024/6/17 - 工单号
                    if (!string.IsNullOrEmpty(JSON.WorkBillCode))
                    {
                        // The value is bound as a parameter. The wildcards are added in SQL, so
                        // this is a contains match on the work order's bill code.
                        sqlParams["WorkBillCode"] = JSON.WorkBillCode;
                        BStrustsql += " AND WorkHead.BillCode like '%' + @WorkBillCode + '%'";
                    }

                    //日期：2024/6/17 - 订单备注
                    if (!string.IsNullOrEmpty(JSON.WorkComment))
                    {
                        // This is a contains match on the work order comment.
                        sqlParams["WorkComment"] = JSON.WorkComment;
                        BStrustsql += " AND WorkHead.Comment like '%' + @WorkComment + '%'";
                    }
                    //日期：2024/6/17 - 工单状态
                    if (!string.IsNullOrEmpty(JSON.WorkBillState))
                    {
                        // This is an exact match on the work order header state, unlike the task
                        // state handled by DispenState.
                        sqlParams["WorkBillState"] = JSON.WorkBillState;
                        BStrustsql += " AND WorkHead.BillState = @WorkBillState";
                    }

                    //日期：2024/6/17 - 工序编码
                    if (!string.IsNullOrEmpty(JSON.ProcessCode))
                    {
                        // This is a contains match on the process code of the task's process.
                        sqlParams["ProcessCode"] = JSON.ProcessCode;
                        BStrustsql += " AND ABP.ProcessCode LIKE '%' + @ProcessCode + '%'";
                    }


                    //日期：2024/6/17 - 计划数量 ，数量从新修改2024年6月24日  07:02:40
                    if (JSON.PlanBaseQtyMin >= 0 && JSON.PlanBaseQtyMax != 0)
                    {
                        // The filter is on only when Min >= 0 and Max != 0, so a Max of 0 turns it
                        // off. For example, Min 5 and Max 20 append "BETWEEN '5' AND '20'". The
                        // numbers are written into the SQL as quoted literals, not parameters.
                        BStrustsql += " AND ABTI.PlanBaseQty BETWEEN '" + JSON.PlanBaseQtyMin.ToString() + "' AND '" + JSON.PlanBaseQtyMax.ToString() + "'";
                    }
                    //日期：2024/6/17 - 完工数量
                    if (JSON.GoodsQtyMin >= 0 && JSON.GoodsQtyMax != 0)
                    {
                        // The same on and off rule applies here, checked against GoodBaseQty.
                        BStrustsql += " AND ABTI.GoodBaseQty BETWEEN '" + JSON.GoodsQtyMin.ToString() + "' AND '" + JSON.GoodsQtyMax.ToString() + "'";
                    }
                    //日期：2024/6/17 - 不良品数量
                    if (JSON.DefectsQtyMin >= 0 && JSON.DefectsQtyMax != 0)
                    {
                        // The same on and off rule applies here, checked against DefectsBaseQty.
                        BStrustsql += " AND ABTI.DefectsBaseQty BETWEEN '" + JSON.DefectsQtyMin.ToString() + "' AND '" + JSON.DefectsQtyMax.ToString() + "'";
                    }

                    //日期：2024/6/17 - 来源单据 【源工单号 - 订单编号】
                    //先获取BillnumberID，查询 Bill_OrderIndex，Bill_SelfMadeOrderIndex 
                    // SaleOrder    ManufactureTaskBill
                    if (!string.IsNullOrEmpty(JSON.SourceBillID))
                    {
                        // @BillNumberId is declared at the top of the batch and set from the
                        // sale-order and self-made-order tables by matching Billcode to
                        // @SourceBillID. If no bill code matches, the variable stays NULL and the
                        // equality keeps no rows.
                        BStrustsql += @" AND WorkHead.SourceBillID = @BillNumberId";
                    }

                    //日期：2024/6/17 - 开始时间计划(预计)
                    if (!string.IsNullOrEmpty(JSON.PlanBeginTimeBegin) && !string.IsNullOrEmpty(JSON.PlanBeginTimeEnd))
                    {
                        // Both ends must be present or the range is skipped.
                        sqlParams["PlanBeginTimeBegin"] = JSON.PlanBeginTimeBegin;
                        sqlParams["PlanBeginTimeEnd"] = JSON.PlanBeginTimeEnd;
                        // Style 120 turns the datetime into 'yyyy-mm-dd hh:mi:ss' text, so BETWEEN
                        // compares strings. The bounds must use the same layout for the order to
                        // match time order.
                        BStrustsql += " AND CONVERT(NVARCHAR(50),ABTI.PlanBeginTime,120)  BETWEEN @PlanBeginTimeBegin AND @PlanBeginTimeEnd ";
                    }
                    //日期：2024/6/17 - 结束时间计划(预计)
                    if (!string.IsNullOrEmpty(JSON.PlanEndTimeBegin) && !string.IsNullOrEmpty(JSON.PlanEndTimeEnd))
                    {
                        // The same both-ends and text-comparison rules apply as for the planned
                        // begin time.
                        sqlParams["PlanEndTimeBegin"] = JSON.PlanEndTimeBegin;
                        sqlParams["PlanEndTimeEnd"] = JSON.PlanEndTimeEnd;
                        // As above, this compares style-120 text of PlanEndTime.
                        BStrustsql += " AND CONVERT(NVARCHAR(50), ABTI.PlanEndTime,120) BETWEEN @PlanEndTimeBegin AND @PlanEndTimeEnd ";
                    }
                    //日期：2024/6/17 - 实际开始时间
                    if (!string.IsNullOrEmpty(JSON.RealityBeginTimeBegin) && !string.IsNullOrEmpty(JSON.RealityBeginTimeEnd))
                    {
                        // The range is skipped unless both bounds are non-empty.
                        sqlParams["RealityBeginTimeBegin"] = JSON.RealityBeginTimeBegin;
                        sqlParams["RealityBeginTimeEnd"] = JSON.RealityBeginTimeEnd;
                        // This compares style-120 text of RealityBeginTime.
                        BStrustsql += " AND CONVERT(NVARCHAR(50),ABTI.RealityBeginTime,120)  BETWEEN @RealityBeginTimeBegin AND @RealityBeginTimeEnd ";
                    }
                    //日期：2024/6/17 - 实际完工时间
                    if (!string.IsNullOrEmpty(JSON.RealityEndTimeBegin) && !string.IsNullOrEmpty(JSON.RealityEndTimeEnd))
                    {
                        // The range is skipped unless both bounds are non-empty.
                        sqlParams["RealityEndTimeBegin"] = JSON.RealityEndTimeBegin;
                        sqlParams["RealityEndTimeEnd"] = JSON.RealityEndTimeEnd;
                        // This compares style-120 text of RealityEndTime.
                        BStrustsql += " AND CONVERT(NVARCHAR(50),ABTI.RealityEndTime,120)  BETWEEN @RealityEndTimeBegin AND @RealityEndTimeEnd ";
                    }

                    ///日期：2024/6/17 - 创建时间
                    if (!string.IsNullOrEmpty(JSON.CreateTimeBegin) && !string.IsNullOrEmpty(JSON.CreateEndTimeEnd))
                    {
                        // The parameter names come from the request fields, so the end bound is
                        // @CreateEndTimeEnd.
                        sqlParams["CreateTimeBegin"] = JSON.CreateTimeBegin;
                        sqlParams["CreateEndTimeEnd"] = JSON.CreateEndTimeEnd;
                        // This compares style-120 text of CreateTime.
                        BStrustsql += " AND CONVERT(NVARCHAR(50),ABTI.CreateTime,120)  BETWEEN @CreateTimeBegin AND @CreateEndTimeEnd ";
                    }
                    //日期：2024/6/17 - 修改时间
                    if (!string.IsNullOrEmpty(JSON.UpdateTimeBegin) && !string.IsNullOrEmpty(JSON.UpdateEndTimeEnd))
                    {
                        // The range is skipped unless both bounds are non-empty.
                        sqlParams["UpdateTimeBegin"] = JSON.UpdateTimeBegin;
                        sqlParams["UpdateEndTimeEnd"] = JSON.UpdateEndTimeEnd;
                        // This compares style-120 text of UpdateTime.
                        BStrustsql += " AND CONVERT(NVARCHAR(50),ABTI.UpdateTime,120)  BETWEEN @UpdateTimeBegin AND @UpdateEndTimeEnd ";
                    }

                    /// <summary>
                    ///  日期：2024/6/17 - 搜索(输入条件值)-
                    ///  SearchKey = default 工单编号/物料名称/规格/工序名称/工序编码/备注
                    ///  SearchKey = workCode 工单编号
                    ///  SearchKey = ptype 物料：PtypeCode PtypeName 规格 类型 NamePy Name 物料区域 Area
                    ///  SearchKey = process 工序：工序编码 工序名称
                    ///  SearchKey = comment 备注
                    /// </summary>
                    if (!string.IsNullOrEmpty(JSON.SearchValue))
                    {
                        // The value is added as soon as SearchValue is set. A SearchKey outside
                        // the five handled ones adds no condition at all.
                        sqlParams["SearchValue"] = JSON.SearchValue;
                        // default searches across work order, product, process and comment columns
                        // joined by OR.
                        if (JSON.SearchKey == "default")
                        {
                            // The whole OR group sits inside parentheses so it combines with the
                            // other AND conditions as one test.
                            BStrustsql += " AND (WorkHead.BillCode like '%' + @SearchValue + '%' or  p.PTypeName like '%' + @SearchValue + '%' or p.Standard like '%' + @SearchValue + '%' or ABP.ProcessName like '%' + @SearchValue + '%' or ABP.ProcessCode like '%' + @SearchValue + '%' or WorkHead.Comment like '%' + @SearchValue + '%')";
                        }
                        else if (JSON.SearchKey == "workCode")
                        {
                            // This searches only the work order bill code.
                            BStrustsql += " AND WorkHead.BillCode like '%' + @SearchValue + '%'";
                        }
                        else if (JSON.SearchKey == "ptype")
                        {
                            // This checks seven PType columns with OR inside one parenthesised
                            // group.
                            BStrustsql += " AND (p.PTypeName like '%' + @SearchValue + '%'  or  p.PTypeCode like '%' + @SearchValue + '%' or  p.Standard like '%' + @SearchValue + '%' or  p.Type like '%' + @SearchValue + '%' or  p.NamePy like '%' + @SearchValue + '%' or  p.Name like '%' + @SearchValue + '%' or  p.Area like '%' + @SearchValue + '%' )";
                        }
                        else if (JSON.SearchKey == "process")
                        {
                            // This checks process code or process name.
                            BStrustsql += " AND (ABP.ProcessCode like '%' + @SearchValue + '%' or ABP.ProcessName like '%' + @SearchValue + '%' )";
                        }
                        else if (JSON.SearchKey == "comment")
                        {
                            // This checks only the work order comment.
                            BStrustsql += " AND WorkHead.Comment like '%' + @SearchValue + '%'";
                        }
                    }


                    /// <summary>
                    /// 动态变化创建  【DataState == TaskDataState.DispenseData 时不加任务状态条件】
                    /// </summary>
                    ///
                    string DynamicSql = "";
                    // Both branches select tasks with ReportWorkScope = '0' and skip TaskScopesql.
                    // They differ only in whether DispenState is applied to this half.
                    if (JSON.DataState == TaskDataState.DispenseData.ToString())//已分配任务
                    {

                        // The text ends with UNION ALL, so it must be placed right before the
                        // second SELECT in strERP. The first column list must line up with that
                        // SELECT.
                        DynamicSql = $@" -- 所有人列表 无论是当前BS登录人 还是 查询语句选的都可以查询到所有人  （分配的时候 查询  已经分配的总数）
                                                SELECT ABTI.SysID,dispen.UserStr,ABTI.BillState
                                                  FROM Aps_Bill_TaskIndex ABTI 
                                                INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = ABTI.ProductPTypeID
                                                INNER JOIN Aps_Bas_Process ABP ON ABTI.TaskProcessID = ABP.ProcessID
                                                LEFT JOIN #WebScopeList Scope ON Scope.BillID = ABTI.BillID
                                                LEFT JOIN #WebDispenList dispen ON dispen.BillID = ABTI.BillID
                                                INNER JOIN dbo.Aps_Bill_WorkOrderProcessBody Workbody ON Workbody.DetailID = ABTI.WorkOrderDetailID AND Workbody.BillID = ABTI.WorkOrderBillID
                                                INNER JOIN Aps_Bill_WorkOrderIndex WorkHead ON WorkHead.BillID = ABTI.WorkOrderBillID
                                                LEFT JOIN Aps_Sys_User CreateUs ON CreateUs.LoginID = ABTI.CreateLoginID
                                                LEFT JOIN Aps_Sys_User UpdateUs ON UpdateUs.LoginID = ABTI.UpdateLoginID
                                                {DistributedTypesql}
                                                WHERE 1=1 AND ABTI.Deleted ='0' AND ABTI.ReportWorkScope ='0'  {BStrustsql}
                                                GROUP BY ABTI.SysID,ABTI.BillID,ABTI.WorkOrderDetailID,WorkHead.BillCode ,p.PTypeID,p.PTypeCode,p.PTypeName,p.Standard,ABP.ProcessID,ABP.ProcessCode,ABP.ProcessName,ABTI.ReportWorkScope,Scope.UserStr ,dispen.UserStr,ABTI.BillState,ABTI.BillPriority,CreateUs.UserName,UpdateUs.UserName
                                                ,WorkHead.Comment
                                                UNION ALL";
                    }//非分配
                    else
                    {
                        // This is the same as the DispenseData branch, except that DispenState is
                        // appended after BStrustsql.
                        DynamicSql = $@"-- 所有人列表 无论是当前BS登录人 还是 查询语句选的都可以查询到所有人
                                                SELECT ABTI.SysID,dispen.UserStr,ABTI.BillState
                                                  FROM Aps_Bill_TaskIndex ABTI 
                                                INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = ABTI.ProductPTypeID
                                                INNER JOIN Aps_Bas_Process ABP ON ABTI.TaskProcessID = ABP.ProcessID
                                                LEFT JOIN #WebScopeList Scope ON Scope.BillID = ABTI.BillID
                                                LEFT JOIN #WebDispenList dispen ON dispen.BillID = ABTI.BillID
                                                INNER JOIN dbo.Aps_Bill_WorkOrderProcessBody Workbody ON Workbody.DetailID = ABTI.WorkOrderDetailID AND Workbody.BillID = ABTI.WorkOrderBillID
                                                INNER JOIN Aps_Bill_WorkOrderIndex WorkHead ON WorkHead.BillID = ABTI.WorkOrderBillID
                                                LEFT JOIN Aps_Sys_User CreateUs ON CreateUs.LoginID = ABTI.CreateLoginID
                                                LEFT JOIN Aps_Sys_User UpdateUs ON UpdateUs.LoginID = ABTI.UpdateLoginID
                                                {DistributedTypesql}
                                                WHERE 1=1 AND ABTI.Deleted ='0' AND ABTI.ReportWorkScope ='0'  {BStrustsql}{DispenState}  
                                                GROUP BY ABTI.SysID,ABTI.BillID,ABTI.WorkOrderDetailID,WorkHead.BillCode ,p.PTypeID,p.PTypeCode,p.PTypeName,p.Standard,ABP.ProcessID,ABP.ProcessCode,ABP.ProcessName,ABTI.ReportWorkScope,Scope.UserStr ,dispen.UserStr,ABTI.BillState,ABTI.BillPriority,CreateUs.UserName,UpdateUs.UserName
                                                ,WorkHead.Comment

                                                UNION ALL 
                                                ";

                    }






                    // The batch runs in order. It resolves @BillNumberId, then builds
                    // #WebDispenList and #WebScopeList, then fills #WebTaskList, then counts, then
                    // drops the three temp tables. The STUFF(... FOR XML PATH(''), 1, 1, '')
                    // pattern joins values as ",a,b" and strips the first character to give "a,b".
                    strERP = @"--获取 管家婆ID
DECLARE @BillNumberId BIGINT;
SELECT @BillNumberId = ErpBill.BillNumberId FROM (
SELECT BillNumberId,'SaleOrder' AS  Billtype,Billcode FROM dbo.Bill_OrderIndex 
UNION ALL
SELECT BillNumberId,'ManufactureTaskBill' AS  Billtype,Billcode FROM dbo.Bill_SelfMadeOrderIndex
)ErpBill WHERE ErpBill.Billcode=@SourceBillID;
--分配人员列表
SELECT t1.BillID, STUFF((SELECT ',' + t2.UserName FROM (SELECT us.UserName,Tasku.BillID FROM Aps_Bill_TaskProducer Tasku  INNER JOIN dbo.Aps_Sys_User us ON Tasku.LoginID = us.LoginID) t2 WHERE t2.BillID = t1.BillID FOR XML PATH('')), 
1, 1, '') AS UserStr, STUFF((SELECT ',' + t2.LoginID FROM (SELECT us.LoginID,Tasku.BillID FROM Aps_Bill_TaskProducer Tasku  INNER JOIN dbo.Aps_Sys_User us ON Tasku.LoginID = us.LoginID) t2 WHERE t2.BillID = t1.BillID FOR XML PATH('')), 
1, 1, '') AS LogID INTO #WebDispenList  FROM (SELECT us.LoginID,Tasku.BillID FROM Aps_Bill_TaskProducer Tasku  INNER JOIN dbo.Aps_Sys_User us ON Tasku.LoginID = us.LoginID WHERE 1=1 ) t1 GROUP BY BillID;
--报工权限数据
SELECT t1.BillID, STUFF((SELECT ',' + t2.UserName FROM (SELECT us.UserName,Tasku.BillID FROM Aps_Bill_TaskReportWorkScope Tasku  INNER JOIN dbo.Aps_Sys_User us ON Tasku.LoginID = us.LoginID) t2 WHERE t2.BillID = t1.BillID FOR XML PATH('')), 
1, 1, '') AS UserStr, STUFF((SELECT ',' + t2.LoginID FROM (SELECT us.LoginID,Tasku.BillID FROM Aps_Bill_TaskReportWorkScope Tasku  INNER JOIN dbo.Aps_Sys_User us ON Tasku.LoginID = us.LoginID) t2 WHERE t2.BillID = t1.BillID FOR XML PATH('')), 
1, 1, '') AS LogID INTO #WebScopeList  FROM (SELECT us.LoginID,Tasku.BillID FROM Aps_Bill_TaskReportWorkScope Tasku  INNER JOIN dbo.Aps_Sys_User us ON Tasku.LoginID = us.LoginID WHERE 1=1) t1 GROUP BY BillID;
 
SELECT ROW_NUMBER() OVER(ORDER BY T.SysID DESC) AS RowIndex, T.* INTO #WebTaskList FROM  (
" + DynamicSql + @"
-- 当前包含登录BS人 任务列表
SELECT ABTI.SysID,dispen.UserStr,ABTI.BillState
--INTO #WebTaskList
  FROM Aps_Bill_TaskIndex ABTI 
INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = ABTI.ProductPTypeID
INNER JOIN Aps_Bas_Process ABP ON ABTI.TaskProcessID = ABP.ProcessID
LEFT JOIN #WebScopeList Scope ON Scope.BillID = ABTI.BillID
LEFT JOIN #WebDispenList dispen ON dispen.BillID = ABTI.BillID
INNER JOIN dbo.Aps_Bill_WorkOrderProcessBody Workbody ON Workbody.DetailID = ABTI.WorkOrderDetailID AND Workbody.BillID = ABTI.WorkOrderBillID
INNER JOIN Aps_Bill_WorkOrderIndex WorkHead ON WorkHead.BillID = ABTI.WorkOrderBillID
LEFT JOIN Aps_Sys_User CreateUs ON CreateUs.LoginID = ABTI.CreateLoginID
LEFT JOIN Aps_Sys_User UpdateUs ON UpdateUs.LoginID = ABTI.UpdateLoginID
" + TaskScopesql + @"
" + DistributedTypesql + @"
WHERE 1=1 AND ABTI.Deleted ='0' AND ABTI.ReportWorkScope ='1' " + BStrustsql + DispenState + @"   
GROUP BY ABTI.SysID,ABTI.BillID,ABTI.WorkOrderDetailID,WorkHead.BillCode ,p.PTypeID,p.PTypeCode,p.PTypeName,p.Standard,ABP.ProcessID,ABP.ProcessCode,ABP.ProcessName,ABTI.ReportWorkScope,Scope.UserStr ,dispen.UserStr,ABTI.BillState,ABTI.BillPriority,CreateUs.UserName,UpdateUs.UserName
,WorkHead.Comment
) T

SELECT SUM(SumTabl.execuNum) execuNum,SUM(SumTabl.noSstartedNum) noSstartedNum,SUM(SumTabl.overNum) overNum,SUM(SumTabl.dispenseNum) dispenseNum,SUM(SumTabl.NodispenseNum) NodispenseNum FROM (
SELECT COUNT(*) execuNum,0 noSstartedNum,0  overNum,0 dispenseNum,0 NodispenseNum FROM #WebTaskList WHERE 1=1 AND BillState =1 --执行中
UNION ALL
SELECT 0 execuNum, COUNT(*) noSstartedNum,0 AS overNum,0 dispenseNum,0 NodispenseNum  FROM #WebTaskList WHERE 1=1 AND BillState =0 --未开始
UNION ALL
SELECT 0 execuNum,0 noSstartedNum ,COUNT(*) overNum,0 dispenseNum,0 NodispenseNum  FROM #WebTaskList WHERE 1=1 AND BillState =9 -- 已结束
UNION ALL
SELECT 0 execuNum,0 noSstartedNum ,0 overNum,COUNT(*) dispenseNum,0 NodispenseNum  FROM #WebTaskList WHERE 1=1  AND UserStr IS NOT NULL--已经分配 
UNION ALL
SELECT 0 execuNum, 0 noSstartedNum ,0 overNum,0 dispenseNum,COUNT(*) NodispenseNum  FROM #WebTaskList WHERE 1=1  AND UserStr  IS  NULL --未分配
) SumTabl
DROP TABLE #WebDispenList,#WebTaskList,#WebScopeList";

                    // CommandType.Text sends the built batch as plain SQL, with sqlParams
                    // supplying every @name it uses.
                    ret = db.ExecuteProcedureEx(strERP, sqlParams, null, null, CommandType.Text, true);

                    // 如果有数据，取第一个结果集
                    if (ret.Length > 0 )
                    {
                        // The only statement in the batch that returns rows is the final SUM
                        // query, so the first table is a single row of the five counts. A task can
                        // count in a state column and in a dispense column at once.
                        sqlresult = ret[0];                      
                    }

                    // On success the payload holds only Data, while the error path also sends
                    // TotalNum.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { Data = sqlresult });
                }


            }
            catch (Exception ex)
            {
                // The error payload keeps the same Data shape with an empty table and a zero
                // total. The caller can read the result the same way either way and use the ERROR
                // code to tell them apart.
                string TotalNume = "0";
                //日期：2024/6/18 - 为了前端正确显示处理 只要出现异常都返回默认值
                var DefaultErrordt = new DataTable();
                // The full exception text is logged, but it is not returned to the caller.
                Logger.Error(ex.ToString());
                // The returned messages are empty strings, so the cause is recorded only in the
                // log.
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { TotalNum = TotalNume, Data = DefaultErrordt });
            }
        }

        /// <summary>
        /// 按逗号拆分的值逐个生成SQL参数，返回参数名列表
        /// </summary>
        private static string AddInParameters(Dictionary<string, object> sqlParams, string prefix, IEnumerable<string> values)
        {
            // The names collect in order, and their count supplies the next numeric suffix.
            var names = new List<string>();
            // Joining and then splitting on commas also breaks up any single value that contains
            // commas. For example, ["A","B,C"] becomes A, B and C under names prefix0, prefix1 and
            // prefix2. Every caller passes a non-empty list, because an empty one would still
            // yield one empty-string parameter.
            foreach (string value in string.Join(",", values).Split(','))
            {
                // The names restart at 0 on each call. Two calls with the same prefix would
                // overwrite each other's values in the dictionary.
                string name = prefix + names.Count;
                // Values are stored as strings whatever column they are compared with.
                sqlParams[name] = value;
                names.Add("@" + name);
            }
            // The result is a ready-made body for an IN list, such as "@Priority0,@Priority1".
            return string.Join(",", names);
        }

    }
}
