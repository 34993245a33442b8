/*
 * Handles web login for a partial invoker class in two ways. UserLogin reads its request JSON from
 * Param and checks, on the master database, that the company (in SaaS mode) and the account set
 * exist. On the account set's own database it then matches the user name and password and applies
 * registration limits. It issues a one-day JWT, stores it on the user row and with the validation
 * layer, and returns the user with their limits. SSOLogin decrypts a token using the account set's
 * configured SSO key, resolves the account set and the user's stored password, rewrites Param and
 * then calls UserLogin, so UserLogin must take its input from Param at call time.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Input;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Dto.Output.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.IntiDB;
using TelriDor.MiniAppService.Validation;
using TelriDor.Web.Core;
using JWT;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// 系统基础  接口  类库
    /// </summary>
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        
        #region 用户登录验证
        /// <summary>
        /// 用户登录验证
        /// </summary>
        /// <returns></returns>
        public ExecuteResult UserLogin()
        {
            try
            {
                // Param is read only here, which lets SSOLogin swap in its own request by
                // overwriting Param before calling this method.
                WebUserLoginReqModel dto = JsonConvert.DeserializeObject<WebUserLoginReqModel>(Param.ToString());              
                WebUserLoginResModel oRes = new WebUserLoginResModel();
                // Stays "0" outside SaaS mode; it is still bound as a parameter, but the account
                // query then has no CompanyID filter.
                string CompanyID = "0";
                using (var conn = Manger.Resolve<IDbContextFactory>().CreateFxMaster())
                {
                    object dp;
                    //SAAS标示
                    bool IsSaas = false;
                    // The CASE turns ConfigValue into '1' or '0'; the null check covers the case
                    // where no value comes back, which leaves SaaS mode off.
                    string isSaass = conn.SelectFirstRow("SELECT CASE WHEN ConfigValue>0 THEN '1' ELSE '0' END AS ConfigValue FROM dbo.FMD_SysConfig WHERE ConfigKey='IsSaas'").GetValue<string>("configvalue");
                    if (isSaass!=null && isSaass.Trim() == "1")
                    {
                        IsSaas = true;
                        dp = new
                        {
                            CompanyName = dto.CompanyName
                        };
                        // The company must match FullName exactly; if several rows match, only the
                        // first row's Id is used.
                        DataTable dtCompanyName = conn.QueryDataTable($"SELECT Id as CompanyID FROM dbo.FMD_Company WHERE FullName = @CompanyName ", dp);
                        if (dtCompanyName.Rows.Count == 0)//公司名称不正确，请检查
                        {
                            return new ExecuteResult("公司名称不正确，请检查");
                        }
                        CompanyID = dtCompanyName.Rows[0][0].ToString();
                    }

                    // With SaaS on, the account query ends in "AND CompanyID=@CompanyID", so the
                    // AGUID must belong to that company; with SaaS off, the AGUID alone decides.
                    string w1_ = IsSaas ? "AND CompanyID=@CompanyID" : string.Empty;
                    string sql = $"SELECT AGUID FROM FMD_AccountList WHERE Display=1 AND Actived=1 AND ISDeleted=0 AND AGUID=@AGUID {w1_};";
                    dp = new
                    {
                        AGUID = dto.AGUID,
                        CompanyID = CompanyID
                    };
                    // Only the row count matters here, so the table is disposed right after the
                    // check.
                    using (DataTable dt = conn.QueryDataTable(sql, dp))
                    {
                        if (dt.Rows.Count == 0)//账套有误，请检查
                        {
                            return new ExecuteResult("账套有误，请检查");
                        }
                    }
                }


                // Runs only after the company and account-set checks pass, and before any
                // connection to the account-set database named by dto.DBName.
                InitS3DB initS3DB = new InitS3DB();
                initS3DB.InitS3DBWeb(dto.DBName);
               
               
                using (var conn = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(dto.DBName))){

                    string sql = "SELECT LoginID,SysType,UserName,RealName,UserRole,PassWord,LoginAppKey,Erp_UserID,Erp_EID,Erp_DID,Erp_WID,Erp_KID,VirtualUser FROM dbo.Aps_Sys_User WHERE IsStop=0 AND Deleted=0 AND UserName=@UserName AND PassWord=@PassWord;";
                    // The password is compared by equality in SQL exactly as sent; SSOLogin
                    // depends on this by passing the stored value it read.
                    UserLoginUserInfo oUserInfo = conn.QueryFirstOrDefault<UserLoginUserInfo>(sql, new { UserName = dto.UserName, PassWord = dto.PassWord });
                    if (oUserInfo == null)//用户名或者密码有误
                    {
                        return new ExecuteResult("用户名或者密码有误");
                    }

                    #region 注册机注册用户数核验
                    // The virtual-user return still takes effect, but the empty catch below means
                    // any exception in the registration check lets the login go on, for example a
                    // missing registration row or a failed decrypt or parse.
                    try
                    {                      
                        if (oUserInfo.VirtualUser)
                        {
                                return new ExecuteResult("当前登录人员为虚拟用户，不允许登录！");                         
                        }
                      

                        sql = "SELECT RegUserNum,RegStatus,EndDate FROM dbo.Aps_Sys_RegData WHERE FactoryAppID=@FactoryAppID";                       
                        dynamic regData = conn.QueryFirstOrDefault<object>(sql, new { FactoryAppID = dto.FactoryAppID });
                        // Only RegStatus "1" turns on the user-count check; any other status skips
                        // it.
                        if (regData.RegStatus.ToString()=="1")
                        {                           
                            // EndDate and RegUserNum are stored encrypted and decrypted with
                            // FactoryAppID as the key, so a wrong FactoryAppID throws and the
                            // check is skipped.
                            string endDateStr = AES.AesDecryptor_Base64(regData.EndDate, dto.FactoryAppID);
                            DateTime endDate = DateTime.Parse(DateTime.Parse(endDateStr).ToString("yyyy-MM-dd"));
                            int regUserNum = int.Parse(AES.AesDecryptor_Base64(regData.RegUserNum, dto.FactoryAppID));
                            //剩余天数
                            DateTime nowDate = DateTime.Now;
                            nowDate = DateTime.Parse(nowDate.ToString());
                            // Both sides are whole dates. If the end date is three days after
                            // today, TotalDays is 3 and the count check runs; on or after the end
                            // date the value is 0 or less and the check is skipped.
                            TimeSpan remainDays = endDate - DateTime.Parse(nowDate.ToString("yyyy-MM-dd"));

                            // 判断授权状态值和授权到期时间
                            if ((int)remainDays.TotalDays> 0)//客户授权状态值为1  ， 并且授权到期时间大于当前日期
                            {
                                sql = "SELECT COUNT(*) AS countnub FROM dbo.Aps_Sys_User WHERE IsStop=0 AND Deleted=0";
                                // Counts every active, non-deleted user, including the one logging
                                // in.
                                int userCount = conn.ExecuteSingle<int>(0, sql);
                                /*如果现有用户数 量大于已经注册用户数量，
                                 * 并且当前账户是普通用户，则提示注册机提示窗口 提示“实际用户数超出注册用户数，
                                 * 请用超级用户登录后进行停用处理**/
                                if (userCount > regUserNum && oUserInfo.SysType!=1)
                                {
                                    return new ExecuteResult("实际用户数超出注册用户数，请用超级用户登录后进行停用处理");
                                }
                            }
                        }

                    }
                    catch
                    { }
                    #endregion

                    Random random = new Random();
                    // NextDouble is below 1, so the value lies between 1000000000 and 9999999999,
                    // always ten digits.
                    string CheckKey = ((long)(random.NextDouble() * 9000000000) + 1000000000).ToString();
                    DateTime dateTimeProvider = new UtcDateTimeProvider().GetNow();
                    // exp is the seconds from the Unix epoch to one day after the current UTC
                    // time, which gives the token a one-day lifetime.
                    double exp = Math.Round((dateTimeProvider.AddDays(1) - JwtValidator.UnixEpoch).TotalSeconds);
                    var payload = new Dictionary<string, object>()
                        {
                            { "LoginID", oUserInfo.LoginID },
                            { "LoginName", dto.UserName },
                            { "CheckKey", CheckKey },
                            {"exp", exp }
                        };

                    string LoginAppKey = JwtHelper.SetJwtEncode(payload, JwtHelper.JWT_SECRET);
                    oUserInfo.LoginAppKey = LoginAppKey;
                    oRes.UserInfo = oUserInfo;


                    // Overwrites any key stored from an earlier login for this LoginID.
                    sql = "UPDATE dbo.Aps_Sys_User SET LoginAppKey=@LoginAppKey WHERE LoginID=@LoginID";
                    conn.Execute(sql, new { LoginAppKey = oUserInfo.LoginAppKey, LoginID = oUserInfo.LoginID });
                    sql = "SELECT LimitID,LimitName,LimitValue FROM dbo.Aps_Sys_UserLimit WHERE LoginID=@LoginID";
                    oRes.UserLimits = conn.Query<UserLimit>(sql, new { LoginID = oUserInfo.LoginID }).ToList();
                    // Registers the new key under DBName and LoginID in the validation layer,
                    // alongside the copy in the user row.
                    MiniAppWebAPIValidation.SetUserJWTInfo(dto.DBName, oUserInfo.LoginID, LoginAppKey);
                }
 
                


                // The content is a WebUserLoginResModel; SSOLogin casts Content back to that type.
                return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.SUCCESS, "", "", oRes);
            }
            catch (Exception ex)
            {
                // The same GUID goes into the log entry and the returned message, so a user's
                // report can be matched to the logged exception.
                string id = Guid.NewGuid().ToString();
                Logger.Error(id+":" + ex.ToString());
                return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR, $"登录失败！异常原因:{id}", "", "");
            }
        
        }

        /// <summary>
        /// 单点登录：用账套的 SSO 密钥解密 token 得到登录信息，再按该用户走 UserLogin
        /// </summary>
        /// <returns></returns>
        public ExecuteResult SSOLogin()
        {
            try
            {
                WebSSOLoginReqModel dto = JsonConvert.DeserializeObject<WebSSOLoginReqModel>(Param.ToString());
                WebSSOLoginResModel oRes = new WebSSOLoginResModel();
                EchLoginModel echLogin;
                using (var conn = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(dto.DBName)))
                {
                    // The SSO key comes from the account-set database named in the request, not
                    // from the one named inside the token.
                    string secretKey = conn.ExecuteScalar<string>("SELECT ConfigValue FROM dbo.Aps_Sys_ConfigData WHERE ConfigKey='SSOAPISecretKey'");
                    // The decrypted JSON supplies the DBName and UserName used in every later
                    // step.
                    echLogin = JsonConvert.DeserializeObject<EchLoginModel>(AES.TTSSODescrypt(dto.token, secretKey, dto.key));
                }
                using (var conn = Manger.Resolve<IDbContextFactory>().CreateFxMaster())
                {
                    // The account set is looked up by the DBName from the token, and its DBName
                    // and AGUID feed the login request.
                    oRes.ZTInfo = conn.QueryFirstOrDefault<Dto.Output.Selector.Web.WebGetZTListResModel>(
                        "SELECT AGUID,DBName,ACode,AName FROM FMD_AccountList WHERE Display=1 AND Actived=1 AND ISDeleted=0 AND DBName=@DBName", new { echLogin.DBName });
                    if (oRes.ZTInfo == null)//账套有误，请检查
                    {
                        return new ExecuteResult("账套有误，请检查");
                    }
                }
                string passWord;
                using (var conn = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(oRes.ZTInfo.DBName)))
                {
                    // If no active user has this name, passWord stays null and is passed on to
                    // UserLogin that way.
                    passWord = conn.QueryFirstOrDefault<string>("SELECT PassWord FROM dbo.Aps_Sys_User WHERE IsStop=0 AND Deleted=0 AND UserName=@UserName", new { echLogin.UserName });
                }
                // Replacing Param is how UserLogin receives this request; Param still holds this
                // login JSON after SSOLogin returns.
                Param = JsonConvert.SerializeObject(new WebUserLoginReqModel { AGUID = oRes.ZTInfo.AGUID, DBName = oRes.ZTInfo.DBName, FactoryAppID = dto.FactoryAppID, UserName = echLogin.UserName, PassWord = passWord });
                ExecuteResult login = UserLogin();
                // Code is compared as the enum's name string, and any non-success result from
                // UserLogin is returned unchanged.
                if (login.Code != Dto.Enum.WeChat.ResCodeEnum.SUCCESS.ToString())
                {
                    return login;
                }
                oRes.UserInfo = ((WebUserLoginResModel)login.Content).UserInfo;
                oRes.UserLimits = ((WebUserLoginResModel)login.Content).UserLimits;
                return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.SUCCESS, "", "", oRes);
            }
            catch (Exception ex)
            {
                // Unlike UserLogin, no correlation id is logged or returned.
                Logger.Error(ex.ToString());
                return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR, "单点登录失败！", "", "");
            }
        }
        #endregion



    }
}
