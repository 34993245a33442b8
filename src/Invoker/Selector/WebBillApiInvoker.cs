/*
 * Answers a web client's selector and settings requests against a per-account SQL Server database
 * chosen by the request's ZTDBName. Invoke picks one of five handlers from MethodName, and each
 * handler parses Param as JSON into its request model, opens a db context, runs parameterized SQL
 * and wraps the result in an ExecuteResult. The two list handlers page rows with ROW_NUMBER and
 * return the page together with a total count. The memory-config pair reads and upserts one
 * per-user row keyed by login, type and config name, and the currency handler returns a typed
 * list. Each handler catches its own exceptions and returns an ERROR result instead of throwing.
 */
using Carpa.Logger;
using Carpa;
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Input.Bill.Web;
using TelriDor.MiniAppService.Dto.Input.Selector;
using TelriDor.MiniAppService.Dto.Output.Selector;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;


namespace TelriDor.MiniAppService.Invoker.Selector
{
    /// <summary>
    /// 指尖工厂API
    /// </summary>
    public class WebBillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// MethodName and Param are handed to the base class, which the handlers below read back;
        /// Param must render as JSON text through ToString, because every handler deserializes it
        /// that way.
        /// </summary>
        public WebBillApiInvoker(Type serviceType, string methodName, object param)
            : base(serviceType, methodName, param) { }

        /// <summary>
        /// MSSQL数据源实现
        /// </summary>
        /// <returns></returns>
        public ExecuteResult Invoke()
        {
            // Starts as ERROR so that a method name matching no case falls straight through to the
            // return with an error result.
            ExecuteResult reresult = new ExecuteResult(ResCodeEnum.ERROR);

            // Lower-casing makes the match case-insensitive, so "WebGetWorkOrderSelector" and
            // "webgetworkorderselector" reach the same handler.
            switch (MethodName.ToLower())
            {
                case "webgetworkorderselector"://指尖工厂 - 获取工单
                    reresult = WebGetWorkOrderSelector();
                    break;
                case "webgetworkordertaskprocessselector"://指尖工厂 - 获取工单工序列表
                    reresult = WebGetWorkOrderTaskProcessSelector();
                    break;
                case "getcurrencylist"://wlt - 获取币别列表
                    reresult = GetCurrencyList();
                    break;
                case "webupdateusermemoryconfig"://指尖工厂 - 插入/更新个性化配置
                    reresult = WebUpDateUserMemoryConfig();
                    break;
                case "webgetusermemoryconfig"://指尖工厂 - 获取个性化配置
                    reresult = WebGetUserMemoryConfig();
                    break;
            }

            return reresult;
        }
  
        /// <summary>
        /// 指尖工厂 - 获取工单
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetWorkOrderSelector()
        {
            // Any failure in here, including a non-numeric pagenum or pagesize, a missing request
            // field or a SQL error, ends in the catch and comes back as ERROR carrying the
            // exception message.
            try
            {
                //接口赋值
                WebGetWorkOrderSelectorReqModel reqmodel = Newtonsoft.Json.JsonConvert.DeserializeObject<WebGetWorkOrderSelectorReqModel>(Param.ToString());

                // The default empty table and the count "0" are what the result would carry if the
                // queries were skipped, but both are overwritten inside the using block.
                DataTable result = new DataTable();
                string totalcount = "0";
                string Browprodscope = string.Empty;

                // Turns a 1-based page into an inclusive ROW_NUMBER range; for pagenum 3 and
                // pagesize 20 this gives Beginindex 41 and EndIndex 60, exactly 20 rows.
                int Beginindex = ((int.Parse(reqmodel.pagenum) - 1) * int.Parse(reqmodel.pagesize)) + 1;
                int EndIndex = (int.Parse(reqmodel.pagenum) * int.Parse(reqmodel.pagesize));

                string parsesql = string.Empty;
                // The keyword filter is built only when at least one search type is chosen and the
                // search text is non-empty; otherwise parsesql stays empty and nothing extra is
                // appended to the WHERE clause.
                if (reqmodel.searchtypelist.Count > 0 && !string.IsNullOrEmpty(reqmodel.searchvalue))
                {
                    // Each recognized type in searchtypelist adds one "column LIKE @searchvalue
                    // or" term, so the terms are OR-ed together inside a single AND group, and a
                    // type appearing twice adds its term twice.
                    parsesql += "AND(";
                    for (int i = 0; i < reqmodel.searchtypelist.Count; i++)
                    {
                        if (reqmodel.searchtypelist[i] == "BillCode")
                        {
                            parsesql += $" bill.BillCode LIKE @searchvalue or ";
                        }
                        if (reqmodel.searchtypelist[i] == "PTypeCode")
                        {
                            parsesql += $" p.PTypeCode LIKE @searchvalue or ";
                        }
                        if (reqmodel.searchtypelist[i] == "PTypeName")
                        {
                            parsesql += $" p.PTypeName LIKE @searchvalue or ";
                        }
                        if (reqmodel.searchtypelist[i] == "NamePy")
                        {
                            parsesql += $" p.NamePy LIKE @searchvalue or ";
                        }
                        if (reqmodel.searchtypelist[i] == "Standard")
                        {
                            parsesql += $" p.Standard LIKE @searchvalue or ";
                        }
                        if (reqmodel.searchtypelist[i] == "Type")
                        {
                            parsesql += $" p.Type LIKE @searchvalue or ";
                        }
                        if (reqmodel.searchtypelist[i] == "Comment")
                        {
                            parsesql += $" bill.Comment LIKE @searchvalue or ";
                        }
                    }
                    // Cuts the trailing "or " (three characters) left by the last term; for
                    // example "AND( bill.BillCode LIKE @searchvalue or " becomes "AND(
                    // bill.BillCode LIKE @searchvalue " before the closing bracket is added.
                    parsesql = parsesql.Remove(parsesql.Length - 3);
                    parsesql += $" )";
                }
                // The same descending BillCode order numbers the rows, so page boundaries follow
                // the bill code.
                var orderby = $" order by BillCode DESC";

                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(reqmodel.ZTDBName))
                {
                    // The user's SysType decides below whether the report-work permission check is
                    // bypassed; it is bound as @IsSysType, so the value 1 matches '1'.
                    int issystype = dbContext.QueryFirstOrDefault<int>("SELECT SysType FROM dbo.Aps_Sys_User WHERE LoginID=@LoginID", new { LoginID = reqmodel.LoginID });
                    // Keeps only work orders that have at least one task the user may report on:
                    // the task is open to everyone (ReportWorkScope '0'), the user is a SysType 1
                    // user, or the user is listed in the task's report scope. The string ends with
                    // a line break after the SQL "--" comment, which ends that comment so that
                    // parsesql, appended right after it, is not commented out.
                    Browprodscope += $@" AND EXISTS(SELECT 1 FROM Aps_Bill_TaskIndex ABTI WHERE ((ABTI.ReportWorkScope='0' OR @IsSysType='1')  --报工权限：全部、超级用户
                                    OR EXISTS(select 1 from Aps_Bill_TaskReportWorkScope taskscope where taskscope.BillID=ABTI.billid and taskscope.LoginID=@LoginID)) AND ABTI.WorkOrderBillID= bill.BillId ) --报工权限：指定人，我有报工权限 abp.ReportWorkScope='1'
                                ";
                    // The inner query numbers every matching, non-deleted work order whose state
                    // is neither 9 nor 10, and the outer query keeps only @pageBegin..@pageEnd;
                    // "where 1=1" lets both filter fragments start with AND.
                    string dataSql = $@" SELECT * FROM(
                                    SELECT ROW_NUMBER() OVER ({orderby}) AS rowindex,bill.BillID,bill.BillCode,bill.BillDate AS BillDate,bill.ProductPTypeID AS ptypeid,p.PTypeCode,p.PTypeName AS ptypename,P.standard,P.type,P.area,
                                    bill.GoodsNumber,bill.ProduceDate,
                                    dbo.FN_Aps_NumberClearZero(CAST(bill.ValidDate AS VARCHAR(100))) AS ValidDate, 
                                    dbo.FN_Aps_NumberClearZero(CAST(bill.PlanBaseQty AS VARCHAR(100))) AS PlanBaseQty,
                                    dbo.FN_Aps_NumberClearZero(CAST(bill.GoodBaseQty AS VARCHAR(100))) AS GoodBaseQty,
                                    dbo.FN_Aps_NumberClearZero(CAST(bill.DefectsBaseQty AS VARCHAR(100))) AS DefectsBaseQty,
                                    bill.erpitemid AS erpitemid,----从 bin里面获取方便对接其他系列 bpl.FullName AS erpitemname,
                                    ISNULL(REPLACE(PItem.FullName,'я','/'),'') as ErpItemName,
                                    bill.PlanBeginTime,bill.PlanEndTime,bill.RealityBeginTime,bill.RealityEndTime,
                                    '' AS productimgsmallurl,
                                    '' AS billoverdue,
                                    CASE
                                    WHEN bill.BillPriority = '0' THEN 'Normal'
                                    WHEN bill.BillPriority = '2' THEN 'Queue'
                                    WHEN bill.BillPriority = '3' THEN 'Urgency'
                                    ELSE '' END AS billpriority,
                                    bill.BillState,bill.TaskQty,bill.ProcessQty,bill.CreateLoginID,createuser.UserName AS createloginname,bill.CreateTime,
                                    bill.UpdateLoginID,updateuser.UserName AS updateloginname,bill.UpdateTime,bill.Comment
                                    FROM dbo.Aps_Bill_WorkOrderIndex bill
                                    INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = bill.ProductPTypeID
                                    LEFT JOIN dbo.Aps_Sys_User createuser ON bill.CreateLoginID = createuser.LoginID
                                    LEFT JOIN dbo.Aps_Sys_User updateuser ON bill.UpdateLoginID = updateuser.LoginID
                                    LEFT JOIN Bas_PType_Item PItem ON PItem.ItemID = bill.ErpItemID
                                    where 1=1 and bill.Deleted='0' AND bill.BillState !='9' AND bill.BillState !='10' {Browprodscope}{parsesql}
                                    ) a WHERE a.rowindex BETWEEN @pageBegin AND @pageEnd ";

                    // Uses the same WHERE clause and fragments as the page query but without
                    // paging, so totalcount is the number of matching orders across all pages.
                    string totalCountSql = $@"
                                            SELECT COUNT(1)
                                            FROM dbo.Aps_Bill_WorkOrderIndex bill
                                            INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = bill.ProductPTypeID
                                            LEFT JOIN dbo.Aps_Sys_User createuser ON bill.CreateLoginID = createuser.LoginID
                                            LEFT JOIN dbo.Aps_Sys_User updateuser ON bill.CreateLoginID = updateuser.LoginID
                                            LEFT JOIN Bas_PType_Item PItem ON PItem.ItemID = bill.ErpItemID
                                            where 1=1 and bill.Deleted='0' AND bill.BillState !='9' AND bill.BillState !='10' {Browprodscope}{parsesql}";

                    // searchvalue is wrapped in % so each LIKE term matches the text anywhere in
                    // the column; the parameter is bound even when no keyword term uses it.
                    result = dbContext.QueryDataTable(dataSql, new { searchvalue = "%" + reqmodel.searchvalue + "%", pageBegin = Beginindex, pageEnd = EndIndex, LoginID = reqmodel.LoginID, IsSysType = issystype });
                    // The count query gets no paging parameters because it reads no paging range.
                    totalcount = dbContext.ExecuteScalar<string>(totalCountSql, new { searchvalue = "%" + reqmodel.searchvalue + "%", LoginID = reqmodel.LoginID, IsSysType = issystype });
                }

                // The client receives the current page as a DataTable together with the overall
                // count, which it needs in order to work out how many pages exist.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { data = result, totalcount = totalcount });
            }
            catch (Exception ex)
            {
                // The exception message goes back to the caller; nothing is logged here.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", "");
            }
        }

        /// <summary>
        /// 指尖工厂 - 获取工单工序列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetWorkOrderTaskProcessSelector()
        {
            // Errors are handled as in the work-order selector: any exception becomes ERROR with
            // its message.
            try
            {
                //接口赋值
                WebGetWorkOrderTaskProcessSelectorReqModel reqmodel = Newtonsoft.Json.JsonConvert.DeserializeObject<WebGetWorkOrderTaskProcessSelectorReqModel>(Param.ToString());

                DataTable result = new DataTable();
                string totalcount = "0";
                // searchwhere is shared by the count query and the data query, so both see the
                // same keyword and permission filters.
                string searchwhere = string.Empty;
                // Without search text no LIKE condition is added, and the bound searchvalue is
                // just "%%" and unused.
                if (!string.IsNullOrEmpty(reqmodel.searchvalue))
                {
                    searchwhere += " AND (ABP.ProcessCode LIKE @searchvalue OR ABP.ProcessName LIKE @searchvalue)";
                }
                // Same 1-based inclusive paging as the work-order selector; for example, page 1
                // with size 10 gives rows 1..10.
                int Beginindex = ((int.Parse(reqmodel.pagenum) - 1) * int.Parse(reqmodel.pagesize)) + 1;
                int EndIndex = (int.Parse(reqmodel.pagenum) * int.Parse(reqmodel.pagesize));

                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(reqmodel.ZTDBName))
                {
                    int issystype = dbContext.QueryFirstOrDefault<int>("SELECT SysType FROM dbo.Aps_Sys_User WHERE LoginID=@LoginID", new { LoginID = reqmodel.LoginID });

                    #region 权限
                    // The permission filter is added only for queryscope "MyReportWorkScope" and
                    // only when the user's SysType is 0; any other scope value or SysType leaves
                    // the task list unfiltered by permission.
                    if (!string.IsNullOrEmpty(reqmodel.queryscope))
                    {
                        if (reqmodel.queryscope == "MyReportWorkScope")//报工权限：我有报工权限（指游客公告）
                        {
                            if (issystype == 0)//超级用户查全部
                            {
                                // Because this branch runs only when SysType is 0,
                                // "@IsSysType='1'" is false here, so a task shows when it is open
                                // to all (ReportWorkScope '0') or the user is in its scope list.
                                // The trailing line break ends the SQL "--" comment before the
                                // next clause.
                                searchwhere += $@" AND ((ABTI.ReportWorkScope='0' OR @IsSysType='1')  --报工权限：全部、超级用户
                                             OR EXISTS(select 1 from Aps_Bill_TaskReportWorkScope taskscope where taskscope.BillID=ABTI.billid and taskscope.LoginID=@LoginID)) --报工权限：指定人，我有报工权限 abp.ReportWorkScope='1'
                                            ";
                            }
                        }
                    }
                    #endregion
                    // Counts the order's non-deleted tasks joined to their process, applying the
                    // same searchwhere as the data query.
                    string totalCountSql = $@"SELECT COUNT(1)
                                            FROM Aps_Bill_TaskIndex ABTI 
                                            INNER JOIN Aps_Bas_Process ABP ON ABTI.TaskProcessID = ABP.ProcessID
                                            WHERE ABTI.WorkOrderBillID = @WorkOrderBillID AND ABTI.Deleted = '0'{searchwhere}";

                    // A single batch that builds four temp tables in order: comma-joined scope
                    // login IDs and user names per task, defect names per process, producer IDs
                    // and names per task, and finally the grouped and numbered task rows, from
                    // which the requested page is selected. STUFF(...,1,1,'') drops the leading
                    // comma that FOR XML PATH('') leaves, turning ",a,b" into "a,b". Rows are
                    // numbered by the work-order process SortNum, and the DROP at the end removes
                    // the tables so that a later SELECT INTO on the same session does not hit an
                    // existing name.
                    string dataSql = $@" -- 生成 LoginIDStr 和 UserStr 列并存储到临时表 #WebScopeList
SELECT 
    t1.BillID,
    STUFF((
        SELECT ',' + t2.LoginID 
        FROM (SELECT LoginID, BillID FROM Aps_Bill_TaskReportWorkScope) t2 
        WHERE t2.BillID = t1.BillID 
        FOR XML PATH('')
    ), 1, 1, '') AS LoginIDStr,
    STUFF((
        SELECT ',' + t2.UserName 
        FROM (
            SELECT us.UserName, Tasku.BillID 
            FROM Aps_Bill_TaskReportWorkScope Tasku  
            INNER JOIN dbo.Aps_Sys_User us ON Tasku.LoginID = us.LoginID
        ) t2 
        WHERE t2.BillID = t1.BillID 
        FOR XML PATH('')
    ), 1, 1, '') AS UserStr
INTO #WebScopeList  
FROM (SELECT LoginID, BillID FROM Aps_Bill_TaskReportWorkScope) t1 
GROUP BY BillID;

-- 生成 BadStr 列并存储到临时表 #WebBadList
SELECT  t1.ProcessID, 
        STUFF((
            SELECT ',' + t2.DefectsName 
            FROM (
                SELECT hd.ProcessID,bd.DefectsName 
                FROM  Aps_Bas_ProcessHaveDefects hd 
                INNER JOIN Aps_Bas_Defects bd ON hd.DefectsID = bd.DefectsID
            ) t2 
            WHERE t2.ProcessID = t1.ProcessID 
            FOR XML PATH('')
        ), 1, 1, '') AS BadStr 
INTO #WebBadList  
FROM (
    SELECT hd.ProcessID,bd.DefectsName 
    FROM  Aps_Bas_ProcessHaveDefects hd 
    INNER JOIN Aps_Bas_Defects bd ON hd.DefectsID = bd.DefectsID
) t1 
GROUP BY ProcessID;

-- 生成 ProducerIds 和 ProducerNames 列并存储到临时表 #WebProducerList
SELECT 
    t1.BillID,
    STUFF((
        SELECT ',' + t2.LoginID 
        FROM (
            SELECT task.LoginID, task.BillID 
            FROM Aps_Bill_TaskProducer task
            INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
            WHERE task.BillID = t1.BillID
        ) t2 
        WHERE t2.BillID = t1.BillID 
        FOR XML PATH('')
    ), 1, 1, '') AS ProducerIds,
    STUFF((
        SELECT ',' + t2.UserName 
        FROM (
            SELECT task.LoginID, asuser.UserName, task.BillID 
            FROM Aps_Bill_TaskProducer task
            INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
            WHERE task.BillID = t1.BillID
        ) t2 
        WHERE t2.BillID = t1.BillID 
        FOR XML PATH('')
    ), 1, 1, '') AS ProducerNames
INTO #WebProducerList
FROM (
    SELECT task.LoginID, task.BillID 
    FROM Aps_Bill_TaskProducer task
    INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
) t1 
GROUP BY BillID;

-- 生成最终结果并存储到临时表 #WebTsakTab
SELECT 
    ROW_NUMBER() OVER(ORDER BY Workbody.SortNum) AS RowIndex,
    ABTI.WorkOrderDetailID,
    ABTI.BillId,
    ABP.ProcessID,
    ABP.ProcessCode,
    ABP.ProcessName,
    CASE WHEN ABTI.ReportWorkScope = 0 THEN '所有人' ELSE Scope.UserStr END ReportWorkScopeName,
    CASE WHEN ABTI.ReportWorkScope = 0 THEN '' ELSE Scope.LoginIDStr END ReportWorkScopeId,
    ABTI.ReportWorkScope,
    SUM(Workbody.ReportWorkQtyRatio) ReportWorkQtyRatio,
    SUM(Workbody.PlanBaseQty) PlanBaseQty,
    SUM(ABTI.GoodBaseQty) GoodBaseQty,
    SUM(DefectsBaseQty) DefectsBaseQty,
    ISNULL(bad.BadStr,'') defectsname,
    CONVERT(NVARCHAR(16),ABTI.PlanBeginTime,120) PlanBeginTime,
    CONVERT(NVARCHAR(16),ABTI.PlanEndTime,120) PlanEndTime,
    CONVERT(NVARCHAR(16),ABTI.RealityBeginTime,120) RealityBeginTime,
    CONVERT(NVARCHAR(16),ABTI.RealityEndTime,120) RealityEndTime,
    CONVERT(NVARCHAR(50),ABTI.UpdateTime,120) UpdateTime,
    ISNULL(producer.ProducerNames, '') AS ProducerNames,
    ISNULL(producer.ProducerIds, '') AS ProducerIds,
    Workbody.Comment
INTO #WebTsakTab  
FROM Aps_Bill_TaskIndex ABTI 
INNER JOIN Aps_Bas_Process ABP ON ABTI.TaskProcessID = ABP.ProcessID
LEFT JOIN #WebScopeList Scope ON Scope.BillID = ABTI.BillID
INNER JOIN dbo.Aps_Bill_WorkOrderProcessBody Workbody ON Workbody.DetailID = ABTI.WorkOrderDetailID AND Workbody.BillID = ABTI.WorkOrderBillID
LEFT JOIN #WebBadList bad ON bad.ProcessID = ABP.ProcessID
LEFT JOIN #WebProducerList producer ON producer.BillID = ABTI.BillID
WHERE ABTI.WorkOrderBillID = @WorkOrderBillID AND ABTI.Deleted = '0' {searchwhere}
GROUP BY  
    ABTI.WorkOrderDetailID,
    ABTI.BillId,
    ABP.ProcessID,
    ABP.ProcessCode,
    ABP.ProcessName,
    Scope.UserStr,
    Scope.LoginIDStr,
    Workbody.ReportWorkQtyRatio,
    bad.BadStr,
    ABTI.PlanBeginTime,
    ABTI.ReportWorkScope,
    ABTI.PlanEndTime,
    ABTI.RealityBeginTime,
    ABTI.RealityEndTime,
    ABTI.UpdateTime,
    Workbody.SortNum,
    producer.ProducerNames,
    producer.ProducerIds,
    Workbody.Comment;

-- 查询最终结果
SELECT * FROM #WebTsakTab WHERE RowIndex BETWEEN @pageBegin AND @pageEnd;

-- 删除临时表
DROP TABLE #WebBadList, #WebTsakTab, #WebScopeList, #WebProducerList; ";
                    // The result is the page that the batch's SELECT from #WebTsakTab returns;
                    // @LoginID and @IsSysType are read only when the permission fragment was
                    // added.
                    result = dbContext.QueryDataTable(dataSql, new { searchvalue = "%" + reqmodel.searchvalue + "%", pageBegin = Beginindex, pageEnd = EndIndex, WorkOrderBillID = reqmodel.WorkOrderBillID, LoginID = reqmodel.LoginID, IsSysType = issystype });
                    // The count is read as a string, as in the work-order selector; the paging
                    // values are bound but the count query does not use them.
                    totalcount = dbContext.ExecuteScalar<string>(totalCountSql, new { searchvalue = "%" + reqmodel.searchvalue + "%", pageBegin = Beginindex, pageEnd = EndIndex, WorkOrderBillID = reqmodel.WorkOrderBillID, LoginID = reqmodel.LoginID, IsSysType = issystype });
                }

                // Returns the same shape as the work-order selector, a data table plus totalcount,
                // so the client can page both lists in the same way.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { data = result, totalcount = totalcount });
            }
            catch (Exception ex)
            {
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", "");
            }
        }


        /// <summary>
        /// 指尖工厂 - 插入/更新个性化配置
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebUpDateUserMemoryConfig()
        {
            // Upsert of a user's personal setting for the 'Server' platform; the message slot of
            // the result carries the outcome text.
            try
            {
                //接口赋值
                WebUserMemoryConfigRepModel reqmodel = Newtonsoft.Json.JsonConvert.DeserializeObject<WebUserMemoryConfigRepModel>(Param.ToString());
                string sql = string.Empty, filename = string.Empty;

                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(reqmodel.ZTDBName))
                {
                    // Looks up an existing row by LoginID, MemoryType, MemoryConfig and the fixed
                    // Platform 'Server'; together these form the key the later update and insert
                    // use.
                    DataTable Selectdt = dbContext.QueryDataTable("SELECT SysID FROM Aps_Sys_UserMemoryConfig WHERE LoginID = @LoginID AND MemoryType=@MemoryType AND Platform='Server' AND MemoryConfig=@MemoryConfig", new { LoginID = reqmodel.LoginID, MemoryType = reqmodel.MemoryType, MemoryConfig = reqmodel.MemoryConfig });
                    // If several rows share the key, only the first one's SysID is updated.
                    if (Selectdt.Rows.Count > 0)
                    {
                        sql = "UPDATE Aps_Sys_UserMemoryConfig SET MemoryContent=@MemoryContent,UpdateTime = GETDATE() WHERE SysID=@SysID";
                        // The row is updated by its SysID, and UpdateTime is stamped by the
                        // database clock.
                        if (dbContext.Execute(sql, new { MemoryContent = reqmodel.MemoryContent, SysID = Selectdt.Rows[0]["SysID"].ToString() }) > 0)
                        {
                            filename = "更新成功";
                        }
                    }
                    else
                    {
                        // The inserted row gets Platform 'Server', so the lookup above and
                        // WebGetUserMemoryConfig will find it on the next call.
                        sql = "INSERT INTO Aps_Sys_UserMemoryConfig(LoginID,Platform,MemoryConfig,MemoryContent,MemoryType,CreateTime) VALUES(@LoginID,@Platform,@MemoryConfig,@MemoryContent,@MemoryType,GETDATE())";
                        if (dbContext.Execute(sql, new { LoginID = reqmodel.LoginID, Platform = "Server", MemoryConfig = reqmodel.MemoryConfig, MemoryContent = reqmodel.MemoryContent, MemoryType = reqmodel.MemoryType }) > 0)
                        {
                            filename = "新增成功";
                        }
                    }
                }
                // SUCCESS is returned even when no row was affected, in which case the message is
                // left empty instead of holding one of the two outcome texts.
                return new ExecuteResult(ResCodeEnum.SUCCESS, filename, "", "");
            }
            catch (Exception ex)
            {
                // Unlike the selectors, the error is logged with the method name and the caller
                // gets ERROR with an empty message.
                LoggerExtension.Error(Logger, $"指尖工厂接口：WebUpDateUserMemoryConfig ,错误内容:{ex.Message}");
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "");
            }
        }
        /// <summary>
        /// 指尖工厂 - 获取个性化配置
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetUserMemoryConfig()
        {
            try
            {
                //接口赋值
                WebGetUserMemoryConfigReqModel reqmodel = Newtonsoft.Json.JsonConvert.DeserializeObject<WebGetUserMemoryConfigReqModel>(Param.ToString());
                // The returned table may have zero rows when the user has saved no config for this
                // key, and that case still counts as SUCCESS.
                DataTable dataTable = new DataTable();
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(reqmodel.ZTDBName))
                {
                    // Uses the same key as the upsert (LoginID, MemoryType, MemoryConfig and
                    // Platform 'Server'), so it reads back exactly what WebUpDateUserMemoryConfig
                    // wrote.
                    dataTable = dbContext.QueryDataTable("SELECT LoginID,Platform,MemoryConfig,MemoryContent,MemoryType FROM Aps_Sys_UserMemoryConfig WHERE LoginID = @LoginID AND MemoryType=@MemoryType AND Platform='Server' AND MemoryConfig=@MemoryConfig", new { LoginID = reqmodel.LoginID, MemoryType = reqmodel.MemoryType, MemoryConfig = reqmodel.MemoryConfig });
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dataTable);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, $"指尖工厂接口：WebGetUserMemoryConfig ,错误内容:{ex.Message}");
                // Failures are logged and returned as ERROR with an empty message and no data.
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "");
            }
        }


        /// <summary>
        /// wlt - 获取币别列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetCurrencyList()
        {
            try
            {
                //接口赋值
                GetCurrencyListModel reqmodel = Newtonsoft.Json.JsonConvert.DeserializeObject<GetCurrencyListModel>(Param.ToString());
                // Returns typed GetCurrencyListResModel rows instead of a DataTable, so the SQL
                // column aliases must match that model's property names.
                List<GetCurrencyListResModel> outputmodel = new List<GetCurrencyListResModel>();
                string sql = string.Empty;
                string whereCid = "";

                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(reqmodel.ZTDBName))
                {
                    // With an empty CID every active currency is returned; with a CID the list
                    // narrows to that one currency.
                    if (!string.IsNullOrEmpty(reqmodel.CID))
                    {
                        whereCid = " AND CID = @CID ";
                    }
                    // BasisTypeName explains the conversion direction: BasisType 0 means the
                    // amount is multiplied by the rate, and any other value means it is divided.
                    // Because the query keeps only Deleted = 0, IsStop is 0 on every returned row,
                    // and Comment is always empty.
                    sql = $@" 
                                          SELECT CID,UserCode,FullName,Sysrow AS HomeCurrency,Rate,BasisType,
                                          CASE
                                              WHEN BasisType = 0 THEN
                                                  '原币 × 汇率 = 本币'
                                              ELSE
                                                  '原币 ÷ 汇率 = 本币'
                                          END AS BasisTypeName,
                                          Deleted AS IsStop,'' Comment
                                          FROM Ac_Currency WHERE Deleted = 0 {whereCid} ORDER BY Sysrow DESC;";
                    // CID is bound on every call, but it is read only when the filter above was
                    // added.
                    outputmodel = dbContext.Query<GetCurrencyListResModel>(sql, new { CID = reqmodel.CID }).ToList();
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", outputmodel);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, $"wlt接口：GetCurrencyList ,错误内容:{ex.Message}");
                // Only the ERROR code is returned, with no message or data; the details go to the
                // log.
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
    }
}
