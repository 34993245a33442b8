/*
 * Answers dropdown and picker lookups for a web client. Invoke lowercases MethodName and passes
 * control to one list method, or returns an ERROR result for a name it does not match. Most list
 * methods follow the same path. They deserialize the inherited Param JSON into their own request
 * model, open a database context from either a name resolved through ConnectionUtils or the raw
 * ZTDBName, run a parameterized query and wrap the rows in a SUCCESS ExecuteResult. Any exception
 * inside a method is logged and turned into a bare ERROR result. A few methods differ: three
 * product lists run PR_Aps_PTypeInfoSync before querying, GetZTList walks the master database and
 * then each account database, and WebGetRowIndexData derives a next code from the latest stored
 * one.
 */
using Carpa.Logger;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TelriDor.MiniAppService.Dto.Output;
using TelriDor.MiniAppService.Dto.Input.Selector;
using TelriDor.MiniAppService.Dto.Output.Selector;
using TelriDor.MiniAppService.Dto.Input;
using System.Web;
using Newtonsoft.Json.Serialization;
using TelriDor.MiniAppService.Dto.Input.Selector.Web;
using TelriDor.MiniAppService.Dto.Output.Selector.Web;
using TelriDor.DbConnection;
using System.Text.RegularExpressions;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    /// <summary>
    /// Holds no state of its own. It depends on MethodName, Param, Logger and Manger from
    /// BasicInvoker, so every method reads its input from Param rather than from arguments.
    /// </summary>
    public class WebSelectorApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Only forwards the service type, method name and parameter object to BasicInvoker; the
        /// method name is not checked until Invoke runs.
        /// </summary>
        public WebSelectorApiInvoker(Type serviceType, string methodName, object param) : base(serviceType, methodName, param)
        {

        }

        public ExecuteResult Invoke()
        {
            // This ERROR result is what the caller gets when MethodName matches none of the cases
            // below, because no default branch replaces it.
            var result = new ExecuteResult(ResCodeEnum.ERROR);

            // Lowercasing makes the match case-insensitive, so "GetZTList", "GETZTLIST" and
            // "getztlist" all reach GetZTList. Any new case label must therefore be written in
            // lowercase or it can never match.
            switch (MethodName.ToLower())
            {
                case "getztlist":
                    result = this.GetZTList();
                    break;

                case "getcurrencylist":
                    result = this.GetCurrencyList();
                    break;

                case "webgetoperatelist":
                    result = this.WebGetOperateList();
                    break;
                case "webgetemployeelist":
                    result = this.WebGetEmployeeList();
                    break;
                case "webgetdepartmentlist":
                    result = this.WebGetDepartmentList();
                    break;
                case "webgetworkshoplist":
                    result = this.WebGetWorkshopList();
                    break;
                case "webgetstocklist":
                    result = this.WebGetStockList();
                    break;
                case "getloginlist":
                    result = this.GetLoginList();
                    break;
                case "getprocessscopelist":
                    result = this.GetProcessScopeList();
                    break;
                case "getloginlistnosys":
                    result = this.GetLoginListNosys();
                    break;
                case "getbadproductslist":
                    result = this.GetBadProductsList();
                    break;
                case "getbadproductslistbyprocess":
                    result = this.GetBadProductsListByProcess();
                    break;
                case "getprocessselect":
                    result = this.GetProcessSelect();
                    break;
                case "getprocessdataselect":
                    result = this.GetProcessDataSelect();
                    break;
                case "getunitlist":
                    result = this.GetUnitList();
                    break;
                case "getsalaryunitlist":
                    result = this.GetSalaryUnitList();
                    break;
                case "webgetuserlimitcopylist":
                    result = this.WebGetUserLimitCopyList();
                    break;
                case "getptypelist":
                    result = this.GetPtypeList();
                    break;
                case "geterpptypelist":
                    result = this.GetErpPtypeList();
                    break;
                case "getbtypelist":
                    result = this.GetBtypeList();
                    break;
                case "getnostopptypelist":
                    result = this.GetNoStopPtypeList();
                    break;
                case "getptypelistbycondition":
                    result = this.GetPtypeListByCondition();
                    break;
                case "getptypelistbyptypeidsandroute":
                    result = this.GetPtypeListByPTypeIDsAndRoute();
                    break;
                case "getptypelistbyptypeids":
                    result = this.GetPtypeListByPTypeIDs();
                    break;
                case "getptypelistbyroutingid":
                    result = this.GetPTypeListByRoutingID();
                    break;
                case "webgetrowindexdata":
                    result = this.WebGetRowIndexData();
                    break;
                case "getptypeitemlist":
                    result = this.GetPTypeItemList();
                    break;
            }

            // Each branch already catches its own exceptions and returns ERROR, so failures inside
            // a list method reach the caller here as a result rather than as a thrown exception.
            return result;
        }

        #region 列出币种
        /// <summary>
        /// 列出币种
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetCurrencyList()
        {
            // On any failure, including malformed JSON in Param or a database error, the catch
            // below logs the message and returns a bare ERROR result with no data.
            try
            {
                // Param is turned back into JSON text through ToString and then deserialized, so
                // Param must render as the JSON of GetCurrencyListModel.
                GetCurrencyListModel paramModel = JsonConvert.DeserializeObject<GetCurrencyListModel>(Param.ToString());

                string sql = string.Empty;
                string CidWhere = "";
                List<GetCurrencyListResModel> currencyList = new List<GetCurrencyListResModel>();

                // ZTDBName goes to CreateDbContext as it is, not through
                // ConnectionUtils.GetConnectionString. The caller must therefore send the value
                // this factory overload expects.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(paramModel.ZTDBName))
                {
                    // The CID filter is added only for a non-empty CID. When CID is null or empty,
                    // every non-deleted currency is returned. The CID parameter is still bound
                    // below, but the SQL then never references it.
                    if (!string.IsNullOrEmpty(paramModel.CID))
                    {
                        CidWhere = " AND CID = @CID ";
                    }
                    // BasisType 0 gets the multiply description and every other value gets the
                    // divide one. Sysrow is returned as HomeCurrency and is also the descending
                    // sort key, so rows with a higher Sysrow come first. Comment is always an
                    // empty string.
                    sql = string.Format(@" 
                                          SELECT CID,UserCode,FullName,Sysrow AS HomeCurrency,Rate,BasisType,
                                          CASE
                                              WHEN BasisType = 0 THEN
                                                  '原币 × 汇率 = 本币'
                                              ELSE
                                                  '原币 ÷ 汇率 = 本币'
                                          END AS BasisTypeName,
                                          Deleted AS IsStop,'' Comment
                                          FROM Ac_Currency WHERE Deleted = 0 {0} ORDER BY Sysrow DESC;",CidWhere);
                    // The anonymous object binds @CID. In the filtered case, a CID that matches no
                    // row gives an empty list, which still counts as SUCCESS.
                    currencyList = db.Query<GetCurrencyListResModel>(sql, new { CID = paramModel.CID }).ToList();

                    int totalRows = currencyList.Count();
                }

                // The currency list is the payload; an empty list is a normal SUCCESS, not an
                // error.
                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",currencyList);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, "wlt接口：GetCurrencyList ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }


        #endregion

        #region 列出账套
        /// <summary>
        /// web
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetZTList()
        {
            // Everything in this method runs against the master database first. Per-account
            // queries follow inside the loop, and each has its own error handling.
            try
            {
                // The deserialized model supplies only Company here; the account list itself comes
                // from the master tables.
                WebGetZTListReqModel paramModel = JsonConvert.DeserializeObject<WebGetZTListReqModel>(Param.ToString());
                // Starts as an empty list, so early error returns and the no-accounts case both
                // carry an empty list as data.
                IList<WebGetZTListResModel> dataList = new List<WebGetZTListResModel>();
                string sharedsql = string.Empty;
                long inCompanyID = 0;


                string CompanyWhere = "";
                // CreateFxMaster opens the master database rather than an account database. The
                // account list, the company lookup and the SaaS flag all live there.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateFxMaster())
                {
                    // The SQL maps any ConfigValue above zero to '1' and everything else to '0'. A
                    // null result or any value other than '1' is treated as non-SaaS below.
                    var isSaas = db.SelectFirstRow("SELECT CASE WHEN ConfigValue>0 THEN '1' ELSE '0' END AS ConfigValue FROM dbo.FMD_SysConfig WHERE ConfigKey='IsSaas'").GetValue<string>("configvalue");
                    bool isSaasInt = false;
                    //判断是否为SAAS
                    if (isSaas != null && isSaas.Trim() == "1")
                    {
                        // In SaaS mode the account list must be limited to one company, so a
                        // company name becomes mandatory.
                        isSaasInt = true;

                        //判断company是否为空，如果为空则报错
                        if(string.IsNullOrEmpty(paramModel.Company))
                        {
                            // Rejects a missing company name before any lookup, returning ERROR
                            // with a user-facing message and the empty dataList.
                            return new ExecuteResult(ResCodeEnum.ERROR,"数据错误,公司ID不能为空,请联系客服处理","",dataList);
                        }

                        //查询对应的companyid
                        sharedsql = "SELECT Id FROM [dbo].[FMD_Company] WHERE FullName=@Company";
                        // The company is found by its FullName, not by an id. The result is
                        // compared with zero below, so a value of zero or less is treated as no
                        // matching company.
                        inCompanyID = db.ExecuteSingle<int>(0, sharedsql, new { Company = paramModel.Company });

                        if(inCompanyID <=0)
                        {
                            // Reports the same message as a missing company name, so a caller
                            // cannot tell an empty name from a name that matched nothing.
                            return new ExecuteResult(ResCodeEnum.ERROR, "数据错误,公司ID不能为空,请联系客服处理", "", dataList);
                        }
                      
                    }
                    // Only SaaS mode adds the CompanyID filter. In non-SaaS mode inCompanyID stays
                    // 0, is still bound as a parameter, and is unused by the SQL.
                    CompanyWhere = isSaasInt? "AND CompanyID=@CompanyID" : string.Empty;

                    // Lists only accounts that are displayed, active and not deleted. FactoryAppID
                    // starts as an empty string and is filled per account in the loop below.
                    sharedsql = string.Format(@"SELECT AGUID,DBName,ACode,AName,'' AS FactoryAppID FROM dbo.FMD_AccountList WHERE Display=1 AND Actived=1 AND ISDeleted=0 {0};",CompanyWhere);
                    // The company id is bound as @CompanyID; with no matching accounts the list is
                    // empty and the method still returns SUCCESS.
                    var accountList = db.Query<WebGetZTListResModel>(sharedsql, new { CompanyID = inCompanyID }).ToList();

                    
                    // Opens one connection per listed account, in sequence, so the time this
                    // method takes grows with the number of accounts.
                    foreach (var account in accountList)
                    {
                        // The try sits inside the loop, so a failure for one account database does
                        // not stop the others from being read.
                        try
                        {
                            
                            // The account's DBName is turned into a connection string through
                            // ConnectionUtils, unlike the ZTDBName methods that pass the value
                            // straight to the factory.
                            using (var dbB = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(account.DBName)))
                            {
                                sharedsql = String.Format("SELECT FactoryAppID FROM Aps_Sys_ServerConfig");
                                // Takes the scalar result of the query as the account's
                                // FactoryAppID.
                                account.FactoryAppID = dbB.ExecuteScalar<string>(sharedsql);
                                // A null or empty FactoryAppID becomes an empty string, so every
                                // returned account has a non-null FactoryAppID.
                                account.FactoryAppID = string.IsNullOrEmpty(account.FactoryAppID) ? string.Empty : account.FactoryAppID;
                            }
                        }
                        catch (Exception ex)
                        {
                            //存在异常  不做处理
                        }
                    }
                    // The list only replaces dataList when it has rows. Otherwise the original
                    // empty list is returned, so the payload is never null.
                    if (accountList.Count > 0)
                    {
                        dataList = accountList;
                    }            
                }

                // Accounts whose per-database read failed are still included, with FactoryAppID
                // left as an empty string.
                return new ExecuteResult(ResCodeEnum.SUCCESS,"","", dataList);
            }
            catch (Exception ex)
            {
                // The log text here names GetCurrencyList even though the failure happened in
                // GetZTList, so search for that text when tracing GetZTList errors in the log.
                LoggerExtension.Error(Logger, "wlt接口：GetCurrencyList ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        #endregion
      
        #region 获取可复制权限人员
        /// <summary>
        /// 获取可复制权限人员
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetUserLimitCopyList()
        {
            // Like the other list methods, returns only ERROR on failure; the full exception text
            // goes to the log.
            try
            {
                //参数解析
                WebGetUserLimitCopyListModel paramModel = JsonConvert.DeserializeObject<WebGetUserLimitCopyListModel>(Param.ToString());
                DataTable dt = new DataTable();
                // DBName is resolved through ConnectionUtils here, so this request model carries a
                // database name rather than the ZTDBName value used by other methods.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(paramModel.DBName)))
                {
                    // The value and label aliases give the rows the value/label shape of a picker.
                    // The user being copied from (CopyLimitUserID) is excluded, along with SysType
                    // '1', deleted and stopped users.
                    string searchSql = String.Format("SELECT LoginID AS value,UserName AS label FROM dbo.Aps_Sys_User WHERE LoginID !=@CopyLimitUserID AND SysType !='1' AND Deleted='0' AND IsStop ='0'");
                    // Passes CopyLimitUserID as a parameter, which keeps the id out of the SQL
                    // text.
                    dt = db.QueryDataTable(searchSql, new { CopyLimitUserID = paramModel.CopyLimitUserID });
                }
                // The DataTable itself is the payload; its serialized form depends on how
                // ExecuteResult is written out.
                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }

        }
        #endregion

        #region 操作人列表
        /// <summary>
        /// 获取操作人列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetOperateList()
        {
            try
            {
                //参数解析
                WebGetSelectModel paramModel = JsonConvert.DeserializeObject<WebGetSelectModel>(Param.ToString());
                DataTable dt = new DataTable();
                // Resolves DBName through ConnectionUtils; the rest of WebGetSelectModel is not
                // used by this method.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(paramModel.DBName)))
                {
                    // The inner join keeps only employees that have a Sys_Loginuser row, and an
                    // employee with several such rows appears once per row. Only employees with
                    // level above zero are listed, and EID is exposed as RecID for the caller.
                    string searchSql = String.Format("SELECT e.Typeid,e.FullName,e.EID as RecID FROM dbo.Bas_Employee e INNER JOIN Sys_Loginuser sl ON sl.EID = e.EID  WHERE e.Deleted='0' AND e.level >0");
                    dt = db.QueryDataTable(searchSql);
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }

        }
        #endregion

        #region 人员列表
        /// <summary>
        /// 获取人员列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetEmployeeList()
        {
            try
            {
                //参数解析
                WebGetSelectModel paramModel = JsonConvert.DeserializeObject<WebGetSelectModel>(Param.ToString());
                DataTable dt = new DataTable();
                // Uses the same DBName resolution as WebGetOperateList, but no join, so employees
                // without a login are included.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(paramModel.DBName)))
                {
                    // Excludes deleted employees, rows whose Parid is 'root', level '0' rows and
                    // the UserCode 'admin'. No ORDER BY is given, so the row order is whatever the
                    // database returns.
                    string searchSql = String.Format("SELECT e.Typeid,e.FullName,e.EID as RecID FROM dbo.Bas_Employee e   WHERE e.Deleted='0' AND e.Parid !='root' AND e.level !='0' AND UserCode !='admin'");
                    dt = db.QueryDataTable(searchSql);
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }

        }
        #endregion

        #region 部门列表
        /// <summary>
        /// 获取部门列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetDepartmentList()
        {
            try
            {
                //参数解析
                WebGetSelectModel paramModel = JsonConvert.DeserializeObject<WebGetSelectModel>(Param.ToString());
                DataTable dt = new DataTable();
                // DBName is resolved through ConnectionUtils, like the other Web* list methods.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(paramModel.DBName)))
                {
                    // soncount=0 and sonnum=0 together keep only leaf departments, so grouping
                    // nodes in the tree are never offered. DID is exposed as RecID.
                    string searchSql = String.Format("SELECT Typeid,FullName,DID as RecID FROM dbo.Bas_Department    WHERE Deleted='0' AND  soncount=0 AND sonnum=0");
                    dt = db.QueryDataTable(searchSql);
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }

        }
        #endregion

        #region 获取车间列表
        /// <summary>
        /// 获取车间列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetWorkshopList()
        {
            try
            {
                //参数解析
                WebGetSelectModel paramModel = JsonConvert.DeserializeObject<WebGetSelectModel>(Param.ToString());
                DataTable dt = new DataTable();
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(paramModel.DBName)))
                {
                    // Same leaf-only rule as departments, plus TypeID '00000' is excluded. WID is
                    // exposed as RecID.
                    string searchSql = String.Format("SELECT Typeid,FullName,WID as RecID FROM dbo.Bas_Workshop    WHERE Deleted='0' AND  soncount=0 AND sonnum=0 AND TypeID!='00000'");
                    dt = db.QueryDataTable(searchSql);
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion

        #region 获取仓库列表
        /// <summary>
        /// 获取仓库列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetStockList()
        {
            try
            {
                //参数解析
                WebGetSelectModel paramModel = JsonConvert.DeserializeObject<WebGetSelectModel>(Param.ToString());
                DataTable dt = new DataTable();
                // DBName is resolved through ConnectionUtils, like the other Web* list methods.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(paramModel.DBName)))
                {
                    // Same leaf-only rule and TypeID '00000' exclusion as workshops, with KID
                    // exposed as RecID.
                    string searchSql = String.Format("SELECT Typeid,FullName,KID as RecID FROM dbo.Bas_Stock   WHERE Deleted='0' AND  soncount=0 AND sonnum=0 AND TypeID!='00000'");
                    dt = db.QueryDataTable(searchSql);
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion

        #region 登录名列表
        /// <summary>
        /// Returns active users, excluding those with SysType '1', ordered by SysID.
        /// </summary>
        public ExecuteResult GetProcessScopeList()
        {
            try
            {
                //参数解析
                WebGetSelectModel paramModel = JsonConvert.DeserializeObject<WebGetSelectModel>(Param.ToString());
                DataTable dt = new DataTable();
                // Reads the DBName database via ConnectionUtils; only DBName from the model
                // matters here.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(paramModel.DBName)))
                {
                    // Differs from GetLoginList only by SysType !='1'. Keep the two in step if the
                    // shared filters change.
                    string searchSql = String.Format("SELECT LoginID,UserName FROM Aps_Sys_User WHERE Deleted='0' AND  IsStop ='0' AND SysType !='1' ORDER BY SysID");
                    dt = db.QueryDataTable(searchSql);
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }

        }
        #endregion

        #region 登录名列表
        /// <summary>
        /// Returns every non-deleted, non-stopped user, including SysType '1' users, ordered by
        /// SysID.
        /// </summary>
        public ExecuteResult GetLoginList()
        {
            try
            {
                //参数解析
                WebGetSelectModel paramModel = JsonConvert.DeserializeObject<WebGetSelectModel>(Param.ToString());
                DataTable dt = new DataTable();
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(paramModel.DBName)))
                {
                    // Has no SysType or SysID exclusion, so this is the widest of the three user
                    // lists in this document.
                    string searchSql = String.Format("SELECT LoginID,UserName FROM Aps_Sys_User WHERE Deleted='0' AND  IsStop ='0' ORDER BY SysID");
                    dt = db.QueryDataTable(searchSql);
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }

        }
        #endregion

        #region 登录除Erp外人员列表
        /// <summary>
        /// 登录名列表  除erp人员外
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetLoginListNosys()
        {
            try
            {
                //参数解析
                WebGetSelectModel paramModel = JsonConvert.DeserializeObject<WebGetSelectModel>(Param.ToString());
                DataTable dt = new DataTable();
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(paramModel.DBName)))
                {
                    // Unlike GetProcessScopeList, which filters on SysType, this query leaves out
                    // one user row by SysID.
                    string searchSql = String.Format("SELECT LoginID,UserName FROM Aps_Sys_User WHERE Deleted='0' AND  IsStop ='0' AND SysID!='1' ORDER BY SysID");
                    dt = db.QueryDataTable(searchSql);
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }

        }
        #endregion

        #region 不良列表
        /// <summary>
        /// 不良列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetBadProductsList()
        {
            // Reads defect definitions from the account database named by ZTDBName.
            try
            {
                //参数解析
                WebGetSelectModel paramModel = JsonConvert.DeserializeObject<WebGetSelectModel>(Param.ToString());
                DataTable dt = new DataTable();
                // ZTDBName goes straight to CreateDbContext, not through ConnectionUtils, unlike
                // the Web* methods above.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(paramModel.ZTDBName))
                {
                    // Only active, non-deleted defects are listed, ordered by SysID.
                    string searchSql = String.Format("SELECT DefectsID ,DefectsName FROM Aps_Bas_Defects WHERE IsStop='0' AND  Deleted='0' ORDER BY SysID");
                    dt = db.QueryDataTable(searchSql);
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }

        }
        #endregion

        #region 根据工序匹配不良列表
        /// <summary>
        /// Returns the defects linked to one process through Aps_Bas_ProcessHaveDefects.
        /// </summary>
        public ExecuteResult GetBadProductsListByProcess()
        {
            try
            {
                //参数解析
                GetBadProductsListByProcessModel paramModel = JsonConvert.DeserializeObject<GetBadProductsListByProcessModel>(Param.ToString());
                DataTable dt  = new DataTable();
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(paramModel.ZTDBName))
                {
                    // The inner join drops link rows whose defect is missing, stopped or deleted.
                    // A process with no links, or an unknown ProcessID, gives an empty table and
                    // still SUCCESS.
                    string searchSql = String.Format(@"SELECT ProcessID,phd.DefectsID,df.DefectsName from Aps_Bas_ProcessHaveDefects  phd
                                            INNER JOIN Aps_Bas_Defects df on phd.DefectsID=df.DefectsID
                                            WHERE df.IsStop='0' AND df. Deleted='0' AND  ProcessID=@ProcessID");
                    // ProcessID is bound as a parameter from the request model.
                    dt = db.QueryDataTable(searchSql, new { ProcessID = paramModel.ProcessID }); 

                }

                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }

        }
        #endregion

        #region 工序选择
        /// <summary>
        /// Returns only the id and name of active processes, ordered by SysID.
        /// </summary>
        public ExecuteResult GetProcessSelect()
        {
            try
            {
                //参数解析
                WebGetSelectModel paramModel = JsonConvert.DeserializeObject<WebGetSelectModel>(Param.ToString());
                DataTable dt = new DataTable();
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(paramModel.ZTDBName))
                {
                    // Shares its filters and order with GetProcessDataSelect, which adds columns.
                    // Changing the filters in one without the other makes the two lists disagree.
                    string searchSql = String.Format("SELECT ProcessID ,ProcessName FROM Aps_Bas_Process WHERE IsStop='0' AND  Deleted='0' ORDER BY SysID");
                    dt = db.QueryDataTable(searchSql);
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion

        #region 工序选择带内容
        /// <summary>
        /// Same rows as GetProcessSelect, plus the code, report-scope, ratio, cycle and man-hour
        /// columns.
        /// </summary>
        public ExecuteResult GetProcessDataSelect()
        {
            try
            {
                //参数解析
                WebGetSelectModel paramModel = JsonConvert.DeserializeObject<WebGetSelectModel>(Param.ToString());
                DataTable dt = new DataTable();
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(paramModel.ZTDBName))
                {
                    // Column names come back as stored, so callers rely on the exact spelling of
                    // these columns.
                    string searchSql = String.Format("SELECT ProcessID ,ProcessName,ProcessCode,ReportWorkScope,ReportWorkQtyRatio,ProductionCycle,PlanManHour FROM Aps_Bas_Process WHERE IsStop='0' AND  Deleted='0' ORDER BY SysID");
                    dt = db.QueryDataTable(searchSql);
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion

        #region 单位选择
        /// <summary>
        /// Has no filter at all, so deleted or stopped units are not excluded here.
        /// </summary>
        public ExecuteResult GetUnitList()
        {
            try
            {
                //参数解析
                WebGetSelectModel paramModel = JsonConvert.DeserializeObject<WebGetSelectModel>(Param.ToString());
                DataTable dt = new DataTable();
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(paramModel.ZTDBName))
                {
                    // UnitID and UnitName are aliased to UId and FullName, the same names
                    // GetSalaryUnitList uses, so both lists share one row shape.
                    string searchSql = String.Format("SELECT UnitID as  UId ,UnitName FullName FROM Aps_Bas_Unit");
                    dt = db.QueryDataTable(searchSql);
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion

        #region 随工单使用的单位选择
        /// <summary>
        /// Lists the units configured for one product, with its default flag and conversion rate.
        /// </summary>
        public ExecuteResult GetSalaryUnitList()
        {
            try
            {
                //参数解析

                WebGetSalaryUnitList paramModel =JsonConvert.DeserializeObject<WebGetSalaryUnitList>(Param.ToString());
                DataTable dt = new DataTable();
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(paramModel.ZTDBName))
                {
                    // The inner join drops unit links whose unit row no longer exists. An unknown
                    // PTypeID gives an empty table and still SUCCESS.
                    string searchSql = String.Format("SELECT Au.UnitID as  UId ,Au.UnitName FullName ,P.IsDefault,P.UnitRate FROM dbo.Aps_Bas_PTypeUnit P INNER JOIN Aps_Bas_Unit Au ON P.UnitID = Au.UnitID WHERE P.PTypeID=@PTypeID");
                    // PTypeID is bound from WebGetSalaryUnitList as a parameter.
                    dt = db.QueryDataTable(searchSql, new { PTypeID = paramModel.PTypeID });
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion

        #region 商品列表

        #region CUT版本商品列表
        /// <summary>
        /// Lists leaf products from Aps_Bas_PType after running a synchronization procedure.
        /// </summary>
        public ExecuteResult GetPtypeList()
        {
            try
            {
                //参数解析
                WebGetSelectModel paramModel = JsonConvert.DeserializeObject<WebGetSelectModel>(Param.ToString());
                DataTable dt = new DataTable();

                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(paramModel.ZTDBName))
                {
                    // Leaf-only filter: SonNum and SonCount both zero. Stopped products are not
                    // excluded, unlike GetNoStopPtypeList.
                    string searchSql = String.Format("SELECT PTypeID,PTypeName FROM Aps_Bas_PType WHERE Deleted='0'  AND SonNum ='0' AND SonCount ='0'");
                    var updateStoreProceParam = new 
                    {
                        FullDataDo = "0"
                    };
                    // The procedure runs before the query, so the query reads Aps_Bas_PType after
                    // PR_Aps_PTypeInfoSync. Moving it after the query would return rows from
                    // before the sync.
                    string updateBasicStoreProce = "EXEC dbo.PR_Aps_PTypeInfoSync @FullDataDo;";
                    // If the procedure throws, the query never runs and the catch returns ERROR.
                    db.Execute(updateBasicStoreProce, updateStoreProceParam);
                    dt = db.QueryDataTable(searchSql);
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());

                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion

        #region ERP版本商品列表
        /// <summary>
        /// Reads the ERP product table Bas_PType directly and runs no synchronization first.
        /// </summary>
        public ExecuteResult GetErpPtypeList()
        {
            try
            {
                //参数解析
                WebGetSelectModel paramModel = JsonConvert.DeserializeObject<WebGetSelectModel>(Param.ToString());
                DataTable dt = new DataTable();
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(paramModel.ZTDBName))
                {
                    // Leaf-only filter on the ERP table; rows carry PID and FullName rather than
                    // the PTypeID and PTypeName of the local lists.
                    string searchSql = String.Format("SELECT PID,FullName FROM Bas_PType WHERE Deleted='0'  AND SonNum ='0' AND SonCount ='0'");
                    dt = db.QueryDataTable(searchSql);
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion

        #endregion

        #region 往来单位
        /// <summary>
        /// The Type field picks which query runs; a filter query may be needed first.
        /// </summary>
        public ExecuteResult GetBtypeList()
        {
            try
            {
                //参数解析
                WebGetSelectModel paramModel = JsonConvert.DeserializeObject<WebGetSelectModel>(Param.ToString());
                DataTable dt = new DataTable();
                string searchSql = "";

                // ZTDBName goes straight to CreateDbContext.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(paramModel.ZTDBName))
                {
                    // Type "1" returns every leaf business unit with no client filter.
                    if (paramModel.Type == "1")
                    {
                        searchSql = String.Format("SELECT BID,FullName FROM Bas_BType WHERE Deleted='0'  AND SonNum ='0' AND SonCount ='0'");

                    }
                    else if (paramModel.Type == "2")//获取终端客户，如果企业没有终端客户就显示所有，如果有就显示终端客户
                    {
                        // Reads the 'btypeall' setting; only this branch queries the configuration
                        // before listing units.
                        searchSql = String.Format("SELECT Value AS  configvalue FROM Sys_Userconfig WHERE ConfigName IN ('btypeall')");
                        var sqlResult = db.QueryFirstOrDefault<string>(searchSql);

                        // A setting of exactly "1" lists every leaf unit. Any other value,
                        // including no row at all, keeps only units with IsClient = 1.
                        if (sqlResult == "1")
                        {//附录K关闭   不需要终端客户刷选
                            searchSql = String.Format("SELECT BID,FullName FROM Bas_BType WHERE Deleted='0'  AND SonNum ='0' AND SonCount ='0'");
                        }
                        else
                        {
                            searchSql = String.Format("SELECT BID,FullName FROM Bas_BType WHERE Deleted='0'  AND SonNum ='0' AND SonCount ='0' AND IsClient = 1");
                        }

                    }

                    // Both branches end here with the same BID and FullName columns.
                    dt = db.QueryDataTable(searchSql);
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }

        }
        #endregion

        #region WEB生产版 获取商品列表

        #region 获取商品列表 无停用

        /// <summary>
        /// 获取商品列表 无停用
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetNoStopPtypeList()
        {

            // Runs the same synchronization as GetPtypeList, then returns only non-stopped leaf
            // products.
            try
            {
                //参数解析
                WebGetSelectModel paramModel = JsonConvert.DeserializeObject<WebGetSelectModel>(Param.ToString());
                DataTable dt = new DataTable();
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(paramModel.ZTDBName))
                {
                    // Compares to numeric literals where GetPtypeList uses quoted '0'; both select
                    // non-deleted leaves, and this one also requires IsStop = 0.
                    string searchSql = String.Format("SELECT PTypeID,PTypeName FROM Aps_Bas_PType WHERE Deleted=0 AND IsStop = 0 AND SonNum =0 AND SonCount =0");
                    var updateStoreProceParam = new 
                    {
                        FullDataDo = "0"
                    };
                    // Same sync-before-query order as GetPtypeList: the procedure call must stay
                    // ahead of QueryDataTable.
                    string updateBasicStoreProce = "EXEC dbo.PR_Aps_PTypeInfoSync @FullDataDo;";
                    db.Execute(updateBasicStoreProce, updateStoreProceParam);
                    dt = db.QueryDataTable(searchSql);
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion
        
        #region 根据条件获取商品列表主函数
        /// <summary>
        /// 根据条件获取商品列表主函数
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetPtypeListByCondition()
        {

            // Answers a filtered product browser: either all matching leaves, or the direct
            // children of one category, each row carrying a count of routed children.
            try
            {
                //参数解析
                WebGetPTypeListModel paramModel = JsonConvert.DeserializeObject<WebGetPTypeListModel>(Param.ToString());
                DataTable dt = new DataTable();
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(paramModel.ZTDBName))
                {
                    // ValidChildren is used only in EXISTS checks on ParID, so it tells whether a
                    // category has at least one active child. SubsetCTE applies the same filters
                    // as the final SELECT and then recursively adds all active descendants.
                    // ChildProcessCount counts SubsetCTE rows with a non-empty RoutingID whose
                    // ParID is the row's TypeID and whose PTypeID differs from the row's own. With
                    // ParID empty, only leaves anywhere in the tree are listed; otherwise only
                    // direct children of ParID. Example: ParID '' and PTypeName 'bolt' list active
                    // leaves whose name contains 'bolt'.
                    string searchSql = $@"
WITH ValidChildren AS (
    SELECT TypeID, ParID
    FROM Aps_Bas_PType
    WHERE IsStop = 0 AND Deleted = 0
    UNION ALL
    SELECT c.TypeID, c.ParID
    FROM Aps_Bas_PType c
    INNER JOIN ValidChildren v ON c.ParID = v.TypeID
    WHERE c.IsStop = 0 AND c.Deleted = 0
),
SubsetCTE AS (
    SELECT 
        PTypeID, 
        TypeID, 
        ParID, 
        SonNum, 
        RoutingID
    FROM 
        Aps_Bas_PType
    WHERE 
        ((@ParID = '' AND SonNum = 0) OR ParID = @ParID)
        AND IsStop = 0 
        AND Deleted = 0
        AND (@PTypeCode = '' OR PTypeCode LIKE '%' + @PTypeCode + '%')
        AND (@PTypeName = '' OR PTypeName LIKE '%' + @PTypeName + '%')
        AND (@EntryCode = '' OR EXISTS (
            SELECT 1 
            FROM Bas_PType_EntryCode 
            WHERE ErpPID = Aps_Bas_PType.ErpPID 
                AND EntryCode LIKE '%' + @EntryCode + '%'
        ))
        AND (@Area = '' OR Area LIKE '%' + @Area + '%')
        AND (@Type = '' OR [Type] LIKE '%' + @Type + '%')
        AND (@Standard = '' OR [Standard] LIKE '%' + @Standard + '%')
        AND ((SELECT IsStop FROM Aps_Bas_ProcessRoutingIndex WHERE RoutingID = Aps_Bas_PType.RoutingID) = 0 
             OR (SELECT IsStop FROM Aps_Bas_ProcessRoutingIndex WHERE RoutingID = Aps_Bas_PType.RoutingID) IS NULL)
        AND (SonNum = 0 OR EXISTS (
            SELECT 1 
            FROM ValidChildren v 
            WHERE v.ParID = Aps_Bas_PType.TypeID
        ))

    UNION ALL

    SELECT 
        ap.PTypeID, 
        ap.TypeID, 
        ap.ParID, 
        ap.SonNum, 
        ap.RoutingID
    FROM 
        Aps_Bas_PType ap
    JOIN 
        SubsetCTE sc ON ap.ParID = sc.TypeID
    WHERE
        ap.Deleted = 0
        AND ap.IsStop = 0
)
SELECT  
    p.PTypeID,
    p.TypeID,
    p.PTypeCode,
    p.PTypeName,
    p.Area,
    p.[Type],
    p.[Standard],
    pr.RoutingName,
    p.RoutingID,
    p.SonNum,
    pr.IsStop,
    (SELECT COUNT(*) 
     FROM SubsetCTE s 
     WHERE s.RoutingID <> '' 
       AND s.PTypeID <> p.PTypeID 
       AND s.ParID = p.TypeID) AS ChildProcessCount
FROM 
    Aps_Bas_PType p
LEFT JOIN 
    Aps_Bas_ProcessRoutingIndex pr ON p.RoutingID = pr.RoutingID 
WHERE 
    ((@ParID = '' AND p.SonNum = 0) OR p.ParID = @ParID)
    AND p.IsStop = 0 
    AND p.Deleted = 0
    AND (@PTypeCode = '' OR p.PTypeCode LIKE '%' + @PTypeCode + '%')
    AND (@PTypeName = '' OR p.PTypeName LIKE '%' + @PTypeName + '%')
    AND (@EntryCode = '' OR EXISTS (
        SELECT 1 
        FROM Bas_PType_EntryCode 
        WHERE PID = p.ErpPID 
            AND EntryCode LIKE '%' + @EntryCode + '%'
    ))
    AND (@Area = '' OR p.Area LIKE '%' + @Area + '%')
    AND (@Type = '' OR p.[Type] LIKE '%' + @Type + '%')
    AND (@Standard = '' OR p.[Standard] LIKE '%' + @Standard + '%')
    AND (pr.IsStop = 0 OR pr.IsStop IS NULL)
    AND (p.SonNum = 0 OR EXISTS (
        SELECT 1 
        FROM ValidChildren v 
        WHERE v.ParID = p.TypeID
    ))
ORDER BY p.SortNum ASC;";
                    // The same synchronization runs before this query, so counts and filters see
                    // post-sync rows.
                    var updateStoreProceParam = new 
                    {
                        FullDataDo = "0"
                    };
                    string updateBasicStoreProce = "EXEC dbo.PR_Aps_PTypeInfoSync @FullDataDo;";
                    // Runs before QueryDataTable on the same context, giving the same ordering
                    // rule as the other synced product lists.
                    db.Execute(updateBasicStoreProce, updateStoreProceParam);
                    // The seven named values bind the SQL parameters; each maps one-to-one to a
                    // WebGetPTypeListModel field.
                    dt = db.QueryDataTable(searchSql, new
                    {
                        ParID = paramModel.ParID,
                        PTypeCode = paramModel.PTypeCode,
                        PTypeName = paramModel.PTypeName,
                        EntryCode = paramModel.EntryCode,
                        Area = paramModel.Area,
                        Type = paramModel.Type,
                        Standard = paramModel.Standard,
                    });
                }


                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        #endregion

        #region 根据商品ID与工艺路线获取商品列表主函数
        /// <summary>
        /// 根据商品ID与工艺路线获取商品列表主函数
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetPtypeListByPTypeIDsAndRoute()
        {

            // Expands a comma-separated id list into active leaf products that either use the
            // given routing or have none.
            try
            {
                //参数解析
                WebGetPTypeByPTypeIDsModel paramModel = JsonConvert.DeserializeObject<WebGetPTypeByPTypeIDsModel>(Param.ToString());
                DataTable dt = new DataTable();
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(paramModel.ZTDBName))
                {
                    // SplitCTE wraps each id in X tags and reads them back as rows. For example
                    // "P1,P2" becomes "<X>P1</X><X>P2</X>", giving rows P1 and P2. An id
                    // containing characters that break the XML cast raises an error, which the
                    // catch turns into ERROR. HierarchyCTE starts from the listed active products,
                    // then descends into the children of any row with SonNum > 0. Only rows whose
                    // RoutingID equals @RoutingID, or is null or empty, pass at either level. A
                    // listed leaf returns itself, and a listed category returns its qualifying
                    // leaves. UNION ALL without DISTINCT means a leaf listed both directly and
                    // through its category appears twice.
                    string searchSql = String.Format(@"WITH SplitCTE AS (
                                                    SELECT 
                                                        Split.a.value('.', 'NVARCHAR(100)') AS PTypeID
                                                    FROM (
                                                        SELECT CAST('<X>'+REPLACE(@PTypeIDs,',','</X><X>')+'</X>' AS XML) AS Val
                                                    ) t 
                                                    CROSS APPLY t.Val.nodes('X') AS Split(a)
                                                ),
                                                -- 2. 递归遍历层级（添加 IsStop=0 和 Deleted=0 过滤）
                                                HierarchyCTE AS (
                                                    SELECT 
                                                        p.PTypeID, 
                                                        p.TypeID, 
                                                        p.ParID, 
                                                        p.SonNum, 
                                                        p.PTypeName
                                                    FROM 
                                                        Aps_Bas_PType p
                                                    INNER JOIN 
                                                        SplitCTE s ON p.PTypeID = s.PTypeID
                                                    WHERE 
                                                        p.IsStop = 0   
                                                        AND p.Deleted = 0  
                                                        AND (p.RoutingID = @RoutingID OR p.RoutingID IS NULL OR p.RoutingID = '')
    
                                                    UNION ALL
    
                                                    SELECT 
                                                        child.PTypeID, 
                                                        child.TypeID, 
                                                        child.ParID, 
                                                        child.SonNum, 
                                                        child.PTypeName
                                                    FROM 
                                                        Aps_Bas_PType child
                                                    INNER JOIN 
                                                        HierarchyCTE parent ON child.ParID = parent.TypeID
                                                    WHERE 
                                                        parent.SonNum > 0 
                                                        AND child.IsStop = 0    
                                                        AND child.Deleted = 0   
                                                        AND (child.RoutingID = @RoutingID OR child.RoutingID IS NULL OR child.RoutingID = '')
                                                )
                                                -- 3. 筛选底层商品（SonNum=0）
                                                SELECT 
                                                    PTypeID, 
                                                    PTypeName
                                                FROM 
                                                    HierarchyCTE
                                                WHERE 
                                                    SonNum = 0;");
                    // Both parameters are bound; PTypeIDs must use plain commas with no spaces,
                    // because spaces would become part of each id.
                    dt = db.QueryDataTable(searchSql, new { PTypeIDs = paramModel.PTypeIDs, RoutingID = paramModel.RoutingID });

                }


                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion

        #region 根据商品ID获取商品列表主函数
        /// <summary>
        /// 根据商品ID获取商品列表主函数
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetPtypeListByPTypeIDs()
        {

            // Same id expansion as GetPtypeListByPTypeIDsAndRoute, but with no routing filter and
            // with more columns per leaf.
            try
            {
                //参数解析
                WebGetPTypeByPTypeIDsModel paramModel = JsonConvert.DeserializeObject<WebGetPTypeByPTypeIDsModel>(Param.ToString());
                DataTable dt = new DataTable();
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(paramModel.ZTDBName))
                {
                    // The hierarchy walk keeps only active, non-deleted rows, and the final join
                    // back to Aps_Bas_PType adds the detail columns. The unit join takes the
                    // default active unit, so a product with two such units appears twice. Stock
                    // is summed per ERP PID across Main_GoodsStocks_Qty, and ISNULL turns no stock
                    // rows into 0. UseBatch is cast to a one-character string.
                    string searchSql = String.Format(@"WITH SplitCTE AS (
                                                    SELECT 
                                                        Split.a.value('.', 'NVARCHAR(100)') AS PTypeID
                                                    FROM (
                                                        SELECT CAST('<X>'+REPLACE(@PTypeIDs,',','</X><X>')+'</X>' AS XML) AS Val
                                                    ) t 
                                                    CROSS APPLY t.Val.nodes('X') AS Split(a)
                                                ),
                                                -- 2. 递归遍历层级（添加 IsStop=0 和 Deleted=0 过滤）
                                                HierarchyCTE AS (
                                                    SELECT 
                                                        p.PTypeID, 
                                                        p.TypeID, 
                                                        p.ParID, 
                                                        p.SonNum
                                                    FROM 
                                                        Aps_Bas_PType p
                                                    INNER JOIN 
                                                        SplitCTE s ON p.PTypeID = s.PTypeID
                                                    WHERE 
                                                        p.IsStop = 0   
                                                        AND p.Deleted = 0  
    
                                                    UNION ALL
    
                                                    SELECT 
                                                        child.PTypeID, 
                                                        child.TypeID, 
                                                        child.ParID, 
                                                        child.SonNum
                                                    FROM 
                                                        Aps_Bas_PType child
                                                    INNER JOIN 
                                                        HierarchyCTE parent ON child.ParID = parent.TypeID
                                                    
                                                    WHERE 
                                                        parent.SonNum > 0 
                                                        AND child.IsStop = 0    
                                                        AND child.Deleted = 0   
                                                )
                                                -- 3. 筛选底层商品（SonNum=0）
                                                SELECT 
                                                    p.PTypeID, 
                                                    p.PTypeName,
                                                    p.PTypeCode,
                                                    p.Standard,
                                                    p.Type,
                                                    p.ErpPID,
                                                    CAST(p.UseBatch AS VARCHAR(1)) as usebatch,
                                                    p.ItemTypeID,
                                                    baseUnit.UnitName,
                                                    ISNULL(stock.Qty,0) sqty
                                                FROM 
                                                    HierarchyCTE h 
                                                INNER JOIN Aps_Bas_PType p ON p.PTypeID = h.PTypeID
                                                LEFT JOIN Aps_Bas_PTypeUnit unit ON unit.PTypeID = p.PTypeID AND unit.IsDefault ='1' and unit.isStop = '0' 
                                                LEFT JOIN Aps_Bas_Unit baseUnit ON  baseUnit.UnitID = unit.UnitID
                                                LEFT JOIN (SELECT PID,SUM(Qty) Qty FROM Main_GoodsStocks_Qty WHERE 1=1 GROUP BY PID) stock ON stock.PID = p.ErpPID
                                                WHERE 
                                                    p.SonNum = 0;");
                    // Only PTypeIDs is bound; duplicates from overlapping input ids carry through,
                    // as in the routing variant.
                    dt = db.QueryDataTable(searchSql, new { PTypeIDs = paramModel.PTypeIDs});
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion

        #region 根据工艺路线ID获取商品列表
        /// <summary>
        /// 根据工艺路线ID获取商品列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetPTypeListByRoutingID()
        {

            // Lists active products assigned to exactly one routing.
            try
            {
                //参数解析
                WebPTypeListByRoutingIDModel paramModel = JsonConvert.DeserializeObject<WebPTypeListByRoutingIDModel>(Param.ToString());
                DataTable dt = new DataTable();
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(paramModel.ZTDBName))
                {
                   
                    // Exact match on RoutingID, so products with a null or empty RoutingID never
                    // appear here, unlike the routing variant above.
                    string searchSql = String.Format(@"SELECT PTypeID,PTypeName FROM dbo.Aps_Bas_PType WHERE RoutingID = @RoutingID AND IsStop = 0 AND Deleted = 0  ");
                    // RoutingID is bound from the request model as a parameter.
                    dt = db.QueryDataTable(searchSql, new { RoutingID = paramModel.RoutingID });
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS,"","",dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion

        #endregion

        #region 工序选择收集对应范围（标准）
        /// <summary>
        /// Lists the items of the item type attached to one ERP product, for a process-scope
        /// picker.
        /// </summary>
        public ExecuteResult GetPTypeItemList()
        {
            try
            {
                WebGetPTypeItemListReqModel paramModel = JsonConvert.DeserializeObject<WebGetPTypeItemListReqModel>(Param.ToString());
                DataTable dt = new DataTable();
                // The path runs from the ERP product to its item type to that type's items. A
                // product without an item type gives no rows. Ids are cast to VARCHAR(50) so they
                // arrive as strings. Each 'я' in item names is replaced with a space before the
                // name is returned.
                string sql = @" SELECT CAST(bpi.ItemID AS VARCHAR(50)) AS itemid,REPLACE( bpi.FullName ,'я', ' ')AS itemname ,CAST(bpi.ItemTypeID AS VARCHAR(50)) AS itemtypeid,bpt.FullName AS itemtypename,bpi.IsCombined FROM Bas_PType bp
									        INNER JOIN Bas_PType_ItemType bpt ON bp.ItemTypeid=bpt.ItemTypeID
									        INNER JOIN Bas_PType_Item bpi ON bpt.ItemTypeID=bpi.ItemTypeID
									        WHERE bp.PID=@erppid";
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(paramModel.ZTDBName))
                {
                    // erppid is bound from the request model; an unknown id gives an empty table.
                    dt = db.QueryDataTable(sql, new { erppid = paramModel.erppid });
                }
                // Unlike the other methods, this one fills the message field with "成功".
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", dt);
            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }


        #endregion

        
        #region 获取下一个编码
        /// <summary>
        /// Suggests the next code for defects, processes or routings from the most recent active
        /// row's code.
        /// </summary>
        public ExecuteResult WebGetRowIndexData()
        {
            try
            {
                WebGetRowIndexDataModel paramModel = JsonConvert.DeserializeObject<WebGetRowIndexDataModel>(Param.ToString());
                string sql = "";
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(paramModel.DBName)))
                {
                    // DataTableType picks one of three tables. In each, "latest" means the highest
                    // SysID among active, non-deleted rows.
                    if(paramModel.DataTableType == "Defects")
                    {
                        sql = String.Format("SELECT TOP 1 DefectsCode  FROM Aps_Bas_Defects WHERE Deleted ='0' AND IsStop ='0' ORDER BY SysID DESC");
                    }else if(paramModel.DataTableType == "Process")
                    {
                        sql = String.Format("SELECT TOP 1 ProcessCode FROM Aps_Bas_Process WHERE Deleted ='0' AND IsStop ='0' ORDER BY SysID DESC");
                    }else if(paramModel.DataTableType == "ProcessRouteLoad")
                    {
                        sql = String.Format("SELECT TOP 1 RoutingCode FROM dbo.Aps_Bas_ProcessRoutingIndex WHERE Deleted ='0' AND IsStop ='0'  ORDER BY SysID DESC");
                    }


                    string nextCode = String.Empty;
                    // QueryFirstOrDefault yields null when the table has no qualifying rows, which
                    // the empty check below handles.
                    string result = db.QueryFirstOrDefault<string>(sql);


                    // With no previous code, the suggestion is an empty string rather than a
                    // default first code.
                    if (String.IsNullOrEmpty(result))
                    {
                        nextCode = "";
                    }
                    else
                    {
                        // Captures the trailing digits and everything before them. For "DF009" the
                        // prefix is "DF" and the number is "009".
                        string pattern = @"(\D*)(\d+)$";

                        Match match = Regex.Match(result, pattern);

                        if (match.Success)//如果匹配中了前缀加数字类型
                        {
                            string prefix = match.Groups[1].Value;
                            string numberPart = match.Groups[2].Value;

                            // The trailing digits are incremented. "009" becomes 10, padded back
                            // to "010", giving "DF010". "DF999" becomes "DF1000", because padding
                            // only widens. A digit run too large for int throws, and the catch
                            // returns ERROR.
                            int numberAsInt = int.Parse(numberPart) + 1;
                            // Padding keeps leading zeros only up to the old width, so the code
                            // grows by one character when the number rolls over to more digits.
                            string incrementedNumber = numberAsInt.ToString().PadLeft(numberPart.Length, '0');

                            nextCode = prefix + incrementedNumber;
                        }
                        else//如果匹配不到，则直接在最后加1
                        {
                            // A code with no trailing digits gets "1" appended, so "ABC" becomes
                            // "ABC1".
                            nextCode = result +"1";
                        }
                    }
                    // Wrapped in an anonymous object so the payload has a single NextCodValue
                    // property, spelled as shown.
                    var ReturnNextCodValueClass = new { NextCodValue = nextCode };
                    // Returns from inside the using block, so the context is disposed after the
                    // result is built.
                    return new ExecuteResult(ResCodeEnum.SUCCESS,"","",ReturnNextCodValueClass);
                }


            }
            catch (Exception ex)
            {
                LoggerExtension.Error(Logger, ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }


        #endregion


    }
}
