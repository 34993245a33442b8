/*
 * Adds, edits or deletes the server connection configuration in a single call. It parses the
 * request JSON from Param, normalizes the server URL, validates it with CheckUrl and looks up the
 * account code in the master database. It then posts the change to the mini-app proxy through
 * MiniAppProxyHelper. Local changes to Aps_Sys_ServerConfig happen only after that reply, and Add
 * and Edit insert or update the row from factory data the proxy returns. Add and Edit also call
 * SubmitAllUserData before writing, and Del writes an Aps_Sys_Log entry. Any exception is logged
 * and becomes a bare error result.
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
        #region Web_连接配置

        /// <summary>
        /// 1.连接配置-操作配置
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebOperateServerConfig()
        {
            // Everything runs inside this try, so a null ServerUrl, an unparsable Param or a
            // missing member on the dynamic proxy response ends in the catch below rather than
            // propagating.
            try
            {
                WebOperateServerConfigModel req = JsonConvert.DeserializeObject<WebOperateServerConfigModel>(Param.ToString());
                //设置EditionName
                req.EditionName = "TTERPS3_7_1";
                req.ServerUrl = req.ServerUrl.EndsWith("/") ? req.ServerUrl.Substring(0, req.ServerUrl.Length - 1) : req.ServerUrl;
                int index = req.ServerUrl.IndexOf("/index.html");
                req.ServerUrl = index != -1 ? req.ServerUrl.Substring(0, index) : req.ServerUrl;
                // CheckUrl receives the request with the already normalized URL. When it fails,
                // the returned message asks for an address reachable from the public network.
                if (!CheckUrl(req))
                {
                    return new ExecuteResult(ResCodeEnum.ERROR, "", "", "请填写支持外网访问的地址");
                }
                // obj is the data of every success result. It only ever gains a FactoryState
                // member, so for Del, or when the proxy reply has no ResCode, it goes back empty.
                dynamic obj = new ExpandoObject();
                #region 获得AccountCode
                // The master database context is disposed before the tenant database is opened.
                // AccountCode stays null when no FMD_AccountList row matches AGUID, and that null
                // is still sent for Add and Edit.
                using (var fxMasterDbContext = Manger.Resolve<IDbContextFactory>().CreateFxMaster())
                {
                    string accountCodeSql = string.Format(@"SELECT ACode FROM [FMD_AccountList] WHERE AGUID=@AGUID");
                    req.AccountCode = fxMasterDbContext.QueryFirstOrDefault<string>(accountCodeSql, new { AGUID = req.AGUID });
                }
                #endregion

                // The tenant connection comes from req.DBName and stays open across the proxy call
                // and all local writes below.
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(req.DBName)))
                {

                    MiniAppApiReqModel reqData = new MiniAppApiReqModel();
                    SubmitServerAccountInfoReqModel reqInfo = new SubmitServerAccountInfoReqModel();
                    // FactoryAppID and DBName are sent for every submit type. For Del they are the
                    // only fields set on reqInfo.
                    reqInfo.FactoryAppID = req.FactoryAppID;
                    reqInfo.DBName = req.DBName;
                    if (req.SubmitType == "Add" || req.SubmitType == "Edit")
                    {
                        reqData.Method = "SubmitServerAccountInfo";
                        reqInfo.SubmitType = req.SubmitType;
                        reqInfo.StrongBind = req.StrongBind;
                        reqInfo.FactoryName = req.FactoryName;
                        reqInfo.Person = req.Person;
                        reqInfo.Mobile = req.Mobile;
                        reqInfo.AccountCode = req.AccountCode;
                        reqInfo.AccountName = req.AccountName;
                        reqInfo.EditionName = req.EditionName;
                        reqInfo.ServerUrl = req.ServerUrl;
                        // This version string is sent only to the proxy and is not written to the
                        // local table.
                        reqInfo.Version = "V2.1.1.0";
                        reqInfo.Comment = req.Comment;
                    }
                    else if (req.SubmitType == "Del")
                    {
                        reqData.Method = "DeleteServerAccountInfo";
                    }
                    // reqInfo is serialized to a string and stored inside reqData, so the posted
                    // body carries JSON nested as a string.
                    reqData.ReqData = JsonConvert.SerializeObject(reqInfo);
                    // Deserializing to object gives a Newtonsoft JObject, which is why
                    // Property("ResCode") can be called on it. If the reply has no ResCode, this
                    // whole block is skipped and the local write still proceeds.
                    dynamic res = JsonConvert.DeserializeObject<object>(MiniAppProxyHelper.MiniAppProxyPostHelper(reqData));
                    if (res.Property("ResCode") != null)
                    {
                        // ResCode is compared as text, so only "1" counts as success. Any other
                        // value returns the sync-server error before the tenant database is read
                        // or written.
                        if (res.ResCode.ToString() == "1")
                        {
                            if (req.SubmitType == "Add" || req.SubmitType == "Edit")
                            {
                                // FactoryState is read only for Add and Edit. A Del reply is never
                                // inspected beyond ResCode.
                                var factoryState = res.ResData.FactoryState.ToString();
                                if (factoryState == "Inconformity")
                                {
                                    // Inconformity returns SUCCESS without touching the local
                                    // table, so callers must read FactoryState in the data and not
                                    // just the result code.
                                    obj.FactoryState = "Inconformity";
                                    return new ExecuteResult(
                                        ResCodeEnum.SUCCESS,
                                        "",
                                        "",
                                        obj
                                    );
                                }
                                else if (factoryState == "ExistStop")
                                {
                                    // ExistStop is handled like Inconformity: success code,
                                    // FactoryState in the data, and no local write.
                                    obj.FactoryState = "ExistStop";
                                    return new ExecuteResult(
                                        ResCodeEnum.SUCCESS,
                                        "",
                                        "",
                                        obj
                                    );
                                }
                                else
                                {
                                    // Any other state, including an empty one, is recorded as
                                    // ExistNormal, and execution continues to the database write.
                                    obj.FactoryState = "ExistNormal";
                                }
                            }
                        }
                        else
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "调用同步服务器异常,请稍后重试");
                        }
                    }

                    #region 操作数据库
                    #region 检验
                    // 如果是编辑或者删除,检验有无这条数据
                    string searchSql = "SELECT TOP 1 FactoryID FROM Aps_Sys_ServerConfig";
                    // The query has no filter, so it only tells whether the table holds any row at
                    // all. It does not check that the row matches req.FactoryAppID.
                    var ConfigID = dbContext.QueryFirstOrDefault(searchSql);

                    // Add passes whether or not a row already exists. Edit and Del are refused
                    // only when the table is empty.
                    if (ConfigID == null && req.SubmitType != "Add")
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "", "", "数据有误,请重新刷新提交");
                    }
                    #endregion

                    #region 改变数据
                    if (req.SubmitType == "Add" || req.SubmitType == "Edit")
                    {
                        //3. 如果是新增或者是改参数，需要同步档案数据
                        string submitDataMsg = SubmitAllUserData(req.FactoryAppID, req.DBName);
                        // SubmitAllUserData runs after the proxy call and before the local write.
                        // Any return other than "1" is passed back to the caller as the error
                        // message.
                        if (submitDataMsg != "1")
                        {
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", submitDataMsg);
                        }
                    }
                    string sql = string.Empty;
                    switch (req.SubmitType)
                    {
                        case "Add":
                            #region 新增操作-增
                            // FactoryID, FactoryAppKey, FactoryCode and FactoryName come from the
                            // proxy reply, not the request. Person, Mobile and the registration
                            // columns start empty, and RegStatus starts at 0.
                            sql = @"INSERT dbo.Aps_Sys_ServerConfig
                                        (
                                            FactoryID,
                                            FactoryAppID,
                                            FactoryAppKey,
                                            FactoryCode,
                                            FactoryName,
                                            Person,
                                            Mobile,
                                            AccountName,
                                            EditionName,
                                            ServerUrl,
                                            PayType,
                                            RegUserNum,
                                            UseBeginDate,
                                            ExpiringDate,
                                            RegStatus,
                                            RegisterTime,
                                            CreateTime,
                                            UpdateTime,
                                            Explain,
                                            Comment
                                        )
                                        VALUES
                                        (   @FactoryID,        -- FactoryID - varchar(50)
                                            @FactoryAppID,        -- FactoryAppID - varchar(50)
                                            @FactoryAppKey,        -- FactoryAppKey - varchar(50)
                                            @FactoryCode,       -- FactoryCode - nvarchar(50)
                                            @FactoryName,       -- FactoryName - nvarchar(200)
                                            N'',       -- Person - nvarchar(100)
                                            N'',       -- Mobile - nvarchar(50)
                                            @AccountName,       -- AccountName - nvarchar(200)
                                            @EditionName,        -- EditionName - varchar(50)
                                            @ServerUrl,        -- ServerUrl - varchar(200)
                                            '',        -- PayType - varchar(100)
                                            '',        -- RegUserNum - varchar(100)
                                            '',        -- UseBeginDate - varchar(200)
                                            '',        -- ExpiringDate - varchar(200)
                                            0,         -- RegStatus - int
                                            '',        -- RegisterTime - varchar(200)
                                            GETDATE(), -- CreateTime - datetime
                                            GETDATE(), -- UpdateTime - datetime
                                            N'',       -- Explain - nvarchar(1000)
                                            @Comment        -- Comment - nvarchar(1000)
                                        )";
                            // The res.ResData.FactoryData values are converted with ToString. If
                            // the reply lacks FactoryData, the dynamic access throws and the catch
                            // returns an error.
                            dbContext.Execute(sql, new
                            {
                                FactoryID = res.ResData.FactoryData.FactoryID.ToString(),
                                FactoryAppID = req.FactoryAppID,
                                FactoryAppKey = res.ResData.FactoryData.FactoryAppKey.ToString(),
                                FactoryCode = res.ResData.FactoryData.FactoryCode.ToString(),
                                FactoryName = res.ResData.FactoryData.FactoryName.ToString(),
                                AccountName = req.AccountName,
                                EditionName = req.EditionName,
                                ServerUrl = req.ServerUrl,
                                Comment = req.Comment,
                            });
                            #endregion
                            break;
                        case "Edit":
                            #region 编辑操作-改
                            // The update matches on FactoryAppID and leaves Person, Mobile and the
                            // registration columns as they were. FactoryName is taken from the
                            // proxy reply rather than req.FactoryName.
                            sql = @"UPDATE dbo.Aps_Sys_ServerConfig SET FactoryID=@FactoryID,FactoryAppKey=@FactoryAppKey,FactoryCode=@FactoryCode,FactoryName=@FactoryName,AccountName=@AccountName,EditionName=@EditionName,ServerUrl=@ServerUrl,Comment=@Comment WHERE FactoryAppID=@FactoryAppID";
                            dbContext.Execute(sql, new
                            {
                                FactoryID = res.ResData.FactoryData.FactoryID.ToString(),
                                FactoryAppID = req.FactoryAppID,
                                FactoryAppKey = res.ResData.FactoryData.FactoryAppKey.ToString(),
                                FactoryCode = res.ResData.FactoryData.FactoryCode.ToString(),
                                FactoryName = res.ResData.FactoryData.FactoryName.ToString(),
                                AccountName = req.AccountName,
                                EditionName = req.EditionName,
                                ServerUrl = req.ServerUrl,
                                Comment = req.Comment,
                            });
                            #endregion
                            break;
                        case "Del":
                            #region 删除操作-删
                            // The config row is deleted first, then the operator's name is looked
                            // up for the log text.
                            dbContext.Execute("DELETE FROM Aps_Sys_ServerConfig WHERE FactoryAppID=@FactoryAppID", new { FactoryAppID = req.FactoryAppID });
                            sql = "SELECT UserName FROM dbo.Aps_Sys_User WHERE LoginID=@LoginID";
                            // userName is null when no user has this LoginID. String concatenation
                            // then treats it as empty, so the log reads "【】删除了连接配置".
                            string userName = dbContext.QueryFirstOrDefault<string>(sql, new { LoginID = req.LoginID });
                            sql = @" INSERT INTO Aps_Sys_Log(OperateTime,LoginID ,Platform ,IP ,LogType ,OperateType ,ModuleType,DataID,DataCode ,Content ,Comment)
                                                VALUES (@OperateTime,@LoginID,@Platform,@IP,@LogType,@OperateType,@ModuleType,@DataID,@DataCode,@Content,@Comment)";
                            // OperateTime is stored as local time formatted to milliseconds, for
                            // example "2000-01-31 08:05:09.123".
                            dbContext.Execute(sql, new
                            {
                                OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                LoginID = req.LoginID,
                                Platform = "Server",
                                IP = "",
                                LogType = "1",
                                OperateType = "5",
                                ModuleType = "LinkConfig",
                                DataID = "",
                                DataCode = "",
                                Content = "【" + userName + "】删除了连接配置",
                                Comment = req.Comment,
                            });
                            #endregion
                            break;
                        default:
                            // Only SubmitType values other than Add, Edit and Del reach this case,
                            // and by then the proxy request has already been posted.
                            return new ExecuteResult(ResCodeEnum.ERROR, "", "", "未知操作,请重新刷新提交");
                    }

                    #endregion
                    #endregion
                }
                // Add and Edit reach here with FactoryState ExistNormal, provided the reply had a
                // ResCode. Del returns an empty obj.
                return new ExecuteResult(
                            ResCodeEnum.SUCCESS,
                            "",
                            "",
                            obj
                        );
            }
            catch (Exception ex)
            {
                // The full exception text goes to the log, while the caller gets ERROR with no
                // message.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion
    }
}
