/*
 * Serves two web queries for process routings. Each method binds the JSON request in Param to a
 * model, opens a database context for the database named by ZTDBName, runs one multi-statement SQL
 * batch and wraps the returned tables in an ExecuteResult. The list method builds optional filter
 * clauses from the request, then counts the matching routings and returns one page of them with
 * the total. The second method takes a comma-separated string of routing IDs and returns the steps
 * of those routings. It joins report-work user names and defect names into comma lists. Both
 * methods catch any exception, log it and return an error result instead of throwing.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Data;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// WEB，获取工序路线列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetProcessRoutingList()
        {
            // Any exception from binding through the query reaches the catch below, which returns
            // an error result carrying total 0 and an empty table, so the caller gets the same
            // data shape as on success.
            try
            {
                // If the request body cannot be bound to the model, this line or the first use of
                // model throws, and the catch handles it.
                WebGetProcessRoutingListModel model = JsonConvert.DeserializeObject<WebGetProcessRoutingListModel>(Param.ToString());
                // This placeholder is replaced by the query result below. Only index 0 (the count)
                // and index 1 (the page) are read.
                DataTable[] resultDT = new DataTable[2];
                string procedureName = string.Empty;
                // Collects AND clauses that follow the fixed WHERE. Each clause names a parameter
                // instead of embedding the value, and all the values are passed together in the
                // anonymous object at execution.
                string setWhere = string.Empty;
                if (!string.IsNullOrEmpty(model.RoutingCode))
                {
                    // Text filters match anywhere in the column: RoutingCode "A1" matches "XA12".
                    // A null or empty string adds no clause.
                    setWhere = setWhere + " AND ABPRI.RoutingCode like '%' + @RoutingCode + '%' ";
                }
                if (!string.IsNullOrEmpty(model.RoutingComment))
                {
                    setWhere = setWhere + " AND ABPRI.Comment like '%' + @RoutingComment + '%' ";
                }
                if (!string.IsNullOrEmpty(model.RoutingName))
                {
                    setWhere = setWhere + " AND ABPRI.RoutingName like '%' + @RoutingName + '%' ";
                }
                // List filters apply only when the list has at least one item. The "in @ProcessID"
                // form without parentheses is not plain T-SQL, so the list has to be expanded into
                // separate values when the command is built.
                if (model.ProcessID != null && model.ProcessID.Count > 0)
                {
                    // "body" is the routing-body join in the query, so this clause keeps routings
                    // that contain any of the given processes.
                    setWhere = setWhere + " AND body.BodyProcessID in @ProcessID ";
                }
                if (model.CreateLoginID != null && model.CreateLoginID.Count > 0)
                {
                    setWhere = setWhere + " AND ABPRI.CreateLoginID in @CreateLoginID ";
                }
                // A date range applies only when both ends are given; a single bound is ignored.
                // CreateTime is converted to style 120 text (yyyy-mm-dd hh:mi:ss) and compared as
                // a string, so the bounds need to be in that format to compare correctly.
                if (!string.IsNullOrEmpty(model.CreateBegin) && !string.IsNullOrEmpty(model.CreateEnd))
                {
                    setWhere += $" AND CONVERT(NVARCHAR(50),ABPRI.CreateTime,120) BETWEEN @CreateBegin AND @CreateEnd ";
                }
                if (model.UpdateLoginID != null && model.UpdateLoginID.Count > 0)
                {
                    setWhere = setWhere + " AND ABPRI.UpdateLoginID in @UpdateLoginID ";
                }
                if (!string.IsNullOrEmpty(model.UpdateBegin) && !string.IsNullOrEmpty(model.UpdateEnd))
                {
                    setWhere += $" AND CONVERT(NVARCHAR(50),ABPRI.UpdateTime,120) BETWEEN @UpdateBegin AND @UpdateEnd ";
                }
                //产品类型
                if (model.PTypes != null && model.PTypes.Count > 0)
                {
                    // Keeps routings referenced by at least one product type in the list that is
                    // neither stopped nor deleted.
                    setWhere += " AND ABPRI.RoutingID IN (SELECT RoutingID FROM Aps_Bas_PType WHERE PTypeID IN @PTypes AND IsStop = 0 AND Deleted = 0) ";
                }


                // IsStop "0" limits the list to active routings. Any other value, including null,
                // adds no condition, so stopped and active routings are both listed.
                string isStop = model.IsStop == "0" ? " AND ABPRI.IsStop = '0'" : "";
                string totalStr = string.Empty;
                DataTable dataTable = new DataTable();
                // The context is disposed when this block ends. The batch drops its own temp
                // tables at its end.
                using (IDbContext dbContext = this.Manger.Resolve<IDbContextFactory>().CreateDbContext(model.ZTDBName))
                {
                    // Step one gathers each routing's process names into #WebProcessRoutingStr,
                    // and FOR XML PATH later joins them into RoutingStr. Step two fills
                    // #WebProcessRoutingTab with one row per routing, numbered by SysID; the GROUP
                    // BY merges the duplicates that the body join creates. Routings whose creator
                    // has no user row are left out by the inner join. PTypes text over 100
                    // characters is cut to 100 plus "...". The page is RowIndex
                    // (Page-1)*PageSize+1 through Page*PageSize: Page 3 with PageSize 20 gives
                    // rows 41 to 60.
                    procedureName = $@"
                                        SELECT PRB.RoutingID,ABP.ProcessName,ABP.ProcessID 
                                        INTO #WebProcessRoutingStr 
                                        FROM Aps_Bas_ProcessRoutingBody PRB  
                                        INNER JOIN Aps_Bas_Process ABP ON PRB.BodyProcessID= ABP.ProcessID  
                                        GROUP BY PRB.SortNum,PRB.RoutingID,ABP.ProcessName,ABP.ProcessID  
                                        ORDER BY PRB.SortNum;

                                        SELECT 
                                            ROW_NUMBER () OVER( ORDER BY ABPRI.SysID ) AS RowIndex,
                                            ABPRI.RoutingID,
                                            ABPRI.RoutingCode,
                                            ABPRI.RoutingName,
                                            ISNULL(Routing.RoutingStr,'') AS RoutingStr,
                                            ISNULL((SELECT CASE WHEN LEN(PTypeNames) > 100 THEN left(PTypeNames,100)+'...' ELSE PTypeNames END FROM (SELECT STUFF((SELECT ',' + PTypeName FROM Aps_Bas_PType WHERE RoutingID = ABPRI.RoutingID  AND IsStop = 0 AND Deleted = 0 FOR XML PATH('')), 1, 1, '') AS PTypeNames) t),'') AS PTypes,
                                            CU.UserName AS CreateLogin,
                                            CONVERT(NVARCHAR(50),ABPRI.CreateTime,120) AS CreateTime,
                                            GU.UserName AS UpdateLogin,
                                            CONVERT(NVARCHAR(50),ABPRI.UpdateTime,120) AS UpdateTime,
                                            CU.LoginID AS CreateLoginID,
                                            GU.LoginID AS UpdateLoginID,
                                            ABPRI.IsStop,
                                            ABPRI.Comment  
                                        INTO #WebProcessRoutingTab 
                                        FROM Aps_Bas_ProcessRoutingIndex ABPRI 
                                        LEFT JOIN (
                                            SELECT RoutingID, 
                                                STUFF((SELECT ',' + t2.ProcessName FROM #WebProcessRoutingStr t2 WHERE t2.RoutingID = t1.RoutingID FOR XML PATH('')), 1, 1, '') AS RoutingStr  
                                            FROM #WebProcessRoutingStr t1 
                                            GROUP BY RoutingID
                                        ) Routing ON Routing.RoutingID = ABPRI.RoutingID
                                        INNER JOIN Aps_Bas_ProcessRoutingBody body ON body.RoutingID = ABPRI.RoutingID
                                        INNER JOIN dbo.Aps_Sys_User CU ON CU.LoginID = ABPRI.CreateLoginID
                                        LEFT JOIN dbo.Aps_Sys_User GU ON GU.LoginID = ABPRI.UpdateLoginID
                                        WHERE 1=1 AND ABPRI.Deleted='0'  {isStop} {setWhere}
                                        GROUP BY ABPRI.SysID, 
                                            ABPRI.RoutingID,
                                            ABPRI.RoutingCode,
                                            ABPRI.RoutingName,
                                            Routing.RoutingStr,
                                            CU.UserName,
                                            ABPRI.CreateTime,
                                            GU.UserName,
                                            ABPRI.UpdateTime,
                                            CU.LoginID,
                                            GU.LoginID,
                                            ABPRI.IsStop,
                                            ABPRI.Comment;

                                        SELECT COUNT(*) total FROM #WebProcessRoutingTab;
                                        SELECT * FROM #WebProcessRoutingTab WHERE RowIndex BETWEEN {(model.Page - 1) * model.PageSize + 1} AND {model.Page * model.PageSize};
                                        DROP TABLE #WebProcessRoutingStr,#WebProcessRoutingTab;";
                    // Every named parameter is supplied here. Values whose clauses were not added
                    // are not referenced by the SQL.
                    resultDT = dbContext.ExecuteProcedureEx(procedureName, new
                    {
                        RoutingCode = model.RoutingCode,
                        RoutingName = model.RoutingName,
                        ProcessID = model.ProcessID,
                        CreateLoginID = model.CreateLoginID,
                        CreateBegin = model.CreateBegin,
                        CreateEnd = model.CreateEnd,
                        UpdateLoginID = model.UpdateLoginID,
                        UpdateBegin = model.UpdateBegin,
                        UpdateEnd = model.UpdateEnd,
                        RoutingComment = model.RoutingComment,
                        PTypes = model.PTypes
                    });
                    // The tables arrive in SELECT order: the count first, then the page. If no
                    // tables come back, total stays an empty string and the table stays empty.
                    if (resultDT.Length > 0)
                    {
                        totalStr = resultDT[0].Rows[0]["total"].ToString();
                        dataTable = resultDT[1];
                    }
                }
                // On success total is the count as a string, while the error path returns the
                // integer 0.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { total = totalStr, RoutingModels = dataTable });
            }
            catch (Exception ex)
            {
                DataTable table = new DataTable();
                int total = 0;
                // The full exception text goes only to the log. The caller gets the error code and
                // empty data.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { total = total, RoutingModels = table });
            }
        }

        /// <summary>
        /// Web，获取工序路线工序、班组(辅助-编辑、明细调用API)
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetProcessListByProcessRoute()
        {
            try
            {
                // RoutingID here is a comma-separated string of routing IDs, which the SQL splits
                // itself.
                GetProcessListByProcessRouteModel model = JsonConvert.DeserializeObject<GetProcessListByProcessRouteModel>(Param.ToString());
                DataTable tab = new DataTable();
                using (IDbContext dbContext = this.Manger.Resolve<IDbContextFactory>().CreateDbContext(model.ZTDBName))
                {

                    // Two temp tables are built first: the users allowed to report each process,
                    // and the active, undeleted defects linked to each process. The batch returns
                    // one row per body step of the requested routings. ReportWorkPermissions is
                    // '所有人' when reportworkscope is 0, the comma-joined user names when users
                    // exist, or '' when none do. DefectsItems stays NULL when a process has no
                    // defects. The ID string is split by turning "a,b" into <M>a</M><M>b</M> XML
                    // and reading each node.
                    string sql = string.Format($@"
-- 工序报工权限
SELECT WS.ProcessID, u.UserName
INTO #WebScopeList
FROM Aps_Bas_ProcessReportWorkScope WS
INNER JOIN dbo.Aps_Sys_User u ON WS.LoginID = u.LoginID;

-- 不良品列表
SELECT Abph.ProcessID, Abd.DefectsName
INTO #WebShiftGroup
FROM Aps_Bas_ProcessHaveDefects Abph
INNER JOIN Aps_Bas_Defects Abd ON abd.DefectsID = Abph.DefectsID
WHERE Abph.IsStop = '0' AND Abd.Deleted = '0' AND Abd.IsStop = '0';

SELECT 
    ABPR.processtype,
    ABPR.BodyProcessID AS processid,
    ABP.processcode AS processcode,
    ABP.processname AS processname,
    ABP.reportworkscope AS reportworkscope,
    ABP.HasDefects AS hasdefrcts,
    dbo.FN_Aps_NumberClearZero(ABPR.reportworkqtyratio) AS reportworkqtyratio,
    -- 处理报工权限的显示
    CASE 
        WHEN ABP.reportworkscope = 0 THEN '所有人'
        WHEN STUFF((
            SELECT ',' + t2.UserName
            FROM #WebScopeList t2
            WHERE t2.ProcessID = ABPR.BodyProcessID
            FOR XML PATH('')
        ), 1, 1, '') IS NULL THEN ''
        ELSE STUFF((
            SELECT ',' + t2.UserName
            FROM #WebScopeList t2
            WHERE t2.ProcessID = ABPR.BodyProcessID
            FOR XML PATH('')
        ), 1, 1, '')
    END AS ReportWorkPermissions,
    -- 连接不良品项信息
    STUFF((
        SELECT ',' +  t3.DefectsName
        FROM #WebShiftGroup t3
        WHERE t3.ProcessID = ABPR.BodyProcessID
        FOR XML PATH('')
    ), 1, 1, '') AS DefectsItems
FROM 
    Aps_Bas_ProcessRoutingBody ABPR 
LEFT JOIN 
    Aps_Bas_Process ABP ON ABPR.BodyProcessID = ABP.ProcessID
WHERE 
    ABPR.RoutingID IN (
        SELECT Split.a.value('.', 'NVARCHAR(MAX)')
        FROM (
            SELECT CAST('<M>' + REPLACE(@routingIDs, ',', '</M><M>') + '</M>' AS XML) AS Data
        ) AS A 
        CROSS APPLY Data.nodes('/M') AS Split(a)
    );

	DROP TABLE #WebShiftGroup,#WebScopeList;
                               ");
                    // Under default NULL concatenation, a null RoutingID makes the XML NULL, so no
                    // routing matches and an empty table is returned.
                    tab = dbContext.QueryDataTable(sql, new { routingIDs = model.RoutingID });
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", tab);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                // Unlike the list method, this error result carries no data object.
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
    }
}
