/*
 * Builds the server configuration reply for a request whose JSON in Param carries an account GUID,
 * a database name and a factory app ID. The account name comes from the master database. The
 * server configuration rows and the registration record come from the database named by DBName.
 * Each call makes sure a registration row exists and stamps its last-use date, then reads that row
 * back to derive a registration state, and all three values return as properties of one dynamic
 * object.
 */
using System;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input;
using TelriDor.MiniAppService.Dto.Output;
using Newtonsoft.Json;

using NPOI.HSSF.Util;
using Carpa.Dependency;
using TelriDor.MiniAppService.Common;
namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker
    {
        #region 获取服务器配置信息

        /// <summary>
        /// 获取Windows服务器最新配置信息
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetServerConfig()
        {
            try
            {
                // A failure here or in any database step below reaches the outer catch, which logs
                // it and returns a bare ERROR result.
                PubReqDataModel pp = JsonConvert.DeserializeObject<PubReqDataModel>(Param.ToString());

                dynamic retData = new global::System.Dynamic.ExpandoObject();

                using (var DbContext = Manger.Resolve<IDbContextFactory>().CreateFxMaster())
                {
                    var param = new
                    {
                        AGUID = pp.AGUID
                    };

                    string sql = string.Format(@"SELECT AName FROM [FMD_AccountList] WHERE AGUID=@AGUID");
                    retData.ZTName = DbContext.ExecuteScalar<string>(sql, param);//组合名称
                }


                // The connection string is built from the request's DBName, so the configuration
                // and registration data are kept per database.
                using (var DbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(pp.DBName)))
                {
                    string sql = string.Format(@"SELECT SysID,FactoryCode,FactoryName,ServerUrl,FactoryAppID,Comment FROM Aps_Sys_ServerConfig");
                    retData.ServerInfo = DbContext.QueryDataTable(sql);

                    // The insert runs only for an unseen FactoryAppID, so FirstUseDate keeps the
                    // first call's value, while LastUseDate is overwritten on every call.
                    sql = @"IF NOT EXISTS(SELECT 1 FROM [dbo].[Aps_Sys_RegData] WHERE FactoryAppID=@FactoryAppID)
                            BEGIN
	                        INSERT dbo.Aps_Sys_RegData
	                        (
	                            FactoryAppID,
	                            FirstUseDate
	                        )
	                        VALUES
	                        (   @FactoryAppID,        -- FactoryAppID - varchar(50)
	                            @FirstUseDate        -- FirstUseDate - varchar(100)
	                        )
                            END;
                            UPDATE dbo.Aps_Sys_RegData SET LastUseDate=@LastUseDate WHERE FactoryAppID=@FactoryAppID;";
                    // Today's date without the time is passed through the AES helper keyed by
                    // FactoryAppID and written to both date columns, and the helper with the same
                    // key turns it back into a date string further down.
                    string FirUseDate = AES.AesEncryptor_Base64(DateTime.Now.ToString("yyyy-MM-dd"), pp.FactoryAppID);
                    DbContext.Execute(sql, new { FactoryAppID = pp.FactoryAppID, FirstUseDate = FirUseDate, LastUseDate = FirUseDate });

                    // This default stays in place while the trial is still running, or when
                    // RegStatus is not 3, 0 or 1.
                    retData.RegActivateState = "TryNormal";
                    //试用期判断维护
                    try
                    {
                        sql = @"SELECT FirstUseDate,RegStatus,EndDate FROM dbo.Aps_Sys_RegData WHERE FactoryAppID=@FactoryAppID";
                        var retObj = DbContext.QueryFirstOrDefault<dynamic>(sql, new { FactoryAppID = pp.FactoryAppID });
                        var rstatus = retObj.RegStatus.ToString();
                        var FirUDate = AES.AesDecryptor_Base64(retObj.FirstUseDate, pp.FactoryAppID);
                        if (rstatus == "3") //注册已停用
                        {
                            retData.RegActivateState = "RegStop";
                        }
                        else if (rstatus == "0") //还没有注册，试用期
                        {
                            // Formatting and reparsing drop the time of day, so the difference is
                            // in whole days. A first use 30 days ago gives 0 and stays TryNormal,
                            // while 31 days ago gives -1 and becomes TryOut.
                            var difsec = (int)((TimeSpan)(DateTime.Parse(DateTime.Parse(FirUDate).ToString("yyyy-MM-dd")).AddDays(30d) - DateTime.Parse(DateTime.Parse(DateTime.Now.ToString()).ToString("yyyy-MM-dd"))))
                                .TotalDays;
                            if (difsec < 0)
                            {
                                retData.RegActivateState = "TryOut";
                            }
                        }
                        else if (rstatus == "1") //正常注册
                        {
                            var endDate = AES.AesDecryptor_Base64(retObj.EndDate, pp.FactoryAppID);
                            // Measures the end date minus today in whole days: an end date of
                            // today gives 0 and RegNormal, and yesterday gives -1 and RegOut.
                            var difsec = (int)((TimeSpan)((DateTime.Parse(DateTime.Parse(endDate).ToString("yyyy-MM-dd"))) - DateTime.Parse(DateTime.Parse(DateTime.Now.ToString()).ToString("yyyy-MM-dd"))))
                                .TotalDays;
                            if (difsec < 0)
                            {
                                retData.RegActivateState = "RegOut";
                            }
                            else
                            {
                                retData.RegActivateState = "RegNormal";
                            }
                        }
                    }
                    catch
                    {
                        // A missing row, a value the AES helper cannot turn back or an unparsable
                        // date ends up here, and the reply is still SUCCESS.
                        retData.RegActivateState = "RegError";
                    }
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", retData);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion

    }
}
