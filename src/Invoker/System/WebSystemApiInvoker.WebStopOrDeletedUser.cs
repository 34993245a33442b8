/*
 * Applies one bulk change to a set of users in the database named by ZTDBName, chosen by the
 * request's Type: mark deleted (0), set stop state (1), set password (2) or set the Erp_* account
 * fields (3). The JSON in Param is parsed, the LoginIDs are collected, and a non-empty ServerUrl
 * row must exist before a single UPDATE runs. If that UPDATE touches any row, types 0 and 1 send
 * one SubmitOperateUserData call through MiniAppProxyHelper, and type 2 sends one SubmitUserData
 * call per user. The proxy reply becomes the result, and any exception is logged and ends in a
 * bare error result.
 */
using Newtonsoft.Json;
using System.Linq;
using Carpa;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input;
using TelriDor.MiniAppService.Dto.Input.Proxy;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Dto.Output;
using TelriDor.MiniAppService.Dto.Output.System;
using TelriDor.MiniAppService.Invoker.Basic;
using System;
using System.Collections;
using System.Collections.Generic;
using Carpa.TTGraspS.Extensioins;
using TelriDor.DbConnection;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// 系统相关接口调用处理器
    /// </summary>
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        #region 终止或删除用户
        /// <summary>
        /// 终止或删除用户
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebStopOrDeletedUser()
        {
            try
            {
                // Param holds the request as JSON text; malformed JSON or a missing LoginIDList
                // throws and lands in the catch below.
                WebStopOrDeletedUserModel stopOrDeletedUserModel = JsonConvert.DeserializeObject<WebStopOrDeletedUserModel>(Param.ToString());

                // Collects the LoginID strings that are later bound to the IN list of the UPDATE.
                ArrayList arr = new ArrayList();
                string sql = string.Empty;
                string field = string.Empty;
                foreach (var item in stopOrDeletedUserModel.LoginIDList)
                {
                    arr.Add(item.LoginID);
                }
                // Each branch yields a fragment that starts with a comma so it can be appended
                // after "UpdateTime = GETDATE()" in the SET list; any other Type leaves field
                // empty, so only UpdateTime changes.
                if (stopOrDeletedUserModel.Type == "0")//删除用户
                {
                    // Deletion is a flag set to the request's State value, not a row removal.
                    field = ",Deleted = @State";
                }
                else if (stopOrDeletedUserModel.Type == "1")//修改用户状态
                {
                    field = ",IsStop = @State";
                }
                else if (stopOrDeletedUserModel.Type == "2")//修改密码
                {
                    field = ",PassWord = @PassWord";
                }
                else if (stopOrDeletedUserModel.Type == "3")//修改Erp账号密码
                {
                    field = ",Erp_UserID = @Erp_UserID,Erp_EID = @Erp_EID, Erp_DID=@Erp_DID, Erp_WID=@Erp_WID,Erp_KID =@Erp_KID  ";
                }

                // Opened on ZTDBName, while the proxy payloads below carry DBName, a separate
                // request field.
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(stopOrDeletedUserModel.ZTDBName))
                {
                    // Precondition check: no user row is changed unless a non-empty ServerUrl is
                    // configured; the value itself is only tested here.
                    sql = "SELECT TOP 1 ServerUrl FROM dbo.Aps_Sys_ServerConfig";
                    var serverConfig = dbContext.ExecuteScalar<string>(sql);
                    if (string.IsNullOrEmpty(serverConfig))
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "", "", "【服务器地址】不正确，请配置正确后再操作");
                    }

                    // One parameter object serves every Type; the SQL text refers only to the
                    // members its field fragment names, plus LoginIDArr.
                    var param=new {
                            LoginIDArr= arr.ToArray(typeof(string)),
                            State = stopOrDeletedUserModel.State,
                            PassWord = stopOrDeletedUserModel.PassWord,
                            Erp_UserID = stopOrDeletedUserModel.Erp_UserID,
                            Erp_EID = stopOrDeletedUserModel.Erp_EID,
                            Erp_DID = stopOrDeletedUserModel.Erp_DID,
                            Erp_WID = stopOrDeletedUserModel.Erp_WID,
                            Erp_KID = stopOrDeletedUserModel.Erp_KID
                        };

                    // For Type "1" this yields "UPDATE Aps_Sys_User SET UpdateTime = GETDATE()
                    // ,IsStop = @State WHERE LoginID in @LoginIDArr;"; string.Format has no
                    // placeholders here, so it just returns the concatenation.
                    sql = string.Format(@"UPDATE Aps_Sys_User SET UpdateTime = GETDATE() " + field + @" WHERE LoginID in @LoginIDArr;");
                    // Execute returns the affected row count; zero (no LoginID matched) skips all
                    // remote calls and returns the failure message.
                    if (dbContext.Execute(sql, param) > 0)
                    {
                        // Type "3" changes only the local table and goes straight to the success
                        // result.
                        if (stopOrDeletedUserModel.Type == "0" || stopOrDeletedUserModel.Type == "1" || stopOrDeletedUserModel.Type == "2")
                        {
                            MiniAppApiReqModel miniAppApiReqModel = new MiniAppApiReqModel();
                            // Delete and stop/enable share one batch request listing every
                            // LoginID.
                            if (stopOrDeletedUserModel.Type == "0" || stopOrDeletedUserModel.Type == "1")
                            {
                                miniAppApiReqModel.Method = "SubmitOperateUserData";
                                SubmitOperateUserDataReqModel submitOperateUserDataReqModel = new SubmitOperateUserDataReqModel();
                                submitOperateUserDataReqModel.FactoryAppID = stopOrDeletedUserModel.FactoryAppID;
                                submitOperateUserDataReqModel.DBName = stopOrDeletedUserModel.DBName;
                                submitOperateUserDataReqModel.UserDataList = new List<SubmitOperateUserDataList>();
                                foreach (var item in stopOrDeletedUserModel.LoginIDList)
                                {
                                    arr.Add(item.LoginID);
                                    submitOperateUserDataReqModel.UserDataList.Add(new SubmitOperateUserDataList()
                                    {
                                        LoginID = item.LoginID
                                    });
                                }

                                if (stopOrDeletedUserModel.Type == "0")
                                {
                                    submitOperateUserDataReqModel.OperateType = "Delete";
                                }
                                else if (stopOrDeletedUserModel.Type == "1")
                                {
                                    // State "1" means stop; any other State value, such as "0", is
                                    // sent as Enable.
                                    submitOperateUserDataReqModel.OperateType = stopOrDeletedUserModel.State == "1" ? "Stop" : "Enable";
                                }
                                miniAppApiReqModel.ReqData = JsonConvert.SerializeObject(submitOperateUserDataReqModel);
                                // The proxy reply is parsed as a dynamic JSON object so its fields
                                // can be probed by name.
                                var result = JsonConvert.DeserializeObject<dynamic>(MiniAppProxyHelper.MiniAppProxyPostHelper(miniAppApiReqModel));
                                #region 根据返回的结果
                                // A reply without ResCode is treated as a transport failure rather
                                // than a refusal.
                                if (result.Property("ResCode") == null)
                                {
                                    return new ExecuteResult(ResCodeEnum.ERROR, "", "", "网络异常,请稍后重试");
                                }
                                // ResCode "1" is the only success value; anything else is examined
                                // through FactoryVerifyCode.
                                if (result.ResCode.ToString() == "1")
                                {
                                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "修改成功");
                                }
                                else
                                {
                                    // FactoryVerifyCode selects the message; an unknown code falls
                                    // back to the network message, and a reply lacking ResData
                                    // throws into the catch.
                                    switch ((string)result.ResData.FactoryVerifyCode.ToString())
                                    {
                                        case "FactoryStop": return new ExecuteResult(ResCodeEnum.ERROR, "", "", "该工厂为停用状态");
                                        case "FactoryInconformity": return new ExecuteResult(ResCodeEnum.ERROR, "", "", "该工厂数据有误,请检查是否备份还原后没有重新配置连接配置");
                                        default: return new ExecuteResult(ResCodeEnum.ERROR, "", "", "网络异常,请稍后重试");
                                    }
                                }
                                #endregion
                            }
                            if (stopOrDeletedUserModel.Type == "2")
                            {
                                foreach (var item in stopOrDeletedUserModel.LoginIDList)
                                {
                                    arr.Add(item.LoginID);
                                }
                                using (IDbContext ztkDbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(stopOrDeletedUserModel.ZTDBName))
                                {
                                    // Password changes are synced one user at a time, and each
                                    // payload is rebuilt from that user's current row.
                                    foreach (var item in stopOrDeletedUserModel.LoginIDList)
                                    {
                                        // VirtualUser is cast to a one-character string so it can
                                        // be copied straight into the string field of the payload.
                                        var user = ztkDbContext.QueryFirstOrDefault(@"SELECT Mobile,UserName,RealName,CAST(VirtualUser AS VARCHAR(1)) as VirtualUser,Comment FROM dbo.Aps_Sys_User WHERE LoginID=@LoginID",new { LoginID = item.LoginID});
                                        miniAppApiReqModel.Method = "SubmitUserData";
                                        SubmitUserDataReqModel submitUserDataReqModel = new SubmitUserDataReqModel();
                                        submitUserDataReqModel.FactoryAppID = stopOrDeletedUserModel.FactoryAppID;
                                        submitUserDataReqModel.DBName = stopOrDeletedUserModel.DBName;
                                        submitUserDataReqModel.UserData = new UserData();
                                        submitUserDataReqModel.UserData.LoginID = item.LoginID;
                                        submitUserDataReqModel.UserData.Mobile = user.Mobile;
                                        submitUserDataReqModel.UserData.UserName = user.UserName;
                                        // The new password comes from the request, not from the
                                        // row, which the UPDATE above has already changed.
                                        submitUserDataReqModel.UserData.PassWord = stopOrDeletedUserModel.PassWord;
                                        submitUserDataReqModel.UserData.RealName = user.RealName;
                                        submitUserDataReqModel.UserData.VirtualUser = user.VirtualUser;
                                        // The synced user is always reported as not stopped,
                                        // whatever IsStop holds locally.
                                        submitUserDataReqModel.UserData.IsStop = "0";
                                        submitUserDataReqModel.UserData.Comment = user.Comment;


                                        miniAppApiReqModel.ReqData = JsonConvert.SerializeObject(submitUserDataReqModel);
                                        // Sent once per LoginID; with three users this loop makes
                                        // three proxy calls.
                                        var result = JsonConvert.DeserializeObject<dynamic>(MiniAppProxyHelper.MiniAppProxyPostHelper(miniAppApiReqModel));
                                        #region 根据返回的结果
                                        if (result.Property("ResCode") == null)
                                        {
                                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "网络异常,请稍后重试");
                                        }
                                        if (result.ResCode.ToString() == "1")
                                        {
                                            // Moves on to the next user; only when every user
                                            // succeeds does control reach the final success
                                            // result.
                                            continue;
                                        }
                                        else
                                        {
                                            // Returning on the first failure leaves later users
                                            // unsent, while earlier users in the loop have already
                                            // been posted.
                                            switch ((string)result.ResData.FactoryVerifyCode.ToString())
                                            {
                                                case "FactoryStop": return new ExecuteResult(ResCodeEnum.ERROR, "", "", "该工厂为停用状态");
                                                case "FactoryInconformity": return new ExecuteResult(ResCodeEnum.ERROR, "", "", "该工厂数据有误,请检查是否备份还原后没有重新配置连接配置");
                                                default: return new ExecuteResult(ResCodeEnum.ERROR, "", "", "网络异常,请稍后重试");
                                            }
                                        }
                                        #endregion
                                    }
                                }
                            }
                        }
                        // Reached after all type "2" syncs succeed, or directly for type "3" and
                        // for any other Type value.
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "修改成功");
                    }
                    // The UPDATE matched no rows.
                    return new ExecuteResult(ResCodeEnum.ERROR, "", "", "修改失败");
                }
            }
            catch (Exception ex)
            {
                // Catches parse errors, database errors and missing members on the dynamic proxy
                // reply alike; the full exception text goes only to the log.
                Logger.Error(ex.ToString());
                // The caller gets an error code with no message in this case.
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion
    }
}
