/*
 * Looks up the registration row for a factory app ID in the database named by the request,
 * decrypts its user count and end date when registration is active, and returns the row as the
 * result payload; exceptions are logged and become an error result. A private helper reads the
 * machine UUID through WMI.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Management;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        public ExecuteResult GetRegInfo()
        {
            try
            {
                // The model supplies the database name and FactoryAppID, which serves as both
                // query key and AES key.
                PubReqDataModel model = JsonConvert.DeserializeObject<PubReqDataModel>(Param.ToString());
                dynamic verInfo = new global::System.Dynamic.ExpandoObject();
                using (IDbContext conn = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(model.DBName)))
                {
                    string sql = "SELECT DogNo,RegisterCode,PayType,RegUserNum,RegStatus,EndDate FROM dbo.Aps_Sys_RegData WHERE FactoryAppID=@FactoryAppID";
                    dynamic reginfo = conn.QueryFirstOrDefault<dynamic>(sql, new { model.FactoryAppID });
                    // Only status "1" carries encrypted values; otherwise both fields are blanked.
                    if (reginfo.RegStatus.ToString() == "1")
                    {
                        var decryptor = int.Parse(AES.AesDecryptor_Base64(reginfo.RegUserNum, model.FactoryAppID));
                        // Counts of 100 or more become a fixed text label, so RegUserNum may be
                        // text or an int: decrypted "25" stays 25, while "150" becomes the label.
                        reginfo.RegUserNum = decryptor >= 100 ? "无限用户数" : decryptor;
                        reginfo.EndDate = AES.AesDecryptor_Base64(reginfo.EndDate, model.FactoryAppID);
                    }
                    else
                    {
                        reginfo.RegUserNum = "";
                        reginfo.EndDate = "";
                    }
                    verInfo = reginfo;
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", verInfo);
            }
            catch (Exception ex)
            {
                Logger.Error((ex.ToString()));
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        #region GetUUID
        private string GetUUID()
        {
            try
            {
                string uuid = String.Empty;
                ManagementClass mc = new ManagementClass("Win32_ComputerSystemProduct");
                ManagementObjectCollection moc2 = mc.GetInstances();
                // With several instances the last uuid wins; with none the result is the empty
                // string.
                foreach (ManagementObject mo in moc2)
                {
                    uuid = mo["uuid"].ToString();
                }
                return uuid;
            }
            catch
            {
                // Any WMI failure yields this marker string instead of throwing.
                return "UUID_ERROR";
            }
        }
        #endregion
    }
}
