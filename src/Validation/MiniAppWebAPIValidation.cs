/*
 * Checks requests to methods under the fxminiappservice.web prefix and lets all other methods
 * through. Apart from four login and selector methods, such a request must carry an authorization
 * token that exactly matches the token stored for its account set and LoginID, and that token's
 * exp must not have passed. Two static maps act as caches: one maps account-set AGUID to a
 * database name, and one maps database name and LoginID to a token. Both maps are shared across
 * requests and guarded by one lock. SetUserJWTInfo writes into the token map.
 */
using Carpa;
using Carpa.Dependency;
using TelriDor.DbConnection;
using static TelriDor.MiniAppService.Common.Utils;
using TelriDor.MiniAppService.Dto;
using JWT;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Web;
using System.Web.SessionState;

namespace TelriDor.MiniAppService.Validation
{
    public class MiniAppWebAPIValidation : IValidation
    {
        /// <summary>
        /// Resolves the factory for the per-account-set database context when the token cache
        /// misses.
        /// </summary>
        protected IIocManager Manger = IocManager.Instance;
        //账套编号-账套连接
        protected static Dictionary<string, string> ztCodeToDBName = new Dictionary<string, string>();
        //用户账套JWT
        //账套-登录账户-jwt
        public static MultiDictionary<string, string, string> multDicUserJWT = new MultiDictionary<string, string, string>();
        /// <summary>
        /// Single lock shared by both static dictionaries, so reads and writes of either never
        /// overlap.
        /// </summary>
        private static object obj = new object();
        public ValidationResult Validate(ApiParameter parameter)
        {
            // Only methods with this prefix are checked; anything else falls through to the empty
            // result at the end.
            if (parameter.s3PostParm.method.ToString().ToLower().StartsWith("fxminiappservice.web"))
            {
                //单点登录
                if (parameter.s3PostParm.method.ToString().ToLower() == "fxminiappservice.webselector.getztlist" ||
                    parameter.s3PostParm.method.ToString().ToLower() == "fxminiappservice.websystem.checkissaas" ||
                    parameter.s3PostParm.method.ToString().ToLower() == "fxminiappservice.websystem.userlogin" ||
                    parameter.s3PostParm.method.ToString().ToLower() == "fxminiappservice.websystem.ssologin")
                {
                    // These entry points are used before a token exists, so they skip every check
                    // below.
                    return ValidationResult.Empty;
                }
                string token = parameter.header["authorization"];
                if (token == null)
                {
                    // A missing header ends validation here, before any database access.
                    return new ValidationResult(ApiCode.NoToken, "token丟失,请登录");
                }
                string ztCode = parameter.s3PostParm.content.AGUID;
                string dbName;
                // On a cache miss the AGUID is looked up in FMD_AccountList on the master
                // database; an unknown AGUID fails with an account-set error.
                if (!TryGetDBName(ztCode, out dbName))
                {
                    //账套编码-账套连接
                    using (var context = IocManager.Instance.Resolve<IDbContextFactory>().CreateFxMaster())
                    {
                        var parm = new { AGUID = ztCode };
                        var sqlStr = string.Format(@"SELECT DBName FROM [FMD_AccountList] WHERE AGUID=@AGUID");
                        var result = context.SelectFirstRow(sqlStr, parm);
                        if (result == null)
                        {
                            return new ValidationResult(ApiCode.Error, "账套错误");
                        }
                        lock (obj)
                        {
                            // Checked again under the lock, because another request may have added
                            // the same AGUID since TryGetDBName ran, and Add would throw on a
                            // duplicate.
                            if (!ztCodeToDBName.Keys.Contains(ztCode))
                            {
                                //账套及连接
                                ztCodeToDBName.Add(ztCode, result.GetValue<string>("dbname"));
                            }
                        }
                    }
                }
                // Reads the name again so dbName is filled whether it came from the cache or the
                // query just made.
                TryGetDBName(ztCode, out dbName);
                // ZTDBName receives a full connection string, not the bare name, and is used as
                // such below.
                parameter.s3PostParm.content.ZTDBName = GetConnectionStringDBName(dbName);

                //根据账套 查询用户对应的jwt
                string jwtFromZTDBName;
                lock (obj)
                {
                    // A missing entry comes back as the empty string default, which triggers the
                    // database lookup.
                    jwtFromZTDBName = multDicUserJWT.Get(dbName, parameter.s3PostParm.content.LoginID.ToString(), string.Empty);
                }
                if (string.IsNullOrEmpty(jwtFromZTDBName))
                {
                    // The lock is held across the query, so concurrent cache misses are handled
                    // one at a time.
                    lock (obj)
                    {
                        using (IDbContext context = Manger.Resolve<IDbContextFactory>().CreateDbContext(parameter.s3PostParm.content.ZTDBName.ToString()))
                        {
                            string querySql = string.Format(@"SELECT LoginAppKey FROM dbo.Aps_Sys_User WHERE LoginID = @LoginID");

                            string queryResult = context.QueryFirstOrDefault<string>(querySql, new {LoginID=parameter.s3PostParm.content.LoginID.ToString()}, null, null);
                            if (!string.IsNullOrEmpty(queryResult))
                            {
                                // ztCodeToDBName[ztCode] equals dbName here, so the token is
                                // cached under the same key that was read above.
                                multDicUserJWT.Set(ztCodeToDBName[ztCode], parameter.s3PostParm.content.LoginID.ToString(), queryResult);
                                jwtFromZTDBName = queryResult;
                            }
                            else
                            {
                                return new ValidationResult(ApiCode.NoToken, "登录已失效，请重新登录");
                            }

                        }
                    }
                }

                //jwt非一账套一用户一jwt
                if (jwtFromZTDBName!=token)
                {
                    // Only the single stored token is accepted, so once SetUserJWTInfo replaces
                    // it, any earlier token for that user is rejected.
                    return new ValidationResult(ApiCode.NoToken, "登录已失效，请重新登录");
                }

                try
                {
                    //类 UserInfo 需要传值的参数 
                    var jwtDecodeResult = JwtHelper.GetJwtDecode(token, JwtHelper.JWT_SECRET);
                    if (string.IsNullOrEmpty(jwtDecodeResult.exp))
                    {
                        return new ValidationResult(ApiCode.NoToken, "解密时间错误");
                    }
                    // exp is read as seconds since the Unix epoch, so the expiry is built by
                    // adding it to the epoch in local time.
                    DateTime dtstart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                    // Appending seven zeros multiplies the seconds by ten million, turning them
                    // into 100-nanosecond ticks; for example, exp "60" becomes 600000000 ticks,
                    // which is 60 seconds.
                    long lTime = long.Parse(jwtDecodeResult.exp + "0000000");
                    TimeSpan toNow = new TimeSpan(lTime);
                    //Ticks -----到期时间
                    DateTime targetDt = dtstart.Add(toNow);
                    //对Ticks 处理
                    if (targetDt < DateTime.Now)
                    {
                        return new ValidationResult(ApiCode.NoToken, "登录失效，请重新登录");
                    }
                }
                catch (Exception ex)
                {
                    // A decode failure or an exp that is not numeric ends up here and returns the
                    // exception text as the message.
                    return new ValidationResult(ApiCode.NoToken, ex.ToString());
                }
            }

            return ValidationResult.Empty;

        }

        public static string GetConnectionStringDBName(string ZTDBName) {
            // Returns the connection string that ConnectionUtils builds for the database name.
            string connectionString = ConnectionUtils.GetConnectionString(ZTDBName);
            return connectionString;
        }

        private static bool TryGetDBName(string ztCode, out string dbName)
        {
            lock (obj)
            {
                return ztCodeToDBName.TryGetValue(ztCode, out dbName);
            }
        }
        /// <summary>
        /// Overwrites any token stored for the pair, which makes the previous token fail the
        /// exact-match check in Validate.
        /// </summary>
        public static void SetUserJWTInfo(string dbName,  string loginID, string jwt)
        {
            lock (obj)
            {
                multDicUserJWT.Set(dbName, loginID, jwt);
            }
        }
    }
}
