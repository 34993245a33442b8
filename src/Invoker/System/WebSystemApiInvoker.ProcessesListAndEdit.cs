/*
 * Serves the web process list and the process add and edit screen, against the database named by
 * ZTDBName in the JSON held in Param. WebGetProcessesList turns the optional filters into SQL and
 * runs one batch that pages the filtered processes and also returns the process user-defined field
 * definitions and every stored value. It then turns those values into extra columns named after
 * each field. WebAddOrEditProcesses rejects duplicate codes and users without the add or edit
 * limit, then builds one SQL batch that writes the process row with its report-scope users,
 * defects and user-defined values, and runs it with a single Execute call. Values spliced straight
 * into that SQL text pass through SqlEscape.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Carpa.Dependency;
using Newtonsoft.Json;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 获取工序列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetProcessesList()
        {
            try
            {
                // ZTDBName picks the database; Page and PageSize set the RowIndex range returned,
                // with Page counted from 1.
                var dto = JsonConvert.DeserializeObject<WebGetProcessesModel>(Param.ToString());
                // CountSql ends up holding the whole multi-statement batch, not only the count
                // query.
                var CountSql = string.Empty;//(总条数)
                var WhereSql = string.Empty;//查询条件
                // Paging only ever carries the optional IsStop filter, appended after the Deleted
                // check; the page itself is cut by RowIndex inside the batch.
                var Paging = string.Empty;//分页
                var Total = string.Empty;//总条数
                var LoginId = string.Empty;
                var LoginId1 = string.Empty;
                DataTable dt = new DataTable();//主表
                DataTable dt1 = new DataTable();//用户自定义基础数据
                DataTable dt2 = new DataTable();//用户基础数据


                DataTable[] dts = new DataTable[4];
                // Each active filter appends a condition ending in AND, so the chain joins onto
                // the fixed Abp.Deleted='0' that follows {0}; with no filters WhereSql stays empty
                // and all undeleted processes qualify.
                if (!string.IsNullOrEmpty(dto.ProcessCode))
                {
                    // The bound value is %code%, so this is a contains match; an empty code adds
                    // no condition at all.
                    WhereSql += "  ProcessCode like  @ProcessCode AND";
                }
                if (!string.IsNullOrEmpty(dto.ProcessName))
                {
                    WhereSql += "  ProcessName like  @ProcessName AND";
                }
                if (dto.CreateLoginID != null && dto.CreateLoginID.Count > 0)
                {
                    for (int i = 0; i < dto.CreateLoginID.Count; i++)
                    {
                        // Each ID is escaped and joined with commas, then every comma becomes ','
                        // so the outer quotes close the IN list: ["a","b"] -> "a,b" -> "a','b" ->
                        // ('a','b').
                        LoginId = LoginId + SqlEscape(dto.CreateLoginID[i]) + ",";
                    }
                    LoginId = LoginId.TrimEnd(',');
                    LoginId = LoginId.Replace(",", "','");
                    WhereSql += " Abp.CreateLoginID in ('" + LoginId + "') AND";
                }
                // Both bounds must be present or the range is ignored. CreateTime is compared as
                // text in style 120, "yyyy-mm-dd hh:mi:ss", so a date-only end bound "yyyy-mm-dd"
                // sorts before every time on that day and leaves that day out.
                if (!string.IsNullOrEmpty(dto.CreateBegin) && !string.IsNullOrEmpty(dto.CreateEnd))
                {
                    WhereSql += "  CONVERT(NVARCHAR(50),Abp.CreateTime,120) BETWEEN @CreateBegin AND @CreateEnd AND";
                }
                if (dto.UpdateLoginID != null && dto.UpdateLoginID.Count > 0)
                {
                    for (int i = 0; i < dto.UpdateLoginID.Count; i++)
                    {
                        LoginId1 = LoginId1 + SqlEscape(dto.UpdateLoginID[i]) + ",";
                    }
                    LoginId1 = LoginId1.TrimEnd(',');
                    LoginId1 = LoginId1.Replace(",", "','");
                    WhereSql += " Abp.UpdateLoginID IN('" + LoginId1 + "') AND";
                }
                if (!string.IsNullOrEmpty(dto.UpdateBegin) && !string.IsNullOrEmpty(dto.UpdateEnd))
                {
                    WhereSql += "  CONVERT(NVARCHAR(50),Abp.UpdateTime,120) BETWEEN  @UpdateBegin AND @UpdateEnd AND";
                }
                // An empty IsStop is treated as "1", so the stopped-process filter is added only
                // when IsStop is exactly "0"; any other value lists stopped and running processes
                // together.
                if (!string.IsNullOrEmpty(string.IsNullOrEmpty(dto.IsStop) ? "1" : dto.IsStop) && (string.IsNullOrEmpty(dto.IsStop) ? "1" : dto.IsStop) == "0")
                {
                    Paging = " AND Abp.IsStop='0'";
                }
                // The LIKE patterns wrap the raw input in %, so % or _ typed by the user keep
                // their wildcard meaning.
                var conditions = new
                {
                    ProcessCode = "%" + dto.ProcessCode + "%",
                    ProcessName = "%" + dto.ProcessName + "%",
                    CreateBegin = dto.CreateBegin,
                    CreateEnd = dto.CreateEnd,
                    UpdateBegin = dto.UpdateBegin,
                    UpdateEnd = dto.UpdateEnd,
                };

                // The batch loads scope user names and active, undeleted defects into temp tables,
                // selects the filtered processes into #WebBadProductTab with RowIndex numbered by
                // SysID over the filtered set only, then returns the count, the page, the
                // definitions and the values. For example Page 2 with PageSize 20 gives RowIndex
                // 21 to 40.
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(dto.ZTDBName))
                {
                    //1.查询工序列表(采用SQL分页日期类型范围查询查询)
                    CountSql = string.Format
                        (@"--工序报工权限
                                        SELECT WS.ProcessID,u.UserName INTO #WebScopeList FROM Aps_Bas_ProcessReportWorkScope WS INNER JOIN dbo.Aps_Sys_User u ON WS.LoginID = u.LoginID
                                        --不良品列表
                                        SELECT Abph.ProcessID,Abph.DefectsID,Abd.DefectsName INTO #WebShiftGroup FROM Aps_Bas_ProcessHaveDefects Abph INNER JOIN  Aps_Bas_Defects Abd ON abd.DefectsID = Abph.DefectsID
                                        WHERE Abph.IsStop='0' AND Abd.Deleted='0' AND Abd.IsStop='0' 

                                        SELECT ROW_NUMBER() OVER(ORDER BY Abp.SysID) AS RowIndex,Abp.IsStop,Abp.ProcessID,ProcessCode,ProcessName,CASE WHEN CAST(ReportWorkScope AS NVARCHAR(1)) ='0' THEN CAST(ReportWorkScope AS NVARCHAR(1)) ELSE Scope.BadStr END ReportWorkScope,ReportWorkQtyRatio,ISNULL(BadProduct.BadStr,'') DefectsName,Abp.WagePricingWay,Abp.WageByHourly,Abp.WageByBaseUnit,CU.UserName as CreateUser,
                                       CONVERT(NVARCHAR(50),Abp.CreateTime,121) CreateTime ,UU.UserName as UpdateUser,CONVERT(NVARCHAR(50),Abp.UpdateTime,121) UpdateTime,Abp.Comment INTO #WebBadProductTab FROM Aps_Bas_Process Abp 
                                        LEFT JOIN (
                                        SELECT ProcessID, STUFF(
                                        (SELECT ',' + t2.DefectsName FROM #WebShiftGroup t2 WHERE t2.ProcessID = t1.ProcessID FOR XML PATH('')), 
                                        1, 1, '') AS BadStr  FROM #WebShiftGroup t1 GROUP BY ProcessID
                                        ) BadProduct ON BadProduct.ProcessID = Abp.ProcessID
										LEFT JOIN (
										SELECT ProcessID, STUFF((SELECT ',' + t2.UserName FROM #WebScopeList t2 WHERE t2.ProcessID = t1.ProcessID FOR XML PATH('')), 1, 1, '') AS BadStr  FROM #WebScopeList t1 GROUP BY ProcessID
										) Scope ON Scope.ProcessID = Abp.ProcessID
                                        LEFT JOIN Aps_Sys_User CU ON CU.LoginID = Abp.CreateLoginID
                                        LEFT JOIN Aps_Sys_User UU ON UU.LoginID = Abp.UpdateLoginID
                                        WHERE {0}  Abp.Deleted='0' {1};

                                        SELECT COUNT(*) total FROM #WebBadProductTab;
                                        SELECT * FROM #WebBadProductTab  WHERE  RowIndex BETWEEN {2} AND {3};

                                        SELECT ASUDC.UserDefinedID,UserDefinedName,UserDefinedType FROM Aps_Sys_UserDefinedConfig_Process  ASUDC 

                                        SELECT ABPUD.ProcessID,ASUDC.UserDefinedID,ASUDC.UserDefinedName,ASUDC.UserDefinedType,ABPUD.UserDefinedValue FROM Aps_Bas_ProcessUserDefinedData ABPUD INNER JOIN Aps_Sys_UserDefinedConfig_Process ASUDC ON ASUDC.UserDefinedID = ABPUD.UserDefinedID 
                                       DROP TABLE #WebBadProductTab,#WebShiftGroup,#WebScopeList;", WhereSql, Paging, (dto.Page - 1) * dto.PageSize + 1, dto.Page * dto.PageSize);
                    // Only the SELECTs that return rows produce tables: dts[0] holds the total,
                    // dts[1] the page, dts[2] the field definitions, dts[3] the stored values for
                    // all processes, not just the page.
                    dts = dbContext.ExecuteProcedureEx(CountSql, conditions, null, null, CommandType.Text, true);
                    if (dts.Length > 0)
                    {
                        Total = dts[0].Rows[0][0].ToString();
                        // In the page rows ReportWorkScope is '0' for a process without scope and
                        // otherwise the comma-joined names of its scope users, built by FOR XML
                        // PATH with STUFF removing the leading comma; DefectsName is joined the
                        // same way, or empty.
                        dt = dts[1];
                        dt1 = dts[2];
                        dt2 = dts[3];
                    }
                    //2.拼接列表
                    var ColumnNumber = dt.Columns.Count;//原表格列数
                    // Adds one string column per field definition, named by UserDefinedName; a
                    // name already present is not added again, and values below are matched to
                    // columns by this name rather than by ID.
                    for (int i = 0; i < dt1.Rows.Count; i++)
                    {
                        string ColumnName = dt1.Rows[i]["UserDefinedName"].ToString();
                        DataColumn dtc = new DataColumn(ColumnName);
                        if (!dt.Columns.Contains(ColumnName))
                        {
                            dt.Columns.Add(dtc);
                        }
                        ColumnNumber = ColumnNumber + 1;
                    }

                    // Every stored value is checked against every page row and copied in when its
                    // ProcessID matches, so a field with no stored value for a process stays
                    // DBNull; list1 returns the definitions alongside.
                    for (int i = 0; i < dt.Rows.Count; i++)//数据
                    {
                        for (int j = 0; j < dt2.Rows.Count; j++)
                        {
                            string UDefinedName = dt2.Rows[j]["UserDefinedName"].ToString();
                            string ProcessID = dt2.Rows[j]["ProcessID"].ToString();
                            if (dt.Columns.Contains(UDefinedName) && ProcessID == dt.Rows[i]["ProcessID"].ToString())
                            {
                                string UDefinedValue = dt2.Rows[j]["UserDefinedValue"].ToString();
                                dt.Rows[i][UDefinedName] = UDefinedValue;
                            }
                        }
                    }
                    //3.返回数据
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { total = Total, list = dt, list1 = dt1 });
                }
            }
            catch (Exception ex)
            {
                // Failures return the same shape as success, with total "0" and empty tables, but
                // with the ERROR code.
                string total = "0";
                DataTable dtTom = new DataTable();
                DataTable dtUser = new DataTable();
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { total = total, list = dtTom, list1 = dtUser });
            }
        }

        /// <summary>
        /// web新增/编辑工序权限管理
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebAddOrEditProcesses()
        {
            try
            {
                // Type picks the path: "1" or "2" adds a process, "0" edits one; any other value
                // builds no SQL.
                var dto = JsonConvert.DeserializeObject<WebAddOrEditProcessesModel>(Param.ToString());
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(dto.ZTDBName))
                {
                    var SQL = string.Empty;
                    string HasDefects = "0";
                    string ReportWorkScope = "0";
                    // A null BadProductsList or ReportWorkScope throws here and ends in the catch.
                    // The flags become "1" when their list has entries and are spliced into the
                    // process row.
                    if (dto.BadProductsList.Count > 0)
                    {
                        HasDefects = "1";
                    }
                    if (dto.ReportWorkScope.Count > 0)
                    {
                        ReportWorkScope = "1";
                    }
                    // Empty numeric inputs default to "0" before binding; WagePricingWay gets no
                    // default.
                    if (string.IsNullOrEmpty(dto.ReportWorkQtyRatio))
                    {
                        dto.ReportWorkQtyRatio = "0";
                    }
                    if (string.IsNullOrEmpty(dto.WageByHourly))
                    {
                        dto.WageByHourly = "0";
                    }
                    if (string.IsNullOrEmpty(dto.WageByBaseUnit))
                    {
                        dto.WageByBaseUnit = "0";
                    }
                    //新增校验编号是否已存在
                    string condition = "";
                    // On edit the process's own row is excluded, so keeping its code does not
                    // count as a duplicate; only undeleted processes are checked.
                    if (dto.Type == "0")
                    {
                        condition = " AND ProcessID !='" + SqlEscape(dto.ProcessID) + "'";
                    }
                    int count = dbContext.QueryFirstOrDefault<int>("SELECT COUNT(*) FROM Aps_Bas_Process WHERE 1=1 " + condition + " AND ProcessCode ='" + SqlEscape(dto.ProcessCode) + "' AND Deleted = '0'");
                    // The duplicate check runs before the permission check, so a repeated code is
                    // reported as CodeRepeat even to a user without the limit.
                    if (count > 0)
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "", "", "CodeRepeat");
                    }
                    //新增修改功能权限校验
                    if (dto.Type == "1" || dto.Type == "2")
                    {
                        // LimitValue is cast to int, and QueryFirstOrDefault gives 0 when no row
                        // exists, so a missing row and a zero value both deny; a value that does
                        // not convert makes the query fail into the catch.
                        string UserLimitSql = string.Format(@"select CAST(LimitValue as int) from Aps_Sys_UserLimit where LimitID='PC_Process_Add' AND LoginID=@LoginID");
                        int UserLimitCount = dbContext.QueryFirstOrDefault<int>(UserLimitSql, new { LoginID = dto.LoginID });
                        if (UserLimitCount == 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "当前用户没有工序新增权限", "", "当前用户没有工序新增权限");
                        }
                        //插入主表
                        SQL += string.Format
                            (@"DECLARE @ProcessID NVARCHAR(50);SET @ProcessID = LEFT(CAST(NEWID() AS VARCHAR(50)),13);
INSERT INTO Aps_Bas_Process(ProcessID,ProcessCode,ProcessName,ReportWorkScope,HasDefects,ReportWorkQtyRatio,WagePricingWay,WageByHourly,WageByBaseUnit,CreateTime,CreateLoginID,Comment,UpdateTime,UpdateLoginID)
VALUES(@ProcessID,@ProcessCode,@ProcessName,'{0}','{1}',@ReportWorkQtyRatio,@WagePricingWay,@WageByHourly,@WageByBaseUnit,CONVERT(NVARCHAR(50), GETDATE(),121),'{2}',@Comment,null,'');", ReportWorkScope, HasDefects, SqlEscape(dto.LoginID));
                        //插入工序报工作用域表(报工权限)
                        if (dto.ReportWorkScope.Count > 0)
                        {
                            // The child inserts use @ProcessID, the batch variable the process
                            // insert above sets to the first 13 characters of a NEWID(), so they
                            // must run in the same batch as that insert. Each scope user gets its
                            // own row.
                            foreach (var reportWorkScope in dto.ReportWorkScope)
                            {
                                SQL += string.Format($"INSERT INTO Aps_Bas_ProcessReportWorkScope(ProcessID,LoginID,CreateTime,UpdateTime) VALUES(@ProcessID,'{ SqlEscape(reportWorkScope.LoginID)}',CONVERT(NVARCHAR(50), GETDATE(),121),null);");
                            }
                        }
                        //插入工序有不良品表
                        if (dto.BadProductsList.Count > 0)
                        {
                            foreach (var badProducts in dto.BadProductsList)
                            {
                                // One defect row per submitted DefectsID, with the ID escaped and
                                // spliced in as a literal.
                                SQL += string.Format("INSERT INTO Aps_Bas_ProcessHaveDefects(ProcessID,DefectsID,CreateTime,UpdateTime) VALUES(@ProcessID,'" + SqlEscape(badProducts.DefectsID) + "',CONVERT(NVARCHAR(50), GETDATE(),121),null);");
                            }
                        }
                        //插入自定义数据表
                        if (dto.UserDefinedList.Count > 0)
                        {
                            // Every submitted field value is inserted, including empty ones.
                            foreach (var userDefined in dto.UserDefinedList)
                            {
                                SQL += string.Format("INSERT INTO Aps_Bas_ProcessUserDefinedData(ProcessID,UserDefinedID,UserDefinedValue,CreateTime,UpdateTime) VALUES(@ProcessID,'" + SqlEscape(userDefined.UserDefinedID) + "','" + SqlEscape(userDefined.UserDefinedValue) + "',CONVERT(NVARCHAR(50), GETDATE(),121),null)");
                            }
                        }
                    }
                    else if (dto.Type == "0")//编辑
                    {
                        // Same rule as the add path, but checked against the edit limit.
                        string UserLimitSql = string.Format(@"select CAST(LimitValue as int) from Aps_Sys_UserLimit where LimitID='PC_Process_Edit' AND LoginID=@LoginID");
                        int UserLimitCount = dbContext.QueryFirstOrDefault<int>(UserLimitSql, new { LoginID = dto.LoginID });
                        if (UserLimitCount == 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "当前用户没有工序编辑权限", "", "当前用户没有工序编辑权限");
                        }
                        //更新主表
                        SQL += string.Format
                            (@"UPDATE Aps_Bas_Process SET ProcessCode= @ProcessCode,ProcessName= @ProcessName,ReportWorkScope='{2}',HasDefects='{3}',ReportWorkQtyRatio= @ReportWorkQtyRatio,WagePricingWay=@WagePricingWay,WageByHourly= @WageByHourly,WageByBaseUnit= @WageByBaseUnit,
UpdateTime=CONVERT(NVARCHAR(50), GETDATE(),120),UpdateLoginID='{1}',Comment = @Comment WHERE ProcessID=@ProcessID1;", dto.ProcessID, SqlEscape(dto.LoginID), ReportWorkScope, HasDefects);
                        //修改工序报工作用域表(报工权限)
                        SQL += string.Format("DELETE FROM Aps_Bas_ProcessReportWorkScope WHERE ProcessID = @ProcessID1;");
                        // Scope users are replaced wholesale: the DELETE above clears them and
                        // this loop reinserts the submitted list, so an empty list leaves the
                        // process with none.
                        if (dto.ReportWorkScope.Count > 0)
                        {
                            foreach (var reportWorkScope in dto.ReportWorkScope)
                            {
                                SQL += string.Format($"INSERT INTO Aps_Bas_ProcessReportWorkScope(ProcessID,LoginID,CreateTime,UpdateTime) VALUES(@ProcessID1,'{ SqlEscape(reportWorkScope.LoginID)}',CONVERT(NVARCHAR(50), GETDATE(),120),CONVERT(NVARCHAR(50), GETDATE(),120));");
                            }
                        }
                        //修改工序有不良品表
                        SQL += string.Format("DELETE FROM Aps_Bas_ProcessHaveDefects WHERE ProcessID ='" + SqlEscape(dto.ProcessID) + "';");
                        // Defects follow the same delete-then-reinsert rule as scope users.
                        if (dto.BadProductsList.Count > 0)
                        {
                            foreach (var badProducts in dto.BadProductsList)
                            {
                                SQL += string.Format("INSERT INTO Aps_Bas_ProcessHaveDefects(ProcessID,DefectsID,CreateTime,UpdateTime) VALUES(@ProcessID1,'" + SqlEscape(badProducts.DefectsID) + "',CONVERT(NVARCHAR(50), GETDATE(),120),CONVERT(NVARCHAR(50), GETDATE(),120));");
                            }
                        }
                        //修改自定义数据表
                        if (dto.UserDefinedList.Count > 0)
                        {
                            // Values are upserted per field: an existing value for this process
                            // and field is updated, a missing one inserted; fields left out of the
                            // list keep their stored value.
                            foreach (var userDefined in dto.UserDefinedList)
                            {
                                SQL += string.Format(@"  IF EXISTS (SELECT 1 FROM Aps_Bas_ProcessUserDefinedData WHERE ProcessID =@ProcessID1 AND UserDefinedID ='" + SqlEscape(userDefined.UserDefinedID) + @"')
									BEGIN
										UPDATE Aps_Bas_ProcessUserDefinedData SET UserDefinedValue='" + SqlEscape(userDefined.UserDefinedValue) + @"',UpdateTime=CONVERT(NVARCHAR(50), GETDATE(),120) WHERE ProcessID='" + SqlEscape(dto.ProcessID) + "' AND UserDefinedID ='" + SqlEscape(userDefined.UserDefinedID) + @"'
									END
									ELSE
									BEGIN
										INSERT INTO Aps_Bas_ProcessUserDefinedData(ProcessID,UserDefinedID,UserDefinedValue,CreateTime,UpdateTime) VALUES(@ProcessID1,'" + SqlEscape(userDefined.UserDefinedID) + "','" + SqlEscape(userDefined.UserDefinedValue) + @"',CONVERT(NVARCHAR(50), GETDATE(),121),null)
									END;");
                            }
                        }
                    }
                    // ProcessID1 is used only by the edit statements; the add path relies on the
                    // @ProcessID variable declared inside the batch.
                    var conditions = new
                    {
                        ProcessID1 = dto.ProcessID,
                        ProcessCode = dto.ProcessCode,
                        ProcessName = dto.ProcessName,
                        ReportWorkQtyRatio = dto.ReportWorkQtyRatio,
                        WagePricingWay = dto.WagePricingWay,
                        WageByHourly = dto.WageByHourly,
                        WageByBaseUnit = dto.WageByBaseUnit,
                        Comment = dto.Comment,
                    };

                    //执行新增编辑相关表（主表工序，工序报工作用域(报工权限)，工序有不良品，工序自定义数据）
                    if (dbContext.Execute(SQL, conditions) > 0)
                    {
                        // Success is judged by the row count Execute returns for the whole batch;
                        // the statements run with no explicit transaction.
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "success");
                    }
                    else
                    {
                        // A zero count, such as an edit whose ProcessID matches no row and a batch
                        // with nothing else to write, lands here.
                        return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
                    }
                }
            }
            catch (Exception ex)
            {
                // Bad JSON, null lists and failed statements all end here: the exception is logged
                // and a bare ERROR result returned.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlEscape(object value)
        {
            // Doubles each single quote so the value stays inside a '...' SQL literal, e.g. it's
            // -> it''s; a null becomes an empty string, since Convert.ToString returns an empty
            // string for a null object.
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
