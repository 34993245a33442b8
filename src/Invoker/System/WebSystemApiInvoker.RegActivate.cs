/*
 * Registers or unbinds a software dongle for a factory, depending on the request's Type field. The
 * request JSON is read from Param, and a remote call carrying this server's UUID is posted through
 * MiniAppProxyHelper. The factory's row in dbo.Aps_Sys_RegData is written only when the reply's
 * ResCode is "1". For registration the row is filled with dongle data, much of it AES-encrypted
 * under the factory app ID; for unbinding it is blanked. Failures come back as ExecuteResult
 * messages, and exceptions are logged and turned into a bare error result.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Proxy;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Dynamic;
using System.Web;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        #region 授权相关
        #region 软件狗注册激活
        /// <summary>
        /// 软件狗注册激活
        /// </summary>
        /// <returns></returns>
        public ExecuteResult RegActivate()
        {
            try
            {
                // Param holds the request JSON; a deserialization failure lands in the catch block
                // below.
                RegActivateReqModel request =
                JsonConvert.DeserializeObject<RegActivateReqModel>(Param.ToString());

                // Stays an empty object, and every success path returns it unchanged, so callers
                // only learn the result code.
                dynamic Res =
                       new ExpandoObject();

                //获取配置库连接
                using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(request.DBName)))
                {
                    // The database context is opened from the request's DBName and disposed on
                    // every return. The UUID is read once before branching because both the
                    // register and the unbind requests carry it.
                    string ServerUUID = GetUUID();

                    //注册
                    if (request.Type == "1")
                    {
                        // Type "1" registers. The outer proxy request names the remote method, and
                        // its ReqData holds the inner request as a JSON string, so the payload is
                        // JSON nested inside JSON.
                        MiniAppApiReqModel requestModel = new MiniAppApiReqModel
                        {
                            Method = "GetServerRegActivate"
                        };

                        GetServerRegActivateReqModel getServerRegActivateReqModel = new GetServerRegActivateReqModel();
                        getServerRegActivateReqModel.FactoryAppID = request.FactoryAppID;
                        getServerRegActivateReqModel.ServerUUID = ServerUUID;
                        getServerRegActivateReqModel.DogNo = request.DogNo;
                        getServerRegActivateReqModel.RegisterCode = request.RegisterCode;
                        requestModel.ReqData = JsonConvert.SerializeObject(getServerRegActivateReqModel);

                        // The reply is parsed as dynamic JSON. If it has no ResCode property,
                        // neither branch below runs and control drops to the final success return.
                        var res = JsonConvert.DeserializeObject<dynamic>(MiniAppProxyHelper.MiniAppProxyPostHelper(requestModel));

                        if (res.Property("ResCode") != null)
                        {
                            // Only ResCode "1" counts as success; any other code yields the
                            // generic sync-server error.
                            if (res.ResCode.ToString() == "1")
                            {
                                // ResData is itself a JSON payload, so it is parsed a second time
                                // into the typed response.
                                GetServerRegActivateResModel cerificationResponse = JsonConvert.DeserializeObject<GetServerRegActivateResModel>(res.ResData.ToString());

                                // Six known failure states each map to their own message. A state
                                // that is neither RegNormal nor one of these six falls through and
                                // is saved like a normal registration.
                                if (cerificationResponse.RegActivateState != "RegNormal")
                                {
                                    if (cerificationResponse.RegActivateState == "RegStop") return new ExecuteResult(ResCodeEnum.ERROR, "", "", "工厂已停用");
                                    else if (cerificationResponse.RegActivateState == "FactoryInexistence") return new ExecuteResult(ResCodeEnum.ERROR, "", "", "工厂不存在");
                                    else if (cerificationResponse.RegActivateState == "DogNoInexistence") return new ExecuteResult(ResCodeEnum.ERROR, "", "", "狗号不存在");
                                    else if (cerificationResponse.RegActivateState == "RegisterCodeInconformity") return new ExecuteResult(ResCodeEnum.ERROR, "", "", "狗号与验证码不一致,请确认后再操作");
                                    else if (cerificationResponse.RegActivateState == "DogNoRegistered") return new ExecuteResult(ResCodeEnum.ERROR, "", "", "狗号已经和其他工厂绑定");
                                    else if (cerificationResponse.RegActivateState == "AlreadyOtherDogNo") return new ExecuteResult(ResCodeEnum.ERROR, "", "", "该工厂已绑定其它狗号,请先解绑");
                                }
                                // LastUseDate, RegUserNum, BeginDate, EndDate and RegTime are
                                // AES-encrypted to Base64 with the request's FactoryAppID as key.
                                // Dongle numbers, pay type and RegStatus 1 are stored as given.
                                // LastUseDate and RegTime both take today's date formatted
                                // yyyy-MM-dd before encryption.
                                var param = new
                                {
                                    MainDogNo = cerificationResponse.RegData.MainDogNo,
                                    DogNo = cerificationResponse.RegData.DogNo,
                                    RegisterCode = cerificationResponse.RegData.RegisterCode,
                                    LastUseDate = AES.AesEncryptor_Base64(DateTime.Now.ToString("yyyy-MM-dd"), request.FactoryAppID),
                                    PayType = cerificationResponse.RegData.PayType,
                                    RegUserNum = AES.AesEncryptor_Base64(cerificationResponse.RegData.RegUserNum, request.FactoryAppID),
                                    BeginDate = AES.AesEncryptor_Base64(cerificationResponse.RegData.RegisterCode, request.FactoryAppID),
                                    EndDate = AES.AesEncryptor_Base64(cerificationResponse.RegData.RegEndDate, request.FactoryAppID),
                                    RegStatus = 1,
                                    RegTime = AES.AesEncryptor_Base64(DateTime.Now.ToString("yyyy-MM-dd"), request.FactoryAppID),
                                    FactoryAppID = cerificationResponse.RegData.FactoryAppID
                                };

                                // The row is matched by the FactoryAppID returned in RegData, not
                                // the one in the request. Because this is an UPDATE only, a
                                // missing row means nothing is written, yet success is still
                                // returned.
                                string SaveSql = @"UPDATE dbo.Aps_Sys_RegData SET MainDogNo=@MainDogNo,DogNo=@DogNo,RegisterCode=@RegisterCode,LastUseDate=@LastUseDate,PayType=@PayType,RegUserNum=@RegUserNum,BeginDate=@BeginDate,EndDate=@EndDate,RegStatus=@RegStatus,RegTime=@RegTime WHERE FactoryAppID=@FactoryAppID;";
                                db.Execute(SaveSql, param);

                                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", Res);
                            }
                            else
                            {
                                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "调用同步服务器异常,请稍后重试");
                            }
                        }
                    }

                    //解绑
                    else if (request.Type == "2")
                    {
                        // Type "2" unbinds. Its request carries the factory, dongle number and
                        // server UUID, but no registration code.
                        MiniAppApiReqModel requestModel = new MiniAppApiReqModel
                        {
                            Method = "RegDogNoUnBind"
                        };

                        RegDogNoUnBindReqModel regDogNoUnBindReqModel = new RegDogNoUnBindReqModel();
                        regDogNoUnBindReqModel.FactoryAppID = request.FactoryAppID;
                        regDogNoUnBindReqModel.DogNo = request.DogNo;
                        regDogNoUnBindReqModel.ServerUUID = ServerUUID;

                        requestModel.ReqData = JsonConvert.SerializeObject(regDogNoUnBindReqModel);

                        var res = JsonConvert.DeserializeObject<dynamic>(MiniAppProxyHelper.MiniAppProxyPostHelper(requestModel));

                        // As with registration, a reply without ResCode skips both outcomes and
                        // ends at the final success return.
                        if (res.Property("ResCode") != null)
                        {
                            if (res.ResCode.ToString() == "1")
                            {
                                var param = new
                                {
                                    FactoryAppID = request.FactoryAppID
                                };

                                // Every registration column, RegStatus included, is reset to an
                                // empty string for the FactoryAppID given in the request.
                                string SaveSql = @"UPDATE dbo.Aps_Sys_RegData SET MainDogNo='',DogNo='',RegisterCode='',LastUseDate='',PayType='',RegUserNum='',BeginDate='',EndDate='',RegStatus='',RegTime='' WHERE FactoryAppID=@FactoryAppID";
                                db.Execute(SaveSql, param);

                                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", Res);
                            }
                            else
                            {
                                // Any ResCode other than "1" from the unbind call is reported with
                                // this fixed message.
                                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "软件狗号不存在或者与验证码不匹配,请检查");
                            }
                        }
                    }

                }

                // Reached when Type is neither "1" nor "2", or when the reply lacks ResCode.
                // Nothing has been written, but success is returned.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", Res);
            }
            catch (Exception ex)
            {
                // The full exception text goes to the log, while the caller receives only an error
                // code with no message.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        #endregion

        #endregion
    }
}
