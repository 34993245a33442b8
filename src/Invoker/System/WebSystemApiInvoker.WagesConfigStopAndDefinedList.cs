/*
 * Two web actions on a partial invoker, each reading its JSON input from Param and opening a
 * database context named by the input's ZTDBName. WebStopOrDeleteWagesConfig builds one statement
 * over a list of wage IDs, checks a per-user permission row in Aps_Sys_UserLimit, and only then
 * runs that statement. WebGetDefinedList picks one of three user-defined config tables by Type and
 * runs a single batch that returns a total count and the rows. Both actions log any exception and
 * return an ERROR result instead of throwing.
 */
namespace TelriDor.MiniAppService.Invoker.System
{
    using TelriDor.MiniAppService.Dto;
    using TelriDor.MiniAppService.Dto.Enum.WeChat;
    using TelriDor.MiniAppService.Invoker.Basic;    
    using Newtonsoft.Json;
    using TelriDor.DbConnection;
    using global::System.Data;
    using TelriDor.MiniAppService.Dto.Input.System.Web;

    /// <summary>
    /// web System 模块调用
    /// </summary>
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 停用或删除工资配置
        /// </summary>
        /// <returns>停用或删除工资配置</returns>
        public ExecuteResult WebStopOrDeleteWagesConfig()
        {
            ExecuteResult res = null;
            try
            {
                // A null or missing WageIDList makes the Count call below throw, which ends in the
                // generic ERROR result from the catch block.
                WebStopOrDeleteWagesConfig wotModel = JsonConvert.DeserializeObject<WebStopOrDeleteWagesConfig>(Param.ToString());
                string sSql = string.Empty;
                string sWagesIDList = "";
                if (wotModel.WageIDList.Count > 0)
                {
                    foreach (WebStopOrDeleteWagesConfigInfo info in wotModel.WageIDList)
                    {
                        // Each ID gets its single quotes doubled and a trailing comma, e.g. IDs 12
                        // and 3 give "12,3,".
                        sWagesIDList += (info.WageID + "").Replace("'", "''") + ",";
                    }

                    sWagesIDList = sWagesIDList.TrimEnd(',');
                    // Continuing the example, "12,3" becomes "12','3", which the surrounding
                    // IN('...') turns into IN('12','3'). An empty list leaves the string empty,
                    // giving IN(''), which matches only an empty WagesID.
                    sWagesIDList = sWagesIDList.Replace(",", "','");
                }
                
                // Type "0" means delete. Any other value, including null, takes the stop branch,
                // which writes State into IsStop.
                if (wotModel.Type=="0")
                {
                    sSql = string.Format(@" DELETE FROM  Aps_Bas_WagesConfig WHERE WagesID IN('" + sWagesIDList + "');");
                }
                else
                {
                    // Style 121 stores UpdateTime as text like yyyy-mm-dd hh:mi:ss.mmm. LoginID
                    // and State are bound as parameters when the statement runs further down.
                    sSql = string.Format(@"UPDATE Aps_Bas_WagesConfig SET UpdateLoginID=@LoginID,UpdateTime=CONVERT(NVARCHAR(50), GETDATE(),121) ,IsStop=@State WHERE WagesID IN('" + sWagesIDList + "');");
                }

                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(wotModel.ZTDBName))
                {
                    // The SQL is already built, but it runs only after the matching permission
                    // check passes. Delete checks PC_WagesConfig_Del and stop checks
                    // PC_WagesConfig_Stop.
                    if (wotModel.Type=="0")
                    {
                        string sIsExistUser = string.Format(@"select CAST(LimitValue as int) from Aps_Sys_UserLimit where LimitID='PC_WagesConfig_Del' AND LoginID=@LoginID");
                        var iIsExistUser = dbContext.QueryFirstOrDefault<int>(sIsExistUser, new { LoginID = wotModel.LoginID });
                        // A LimitValue of 0 rejects the request before anything is changed.
                        if (iIsExistUser == 0)
                        {
                            res = new ExecuteResult(ResCodeEnum.ERROR, "当前用户没有工资配置删除权限", "", "当前用户没有工资配置删除权限");
                            return res;
                        }

                    }
                    else
                    {
                        string sIsExistUser = string.Format(@"select CAST(LimitValue as int) from Aps_Sys_UserLimit where LimitID='PC_WagesConfig_Stop' AND LoginID=@LoginID");
                        var iIsExistUser = dbContext.QueryFirstOrDefault<int>(sIsExistUser, new { LoginID = wotModel.LoginID });
                        if (iIsExistUser == 0)
                        {
                            res = new ExecuteResult(ResCodeEnum.ERROR, "当前用户没有工资配置停用权限", "", "");
                            return res;
                        }
                    }
                    // Success depends on the affected row count, so IDs that match no row report
                    // "error" even when no exception occurred.
                    if (dbContext.Execute(sSql, new { LoginID = wotModel.LoginID, State = wotModel.State }) > 0)
                    {
                        res = new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "success");
                    }
                    else
                    {
                        res = new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
                    }
                }
            }
            catch (global::System.Exception exp)
            {
                this.Logger.Error(exp.ToString());
                // This result carries no message text, unlike the permission failures above.
                res = new ExecuteResult(ResCodeEnum.ERROR);
            }

            return res;
        }

        /// <summary>
        /// 获取自定义列表
        /// </summary>
        /// <returns>自定义列表</returns>
        public ExecuteResult WebGetDefinedList()
        {
            try
            {
                WebGetDefinedList Model = JsonConvert.DeserializeObject<WebGetDefinedList>(Param.ToString());
                string sSql = string.Empty;
                string Tablename = string.Empty;
                string t = string.Empty;
                // Slot 0 receives the count result set and slot 1 the row set, in the order the
                // batch selects them.
                DataTable[] dts=new DataTable[2];
                string recordCount = string.Empty;
                DataTable nc = new DataTable();
                // Only "WorkBill", "ReportWork" and "Process" build a query. For any other Type,
                // sSql stays empty when it is executed.
                if (Model.Type== "WorkBill")
                {
                    Tablename = "Aps_Sys_UserDefinedConfig_WorkOrder";
                    // Unlike the other two types, this query left-joins
                    // WorkUserDefinedAssociationView. The label comes from AssociationBaseInfo
                    // when AssociationObject is 'BaseInfo', otherwise from the view. The inner
                    // join on Aps_Sys_User drops configs whose creator has no user row.
                    sSql = string.Format(@"SELECT ROW_NUMBER() OVER(ORDER BY ASUD.SysID) AS RowIndex,UserDefinedID,UserDefinedName,UserDefinedType,MustInput,MultiRow,Decimals,GuideText,HintText,DefaultCurrentTime as CurrentTime,DateTimeFormat,CONVERT(nvarchar(50),ASUD.CreateTime,120) CreateTime ,ASUD.CreateLoginID,CONVERT(nvarchar(50),ASUD.UpdateTime,120) UpdateTime,CreateUser.UserName,ASUD.AssociationObject,ASUD.AssociationBillFieldLocation,ASUD.AssociationBillFieldID,CASE WHEN ASUD.AssociationObject='BaseInfo' THEN ASUD.AssociationBaseInfo ELSE wv.label END AS associationbillfieldlabel  into #WebDeginedTab FROM {0} ASUD 
                                            INNER JOIN dbo.Aps_Sys_User  CreateUser ON ASUD.CreateLoginID = CreateUser.LoginID 
                                            LEFT JOIN dbo.WorkUserDefinedAssociationView wv ON wv.AssociationObject=ASUD.AssociationObject AND wv.AssociationBillFieldLocation=ASUD.AssociationBillFieldLocation AND wv.value=ASUD.AssociationBillFieldID; --创建的视图
                                      SELECT COUNT(*) FROM #WebDeginedTab; SELECT * FROM #WebDeginedTab ", Tablename);

                }
               else if (Model.Type == "ReportWork")
                {
                    Tablename = "Aps_Sys_UserDefinedConfig_ReportWork";
                    // RowIndex numbers rows 1..n by SysID. The rows are stored in a temp table so
                    // the count and the row set come from the same snapshot within one batch.
                    sSql = string.Format(@"SELECT ROW_NUMBER() OVER(ORDER BY ASUD.SysID) AS RowIndex,UserDefinedID,UserDefinedName,UserDefinedType,MustInput,MultiRow,Decimals,GuideText,HintText,DefaultCurrentTime as CurrentTime,DateTimeFormat,CONVERT(nvarchar(50),ASUD.CreateTime,120) CreateTime ,ASUD.CreateLoginID,CONVERT(nvarchar(50),ASUD.UpdateTime,120) UpdateTime,CreateUser.UserName  into #WebDeginedTab FROM {0} ASUD INNER JOIN dbo.Aps_Sys_User  CreateUser ON ASUD.CreateLoginID = CreateUser.LoginID ;
                                      SELECT COUNT(*) FROM #WebDeginedTab; SELECT * FROM #WebDeginedTab ", Tablename);

                }
                else if (Model.Type == "Process")
                {
                    Tablename = "Aps_Sys_UserDefinedConfig_Process";
                    sSql = string.Format(@"SELECT ROW_NUMBER() OVER(ORDER BY ASUD.SysID) AS RowIndex,UserDefinedID,UserDefinedName,UserDefinedType,MustInput,MultiRow,Decimals,GuideText,HintText,DefaultCurrentTime as CurrentTime,DateTimeFormat,CONVERT(nvarchar(50),ASUD.CreateTime,120) CreateTime ,ASUD.CreateLoginID,CONVERT(nvarchar(50),ASUD.UpdateTime,120) UpdateTime,CreateUser.UserName  into #WebDeginedTab FROM {0} ASUD INNER JOIN dbo.Aps_Sys_User  CreateUser ON ASUD.CreateLoginID = CreateUser.LoginID ;
                                      SELECT COUNT(*) FROM #WebDeginedTab; SELECT * FROM #WebDeginedTab ", Tablename);

                }


               
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(Model.ZTDBName))
                {

                   dts = dbContext.ExecuteProcedureEx(sSql, null, null, null, CommandType.Text,true);
                    if (dts.Length > 0) { 
                        // recordCount is passed back as a string, taken from the single cell of
                        // the COUNT(*) result.
                        recordCount = dts[0].Rows[0][0].ToString();
                        nc = dts[1];
                    }
                }
                // The success payload pairs the count with the full table under AttributeInfoList.
                // No paging is applied, so every row is returned.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { recordCount= recordCount ,AttributeInfoList=nc});
            }
            catch (global::System.Exception exp)
            {
                // On failure the data is a bare empty DataTable, not the
                // recordCount/AttributeInfoList shape, so callers must check the result code
                // before reading it.
                DataTable nc = new DataTable();
                this.Logger.Error(exp.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", nc);
            }
        }
    }
}
