/*
 * Creates or updates a user account in the database named by the request, then sends the user's
 * data to a remote service through a proxy. The request JSON in Param is read first. The code then
 * checks that a server address is configured and that the user name and mobile are not already
 * taken. It writes the user with an INSERT when Type is "1" and an UPDATE for any other Type. A
 * new account also gets one limit row per template row, and the proxy's answer picks the returned
 * message.
 */
using System;
using System.Data;
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Proxy;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// WebSystemApiInvoker
    /// </summary>
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {

        /// <summary>
        /// WEB - 添加或编辑账号
        /// </summary>
        /// <returns></returns>
        public Dto.ExecuteResult WebAddOrEditUser()
        {
            try
            {
                // If Param holds the JSON literal null, model is null and the next line throws
                // into the catch.
                var model= JsonConvert.DeserializeObject<WebAddOrEditUser>(Param.ToString());
                // Type "1" means add. Any LoginID sent by the client is replaced by the first 12
                // characters of a hyphen-free 32-character GUID.
                if (model.Type == "1")
                {
                    //禁止初始LoginID使用如下规则
                    model.UserLoginID = Guid.NewGuid().ToString("N").Substring(0, 12);
                }

                //虚拟用户默认用普通账套
                if (model.VirtualUser)
                {
                    // Virtual users are always stored with role "0", whatever role was requested.
                    model.UserRole = "0";
                }

                // The context is opened on the request's ZTDBName and is disposed by the using
                // block on every return path.
                using (IDbContext service = Manger.Resolve<IDbContextFactory>().CreateDbContext(model.ZTDBName))
                {
                    //增加服务器地址的验证
                    var serverSql= @"SELECT TOP 1 ServerUrl FROM dbo.Aps_Sys_ServerConfig";
                    string serverUrl= service.ExecuteScalar<string>(serverSql);
                    // A null or empty ServerUrl stops the request here, before any duplicate check
                    // or write.
                    if (string.IsNullOrEmpty(serverUrl))
                    {
                      return  new Dto.ExecuteResult(ResCodeEnum.ERROR, "", "", "【服务器地址】不正确，请配置正确后再操作");
                    }


                    DataTable dt = new DataTable();
                    string sql = string.Empty;
                    // This one parameter object feeds both the duplicate-count query and the
                    // INSERT or UPDATE.
                    var param = new { UserLoginID = model.UserLoginID, Mobile = model.Mobile, UserName = model.UserName,PassWord=model.PassWord, UserRole = model.UserRole, RealName = model.RealName, Comment = model.Comment, Erp_UserID = model.Erp_UserID, Erp_EID = model.Erp_EID, Erp_DID = model.Erp_DID, Erp_WID = model.Erp_WID, Erp_KID = model.Erp_KID,model.VirtualUser };
                    string wheresql = "";
                    if (model.Type == "0")
                    {
                        // When editing, the user's own row is excluded so that keeping the same
                        // name or mobile is not a duplicate. Type values other than "0" and "1"
                        // get no exclusion but still take the UPDATE branch.
                        wheresql = " AND LoginID !=@UserLoginID";
                    }
                    // UNION ALL gives two rows in order: row 0 counts matching user names and row
                    // 1 counts matching mobiles, both among non-deleted users. For example, a free
                    // name and a mobile used by one other user give 0 and 1, which returns
                    // "MobileRepeat".
                    dt = service.QueryDataTable("SELECT COUNT(*) FROM Aps_Sys_User WHERE Deleted = '0' AND UserName=@UserName "+ wheresql + " UNION ALL SELECT COUNT(*) FROM Aps_Sys_User WHERE Deleted = '0' AND Mobile=@Mobile "+ wheresql , param);
                    if (dt.Rows.Count > 0)
                    {
                        // The name is checked first, so if both values are duplicated only
                        // "UserNameRepeat" is reported.
                        if ((int)dt.Rows[0][0] > 0)
                        {
                            // Duplicates come back with a SUCCESS code, so the caller must tell
                            // them apart by the message text.
                            return new Dto.ExecuteResult(ResCodeEnum.SUCCESS, "", "", "UserNameRepeat");
                        }
                        if ((int)dt.Rows[1][0] > 0)
                        {
                            return new Dto.ExecuteResult(ResCodeEnum.SUCCESS, "", "", "MobileRepeat");
                        }
                    }

                    if (model.Type == "1")
                    {
                        sql = $@"INSERT INTO Aps_Sys_User (LoginID,Mobile,UserName,PassWord,UserRole,RealName,Comment,Erp_UserID,Erp_EID,Erp_DID,Erp_WID,Erp_KID,CreateTime,VirtualUser)
                                          VALUES(@UserLoginID,@Mobile,@UserName,@PassWord,@UserRole,@RealName,@Comment,@Erp_UserID,@Erp_EID,@Erp_DID,@Erp_WID,@Erp_KID,CONVERT(NVARCHAR(50), GETDATE(),120),@VirtualUser)";
                    }
                    else
                    {
                        sql = $@"UPDATE Aps_Sys_User SET VirtualUser = @VirtualUser,Mobile=@Mobile,UserName=@UserName,PassWord=@PassWord,UserRole=@UserRole,RealName=@RealName,Comment=@Comment,Erp_UserID=@Erp_UserID,Erp_EID=@Erp_EID,Erp_DID=@Erp_DID,Erp_WID=@Erp_WID,Erp_KID=@Erp_KID,UpdateTime=CONVERT(NVARCHAR(50), GETDATE(),120) WHERE LoginID =@UserLoginID AND Deleted ='0'";
                    }
                    // Execute returns the affected row count. An UPDATE that matches no
                    // non-deleted LoginID gives 0 and ends in "编辑失败".
                    if (service.Execute(sql, param) > 0)
                    {
                        if (model.Type == "1")
                        {
                            sql = $@"INSERT INTO Aps_Sys_UserLimit(LoginID,LimitID,ParID,Level,SonNum,LimitNameEn,LimitName,LimitValue,CreateTime,UpdateTime)
										 SELECT @UserLoginID,LimitID,ParID,Level,SonNum,LimitNameEn,LimitName,0,GETDATE(),GETDATE() FROM Aps_Model_UserLimit;";
                            // Every row of Aps_Model_UserLimit is copied for the new LoginID with
                            // LimitValue 0, so a new user starts with all limits at 0.
                            service.Execute(sql, new { UserLoginID = model.UserLoginID });
                        }
                        var req = new MiniAppApiReqModel();
                        req.Method = "SubmitUserData";
                        var submitUserData = new SubmitUserDataReqModel();
                        submitUserData.FactoryAppID = model.FactoryAppID;
                        submitUserData.DBName = model.DBName;
                        submitUserData.UserData = new UserData();
                        submitUserData.UserData.LoginID = model.UserLoginID;
                        submitUserData.UserData.Mobile = model.Mobile;
                        submitUserData.UserData.UserName = model.UserName;
                        submitUserData.UserData.PassWord = model.PassWord;
                        submitUserData.UserData.RealName = model.RealName;
                        // The remote model takes VirtualUser as "1" or "0", and IsStop is always
                        // sent as "0".
                        submitUserData.UserData.VirtualUser = model.VirtualUser == true ? "1" : "0";
                        submitUserData.UserData.IsStop = "0";
                        submitUserData.UserData.Comment = model.Comment;
                        req.ReqData = JsonConvert.SerializeObject(submitUserData);
                        dynamic proxyRes = JsonConvert.DeserializeObject<dynamic>(MiniAppProxyHelper.MiniAppProxyPostHelper(req));
                        // The response is parsed as a JObject, and Property returns null when
                        // ResCode is absent, such as on an empty or error reply.
                        if (proxyRes.Property("ResCode") == null)
                        {
                            return new Dto.ExecuteResult(ResCodeEnum.ERROR, "", "", "网络异常,请稍后重试");
                        }
                        // ResCode "1" returns "编辑成功" for both add and edit.
                        if (proxyRes.ResCode.ToString() == "1")
                        {
                            return new Dto.ExecuteResult(ResCodeEnum.SUCCESS, "", "", "编辑成功");
                        }
                        else
                        {
                            // If ResData or FactoryVerifyCode is missing, this line throws and the
                            // catch returns the generic error.
                            string resData = proxyRes.ResData.FactoryVerifyCode.ToString();
                            if (resData == "FactoryStop")
                            {
                                return new Dto.ExecuteResult(ResCodeEnum.ERROR, "", "", "该工厂为停用状态");
                            }
                            else if(resData== "FactoryInconformity")
                            {
                                return new Dto.ExecuteResult(ResCodeEnum.ERROR, "", "", "该工厂数据有误,请检查是否备份还原后没有重新配置连接配置");
                            }
                            return new Dto.ExecuteResult(ResCodeEnum.ERROR, "", "", "网络异常,请稍后重试");
                        }
                    }
                    else
                    {
                        return new Dto.ExecuteResult(ResCodeEnum.ERROR, "", "", "编辑失败");
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text is only logged; the caller receives a bare ERROR result
                // with no message.
                Logger.Error(ex.ToString());
 return new Dto.ExecuteResult(ResCodeEnum.ERROR);
            }
        }
    }

}
