/*
 * Serves two web-facing wage configuration operations on a partial invoker class, each reading its
 * JSON request from Param and opening a database context named by the request's ZTDBName.
 * WebGetWagesConfig builds optional filters into one batch that fills a temp table and returns a
 * total plus one page of rows. WebAddOrEditWagesConfig checks the caller's add or edit right,
 * blocks duplicates among active rows, derives a wages type from which fields are filled, then
 * inserts or updates one row. Both methods log any exception and return ERROR.
 */
using FendeLin.SDK;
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
        /// PC工资管理查询
        /// </summary>
        public ExecuteResult WebGetWagesConfig()
        {
            try
            {
                // Each list filter below is only applied when its list has items; an empty list
                // adds nothing, so the query then covers every row for that column.
                WebGetWagesConfigModel requestModel = JsonConvert.DeserializeObject<WebGetWagesConfigModel>(Param.ToString());
                string sql = string.Empty;
                string strWhere = string.Empty;
                DataTable[] dataResult = new DataTable[2];
                string strPtypeID = "";
                string strProcessID = "";
                string strWagePricingWay = "";
                string strCreateLoginID = "";
                string strUpdateLoginID = "";
                string strTotal = "0";
                DataTable dt = new DataTable() { };
                if (requestModel.PtypeID.Count > 0)
                {
                    for (int i = 0; i < requestModel.PtypeID.Count; i++)
                    {
                        // Doubles any single quote so each value stays inside its quoted SQL
                        // literal, then appends a trailing comma separator.
                        strPtypeID = strPtypeID + (requestModel.PtypeID[i] + "").Replace("'", "''") + ",";
                    }
                    strPtypeID = strPtypeID.TrimEnd(',');
                    // Turns the joined list into quoted literals, e.g. ["A","B"] becomes "A,B,"
                    // then "A,B" then "A','B", which yields IN('A','B') once wrapped below.
                    strPtypeID = strPtypeID.Replace(",", "','");
                    strWhere = strWhere + " AND  P.PTypeID IN('" + strPtypeID + "') ";
                }
                if (requestModel.ProcessID.Count > 0)
                {
                    for (int i = 0; i < requestModel.ProcessID.Count; i++)
                    {
                        strProcessID = strProcessID + (requestModel.ProcessID[i] + "").Replace("'", "''") + ",";
                    }
                    strProcessID = strProcessID.TrimEnd(',');
                    strProcessID = strProcessID.Replace(",", "','");
                    strWhere = strWhere + " AND ABP.ProcessID IN('" + strProcessID + "')";
                }
                if (requestModel.WagePricingWay.Count > 0)
                {
                    for (int i = 0; i < requestModel.WagePricingWay.Count; i++)
                    {
                        strWagePricingWay = strWagePricingWay + (requestModel.WagePricingWay[i] + "").Replace("'", "''") + ",";
                    }
                    strWagePricingWay = strWagePricingWay.TrimEnd(',');
                    strWagePricingWay = strWagePricingWay.Replace(",", "','");
                    strWhere = strWhere + " AND ABW.WagePricingWay IN('" + strWagePricingWay + "')";
                }
                if (requestModel.CreateLoginID.Count > 0)
                {
                    for (int i = 0; i < requestModel.CreateLoginID.Count; i++)
                    {
                        strCreateLoginID = strCreateLoginID + (requestModel.CreateLoginID[i] + "").Replace("'", "''") + ",";
                    }
                    strCreateLoginID = strCreateLoginID.TrimEnd(',');
                    strCreateLoginID = strCreateLoginID.Replace(",", "','");
                    strWhere = strWhere + " AND ABW.CreateLoginID IN('" + strCreateLoginID + "')";
                }
                if (requestModel.UpdateLoginID.Count > 0)
                {
                    for (int i = 0; i < requestModel.UpdateLoginID.Count; i++)
                    {
                        strUpdateLoginID = strUpdateLoginID + (requestModel.UpdateLoginID[i] + "").Replace("'", "''") + ",";
                    }
                    strUpdateLoginID = strUpdateLoginID.TrimEnd(',');
                    strUpdateLoginID = strUpdateLoginID.Replace(",", "','");
                    strWhere = strWhere + " AND ABW.UpdateLoginID IN('" + strUpdateLoginID + "')";
                }
                // Both bounds must be present or the range is skipped. The bounds are compared as
                // text against the style-120 string, so they only order correctly when sent in
                // that same form.
                if (!string.IsNullOrEmpty(requestModel.CreateBegin) && !string.IsNullOrEmpty(requestModel.CreateEnd))
                {
                    strWhere += " AND CONVERT(NVARCHAR(50),ABW.CreateTime,120) BETWEEN @CreateBegin AND @CreateEnd ";
                }
                if (!string.IsNullOrEmpty(requestModel.UpdateBegin) && !string.IsNullOrEmpty(requestModel.UpdateEnd))
                {
                    strWhere += " AND CONVERT(NVARCHAR(50),ABW.UpdateTime,120) BETWEEN @UpdateBegin AND @UpdateEnd ";
                }
                string isStopSql = "";
                // Only the value "0" restricts results to active rows; any other value, including
                // null, returns stopped and active rows alike.
                if (requestModel.IsStop == "0")
                {
                    isStopSql = " AND ABW.IsStop = '0'";
                }
                // The database is chosen per request by ZTDBName, and the context is disposed when
                // the block ends.
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(requestModel.ZTDBName))
                {
                    {
                        // ROW_NUMBER over SysID gives each filtered row a stable 1-based index.
                        // The SELECT INTO returns no result set, so the batch yields two tables:
                        // the count and the page. With Page 3 and PageSize 20 the page covers
                        // RowIndex 41 to 60. The temp table is dropped at the end of the same
                        // batch.
                        sql = $@"SELECT ROW_NUMBER() OVER(ORDER BY ABW.SysID) AS RowIndex,ABW.WagesID,ABW.IsStop,p.PtypeID,p.PtypeCode PUserCode,p.PtypeName  PFullname,P.Standard,BPU.UnitID AS UnitID,BPU.UnitName AS UnitName,ABP.ProcessID,ABP.ProcessName,ABW.WagePricingWay,ABW.WagesPrice,
                                     CONVERT(NVARCHAR(50),ABW.CreateTime,120) CreateTime,CONVERT(NVARCHAR(50),ABW.UpdateTime,120) UpdateTime,ABW.CreateLoginID,ABW.UpdateLoginID,CreateId.UserName AS CreateName,UpdateId.LoginID,UpdateId.UserName AS UpdateName,ABW.Comment INTO #WebWagesConfigTab FROM Aps_Bas_WagesConfig ABW 
                                    LEFT JOIN dbo.Aps_Bas_PType P ON ABW.PTypeID = P.PtypeID 
                                    LEFT JOIN Aps_Bas_Unit BPU ON BPU.UnitID = ABW.UnitID
                                    LEFT JOIN Aps_Bas_Process ABP ON ABP.ProcessID = ABW.ProcessID
                                    LEFT JOIN dbo.Aps_Sys_User CreateId ON CreateId.LoginID = ABW.CreateLoginID
                                    LEFT JOIN dbo.Aps_Sys_User UpdateId ON UpdateId.LoginID = ABW.UpdateLoginID
                                    WHERE 1=1 {isStopSql}{strWhere};
                                    SELECT COUNT(*) total FROM #WebWagesConfigTab WHERE 1=1 ;
                                    SELECT * FROM #WebWagesConfigTab WHERE RowIndex  BETWEEN {(requestModel.Page - 1) * requestModel.PageSize + 1} AND {requestModel.Page * requestModel.PageSize};DROP TABLE #WebWagesConfigTab;";
                        // Only the date bounds go in as parameters; the list filters are already
                        // inlined into the SQL text.
                        dataResult = dbContext.ExecuteProcedureEx(sql, new { CreateBegin = requestModel.CreateBegin, CreateEnd = requestModel.CreateEnd, UpdateBegin = requestModel.UpdateBegin, UpdateEnd = requestModel.UpdateEnd });
                        if (dataResult.Length > 0)
                        {
                            // Table 0 holds the single COUNT row and table 1 the current page. The
                            // total is returned as a string.
                            strTotal = dataResult[0].Rows[0]["total"].ToString();
                            dt = dataResult[1];
                            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { Total = strTotal, Data = dt });
                        }
                    }
                }
                // Reached only when the batch returns no tables. The caller then gets a plain
                // ERROR with no data.
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
            catch (Exception ex)
            {
                // On failure an empty table is returned with ERROR, so callers still receive a
                // data object.
                DataTable dt = new DataTable() { };
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", dt);
            }
        }
        /// <summary>
        /// PC工资配置 新增 或 编辑
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebAddOrEditWagesConfig()
        {
            try
            {
                // Type "1" means add; every other value, including null, is treated as an edit of
                // the row named by WageID.
                WebAddOrEditWagesConfig requestModel = JsonConvert.DeserializeObject<WebAddOrEditWagesConfig>(Param.ToString());
                string sql = string.Empty;
                string allParameterSql = "";
                int wagesType = 0;
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(requestModel.ZTDBName))
                {
                    if (requestModel.Type == "1")
                    {
                        //1.判断当前用户是否有工资配置新增能力
                        string sql1 = string.Format("select CAST(LimitValue as int) from Aps_Sys_UserLimit where LimitID='PC_WagesConfig_Add' AND LoginID=@LoginID");
                        // QueryFirstOrDefault yields 0 when the user has no limit row, so a
                        // missing entry is treated the same as a denied right.
                        int result = dbContext.QueryFirstOrDefault<int>(sql1, new { LoginID = requestModel.LoginID });
                        if (result == 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "当前用户没有工资配置新增权限", "", "当前用户没有工资配置新增权限");
                        }
                    }
                    else
                    {
                        //2.判断当前用户是否有工资配置编辑能力
                        string sql1 = string.Format("select CAST(LimitValue as int) from Aps_Sys_UserLimit where LimitID='PC_WagesConfig_Edit' AND LoginID=@LoginID");
                        int result = dbContext.QueryFirstOrDefault<int>(sql1, new { LoginID = requestModel.LoginID });
                        if (result == 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "当前用户没有工资配置编辑权限", "", "当前用户没有工资配置编辑权限");
                        }
                    }
                    // When editing, the row being edited is excluded from the duplicate counts so
                    // it does not collide with itself.
                    if (requestModel.Type != "1")
                    {
                        allParameterSql = " AND WagesID !=@WagesID";
                    }
                    //配置类型: 1: 产品+计量单位+工序+计价方式；2:工序+计价方式；
                    //3：产品+计量单位+计价方式；4：计价方式
                    #region 校验唯一性
                    if (String.IsNullOrEmpty(requestModel.PtypeID))
                    {
                        // Empty or null keys are normalised to "" so the parameters below compare
                        // against empty strings rather than NULL, and the branch tests treat both
                        // the same way.
                        requestModel.PtypeID = "";
                    }
                    if (String.IsNullOrEmpty(requestModel.UnitID))
                    {
                        requestModel.UnitID = "";
                    }
                    if (String.IsNullOrEmpty(requestModel.ProcessID))
                    {
                        requestModel.ProcessID = "";
                    }
                    if (String.IsNullOrEmpty(requestModel.WagePricingWay))
                    {
                        requestModel.WagePricingWay = "";
                    }
                    if (String.IsNullOrEmpty(requestModel.WagesPrice))
                    {
                        // A missing price is stored as "0".
                        requestModel.WagesPrice = "0";
                    }
                    // One parameter object serves whichever duplicate check runs below; WagesID is
                    // only referenced when allParameterSql was added for an edit.
                    var checkParam = new { PTypeID = requestModel.PtypeID, UnitID = requestModel.UnitID, ProcessID = requestModel.ProcessID, WagePricingWay = requestModel.WagePricingWay, WagesID = requestModel.WageID };
                    // Branches are tested from most to fewest filled fields, so the full
                    // four-field case is caught before its subset case. For example, PtypeID "P",
                    // UnitID "U", empty ProcessID and WagePricingWay "W" falls to type 3. When
                    // WagePricingWay is empty, no branch matches, wagesType stays 0 and no
                    // duplicate check runs.
                    if (!String.IsNullOrEmpty(requestModel.PtypeID) && !String.IsNullOrEmpty(requestModel.UnitID) && !String.IsNullOrEmpty(requestModel.ProcessID) && !String.IsNullOrEmpty(requestModel.WagePricingWay))
                    {
                        wagesType = 1;
                        // Counts only active rows (IsStop '0') with the same key values; any match
                        // rejects the save with a message naming the configuration type.
                        sql = string.Format("SELECT COUNT(1) FROM Aps_Bas_WagesConfig WHERE PTypeID =@PTypeID AND UnitID =@UnitID AND ProcessID=@ProcessID AND WagePricingWay =@WagePricingWay AND IsStop ='0'  " + allParameterSql);
                        if (dbContext.QueryFirstOrDefault<int>(sql, checkParam) > 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "已存在工资类型为【产品、计量单位、工序、计价方式】的数据");
                        }
                    }
                    else if (!String.IsNullOrEmpty(requestModel.PtypeID) && !String.IsNullOrEmpty(requestModel.UnitID) && !String.IsNullOrEmpty(requestModel.WagePricingWay))
                    {
                        // Product, unit and pricing way are filled but no process, so this is
                        // wages type 3.
                        wagesType = 3;
                        sql = string.Format("SELECT COUNT(1) FROM Aps_Bas_WagesConfig WHERE PTypeID =@PTypeID AND  UnitID=@UnitID AND ProcessID=@ProcessID AND WagePricingWay =@WagePricingWay AND IsStop ='0' " + allParameterSql);
                        if (dbContext.QueryFirstOrDefault<int>(sql, checkParam) > 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "已存在工资类型为【产品、计量单位、计价方式】的数据");
                        }
                    }
                    else if (!String.IsNullOrEmpty(requestModel.ProcessID) && !String.IsNullOrEmpty(requestModel.WagePricingWay))
                    {
                        // Process and pricing way are filled without the full product and unit
                        // pair, so this is wages type 2.
                        wagesType = 2;
                        sql = string.Format("SELECT COUNT(1) FROM Aps_Bas_WagesConfig WHERE  PTypeID =@PTypeID AND  UnitID=@UnitID AND ProcessID=@ProcessID AND WagePricingWay =@WagePricingWay AND IsStop ='0' " + allParameterSql);
                        if (dbContext.QueryFirstOrDefault<int>(sql, checkParam) > 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "已存在工资类型为【工序、计价方式】的数据");
                        }
                    }
                    else if (!String.IsNullOrEmpty(requestModel.WagePricingWay))
                    {
                        // Only the pricing way is filled, so this is wages type 4.
                        wagesType = 4;
                        sql = string.Format("SELECT COUNT(1) FROM Aps_Bas_WagesConfig WHERE PTypeID =@PTypeID AND  UnitID=@UnitID AND ProcessID=@ProcessID AND  WagePricingWay =@WagePricingWay AND IsStop ='0' " + allParameterSql);
                        if (dbContext.QueryFirstOrDefault<int>(sql, checkParam) > 0)
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "已存在工资类型为【计价方式】的数据");
                        }
                    }
                    #endregion
                    if (requestModel.Type == "1")//新增
                    {
                        // The new WagesID is the first 13 characters of a fresh GUID. The creator
                        // is recorded, while UpdateLoginID starts as '' and UpdateTime as null
                        // until the first edit. CreateTime is written as a style-121 string.
                        sql = string.Format(@"INSERT INTO Aps_Bas_WagesConfig(WagesID,WagesType,PTypeID,UnitID,ProcessID,WagePricingWay,WagesPrice,CreateLoginID,CreateTime,UpdateLoginID,UpdateTime,Comment)
                                              VALUES(LEFT(CAST(NEWID() AS VARCHAR(50)),13),@WagesType,@PTypeID,@UnitID,@ProcessID,@WagePricingWay,@WagesPrice,@CreateLoginID,CONVERT(NVARCHAR(50),GETDATE(),121),'',null,@Comment);");
                    }
                    else//编辑
                    {
                        // The update targets the row matching WagesID and recomputes WagesType
                        // from the fields just validated. It also stamps the editor and the
                        // current time.
                        sql = string.Format(@"UPDATE Aps_Bas_WagesConfig SET Comment = @Comment,PTypeID= @PTypeID,UnitID = @UnitID,ProcessID = @ProcessID,WagePricingWay = @WagePricingWay,WagesPrice = @WagesPrice,UpdateLoginID = @UpdateLoginID,UpdateTime = CONVERT(NVARCHAR(50),GETDATE(),121),WagesType = @WagesType WHERE WagesID = @WagesID");
                    }
                    // Both login parameters are supplied so the same object fits either statement.
                    // Zero affected rows, for example an edit whose WagesID matches no row, falls
                    // through to ERROR.
                    if (dbContext.Execute(sql, new { WagesID = requestModel.WageID, PTypeID = requestModel.PtypeID, UnitID = requestModel.UnitID, ProcessID = requestModel.ProcessID, WagePricingWay = requestModel.WagePricingWay, WagesPrice = requestModel.WagesPrice, CreateLoginID = requestModel.LoginID, UpdateLoginID = requestModel.LoginID, WagesType = wagesType, Comment = requestModel.Comment }) > 0)
                    {
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "success");
                    }
                }
                // Reached when no row was inserted or updated. The caller gets a plain ERROR
                // without a message.
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
            catch (Exception ex)
            {
                // Any exception is logged in full. The caller only sees a bare ERROR.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
    }
}
