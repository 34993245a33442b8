/*
 * Reads a factory app's registration row from the database named in the request and decrypts its
 * stored dates, using the app ID as the key. It returns a due time of 30 days after first use for
 * status "0", or the stored end date for status "1". Any failure is logged and returned as an
 * error result.
 */
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input;
using Newtonsoft.Json;
using System;
using System.Dynamic;
using System.Web;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// 系统API调用器
    /// </summary>
    public partial class WebSystemApiInvoker : TelriDor.MiniAppService.Invoker.Basic.BasicInvoker, TelriDor.MiniAppService.Invoker.Basic.IBasicInvoker
    {
        public ExecuteResult GetDueTime()
        {
            try
            {
			    PubReqDataModel req = JsonConvert.DeserializeObject<PubReqDataModel>(Param.ToString());
                dynamic regData = new ExpandoObject();
                using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(req.DBName))) 
                {
                    string execSql = @"SELECT FirstUseDate,RegStatus,EndDate FROM dbo.Aps_Sys_RegData WHERE FactoryAppID=@FactoryAppID";
                    // If no row matches, dynRes is null and the next line throws, which ends in
                    // the error result.
                    dynamic dynRes = db.QueryFirstOrDefault<dynamic>(execSql, new { FactoryAppID = req.FactoryAppID });
                    regData.regStatus = dynRes.RegStatus.ToString();
                    var AppID = TelriDor.MiniAppService.Common.AES.AesDecryptor_Base64(dynRes.FirstUseDate, req.FactoryAppID);

                    // A status other than "0" or "1" leaves dueTime unset in the returned data.
                    if (regData.regStatus == "0")//试用用户
                    {
                        // Formatting to yyyy-MM-dd and parsing again drops the time of day, so the
                        // due time falls at midnight.
                        regData.dueTime = DateTime.Parse(DateTime.Parse(AppID).ToString("yyyy-MM-dd")).AddDays(30);
                    }
                    else if (regData.regStatus == "1")
                    {
                        var EndDate = TelriDor.MiniAppService.Common.AES.AesDecryptor_Base64(dynRes.EndDate, req.FactoryAppID);
                        regData.dueTime = DateTime.Parse(DateTime.Parse(EndDate).ToString("yyyy-MM-dd"));
                    }
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", regData);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
    }
}
