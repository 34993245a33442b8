/*
 * Dispatches a named system call from the mini app to one handler method, which deserializes the
 * JSON held in Param into a request model, opens a database context chosen by the request's dbname
 * (or the master context), runs SQL and wraps the outcome in an ExecuteResult. Invoke lower-cases
 * MethodName to pick the handler, and a name that matches no case yields the ERROR result created
 * before the switch. The login handler gathers user, server, registration, configuration and
 * permission data into one response. The password handler updates the local row, pushes the new
 * password through MiniAppProxyHelper, and writes the old password back if that push fails. All
 * handlers except TestServer catch exceptions, log them through Logger and return ERROR with the
 * message.
 */
using Carpa.Logger;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Basic;
using TelriDor.MiniAppService.Dto.Input.Proxy;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Model;
using TelriDor.MiniAppService.Dto.Output.System;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// Relies on MethodName, Param and Logger, which it does not declare itself; every public
    /// handler reads its input from Param and returns an ExecuteResult.
    /// </summary>
    public class SystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Passes the service type, method name and parameter object to the base unchanged; no
        /// state of its own is set up here.
        /// </summary>
        public SystemApiInvoker(Type serviceType, string methodName, object param)
            : base(serviceType, methodName, param)
        {

        }
        /// <summary>
        /// Single entry point: maps the method name to one handler and returns that handler's
        /// result as is.
        /// </summary>
        public ExecuteResult Invoke()
        {
            // Starts as ERROR with no message, so a method name that matches no case still returns
            // a result rather than null.
            ExecuteResult result = new ExecuteResult(ResCodeEnum.ERROR);
            // Lower-casing makes the match case-insensitive, so "GetBillCode" and "getbillcode"
            // both reach GetBillCode.
            switch (MethodName.ToLower())
            {
                case "userlogingetserverdata":
                    result = UserLoginGetServerData();
                    break;
                case "usermodifypassword":
                    result = UserModifyPassword();
                    break;
                case "getbillcode":
                    result = GetBillCode();
                    break;
                case "getuserdefinedconfig":
                    result = GetUserDefinedConfig();
                    break;
                case "submitlog":
                    result = SubmitLog();
                    break;
                case "verifybillcode":
                    result = VerifyBillCode();
                    break;
                case "getfunctionuicolumnuserconfig":
                    result = GetFunctionUIColumnUserConfig();
                    break;
                case "UserModifyPassword":
                    result = UserModifyPassword();
                    break;
                case "testserver":
                    result = TestServer();
                    break;
            }

            return result;
        }


        /// <summary>
        /// 登陆获取服务器信息
        /// </summary>
        public ExecuteResult UserLoginGetServerData()
        {
            // The same sign value goes with every result this method returns, success or error, so
            // the caller can recognise this response shape.
            const string sign = "sign";
            DataTable dt = new DataTable();
            // Created before the try so the catch can still return the partly filled response
            // alongside the error message.
            UserLoginGetServerDataResModel SuccessRes = new UserLoginGetServerDataResModel();
            try
            {
                // PublicParam supplies the dbname, loginid, editionname and factoryappid that
                // every query below depends on.
                PublicParam UpServerRequest = JsonConvert.DeserializeObject<PublicParam>(Param.ToString());
                // The account check runs against the master database, before the account's own
                // database is opened.
                using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateFxMaster())
                {
                    string sql2 = string.Format(@"SELECT count(*) as 'count' FROM dbo.FMD_AccountList WHERE Display=1 AND Actived=1 AND ISDeleted=0 AND DBName=@DBName;");//拿到信息
                    // The count must be non-zero, meaning the account is displayed, active and not
                    // deleted; otherwise the login is refused before any user data is read.
                    if (int.Parse(db.QueryDataTable(sql2, new { DBName = UpServerRequest.dbname }).Rows[0]["count"].ToString()) == 0)
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "当前账套非正常状态，请检查是否已激活、已启用等", sign, SuccessRes);
                    }
                }
                string sql = string.Empty;
                //存放用户名，登录账号等信息
                using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateDbContext(DbConnection.ConnectionUtils.GetConnectionString(UpServerRequest.dbname)))
                {
                    // Left joins keep the user row even when it has no linked login or employee
                    // record, so the user is still found in that case.
                    sql = @"SELECT asu.loginid,asu.username,asu.systype,asu.mobile,u.MangerETypeID AS erpuserid,e.FullName as erpusername,asu.loginappkey FROM Aps_Sys_User asu
                                        LEFT JOIN dbo.Sys_Loginuser u ON asu.Erp_UserID = u.EID 
                                        LEFT JOIN Bas_Employee e ON u.EID = e.EID
                                        where asu.loginid=@LoginID;";

                    // LoginID is passed as a parameter; at most the first matching row is used
                    // below.
                    dt = db.QueryDataTable(sql, new { LoginID = UpServerRequest.loginid });

                    if (dt.Rows.Count > 0)
                    {
                        // Each field is copied with ToString, so a NULL coming from the left joins
                        // becomes an empty string rather than an exception.
                        SuccessRes.userdata.loginid = dt.Rows[0]["loginid"].ToString();
                        SuccessRes.userdata.username = dt.Rows[0]["username"].ToString();
                        SuccessRes.userdata.systype = dt.Rows[0]["systype"].ToString();
                        SuccessRes.userdata.mobile = dt.Rows[0]["mobile"].ToString();
                        SuccessRes.userdata.erpuserid = dt.Rows[0]["erpuserid"].ToString();
                        SuccessRes.userdata.erpusername = dt.Rows[0]["erpusername"].ToString();
                    }
                    else
                    {
                        // A login id with no row throws, and the catch turns this into an ERROR
                        // result carrying this message.
                        throw new Exception("该用户未设置与之关联的职员信息");
                    }
                    // Rows[0] exists here because the else branch above throws whenever no user
                    // row was found.
                    string loginappkey = dt.Rows[0]["loginappkey"].ToString();

                    //存放服务器 信息
                    sql = "select TOP 1 editionname from Aps_Sys_ServerConfig";
                    // Only the first edition row is read; with no rows the whole serverdata block,
                    // including the version fields, is left as constructed.
                    dt = db.QueryDataTable(sql);
                    if (dt.Rows.Count > 0)
                    {
                        SuccessRes.serverdata.editionname = dt.Rows[0]["editionname"].ToString();
                        // protag and prover default to empty strings and are overwritten only when
                        // the version lookup returns entries.
                        SuccessRes.serverdata.protag = "";
                        SuccessRes.serverdata.prover = "";
                        // CheckedVersion receives the open account database and the edition name
                        // sent by the client; a non-empty dictionary must hold both protag and
                        // prover, since the indexer throws on a missing key.
                        Dictionary<string, string> version = Common.TTERPVersion.CheckedVersion(db, UpServerRequest.editionname);
                        if (version.Count > 0)
                        {
                            SuccessRes.serverdata.protag = version["protag"];
                            SuccessRes.serverdata.prover = version["prover"];
                        }

                        // The server version is a fixed string, not read from the database.
                        SuccessRes.serverdata.serverversion = "V2.1.1.0";

                    }

                    //存放注册信息 与试用状态
                    sql = @"SELECT firstusedate,regstatus,paytype,regusernum,enddate FROM dbo.Aps_Sys_RegData WHERE FactoryAppID=@FactoryAppID";
                    // Registration data is looked up by the client's factoryappid; with no row,
                    // regdata keeps its constructed values.
                    dt = db.QueryDataTable(sql, new { FactoryAppID = UpServerRequest.factoryappid });
                    if (dt.Rows.Count > 0)
                    {
                        SuccessRes.regdata.regstatus = dt.Rows[0]["regstatus"].ToString();
                        SuccessRes.regdata.paytype = dt.Rows[0]["paytype"].ToString();
                        SuccessRes.regdata.regusernum = dt.Rows[0]["regusernum"].ToString();
                        string regstatus = dt.Rows[0]["regstatus"].ToString();
                        // firstusedate is stored encrypted and is decrypted with factoryappid
                        // passed to the decryptor; it is decrypted for every status, even when it
                        // is not used afterwards.
                        string firstusedate = AES.AesDecryptor_Base64(dt.Rows[0]["firstusedate"].ToString(), UpServerRequest.factoryappid, true);
                        if (regstatus == "0")
                        {
                            // Status 0 gets an end date 30 days after the first-use day, with the
                            // time of day dropped: a first use on the 10th of a 31-day month ends
                            // on the 9th of the next month.
                            SuccessRes.regdata.enddate = DateTime.Parse(firstusedate).Date.AddDays(30).ToString("yyyy-MM-dd");
                        }
                        else if (regstatus == "1")
                        {
                            // Status 1 uses the separately stored and encrypted enddate instead;
                            // any other status leaves enddate unset.
                            string enddate = AES.AesDecryptor_Base64(dt.Rows[0]["enddate"].ToString(), UpServerRequest.factoryappid, true);
                            SuccessRes.regdata.enddate = DateTime.Parse(enddate).Date.ToString("yyyy-MM-dd");
                        }

                    }

                    //返回服务器配置清单
                    sql = @"SELECT scd.configkey,scd.configvalue  FROM Aps_Sys_ConfigData  scd
                                INNER JOIN Aps_Model_ConfigData mcd ON scd.ConfigKey = mcd.ConfigKey
                                WHERE mcd.MiniAppNeed = 1 ";
                    // Only configuration keys whose model row is flagged MiniAppNeed = 1 are
                    // returned, as key/value pairs.
                    SuccessRes.serverconfig = db.Query<Serverconfig>(sql).ToList();


                    //返回Aps_Sys_UserLimit表的 非父项LimitID APP开头的权限数据
                    sql = "select limitid,limitvalue from Aps_Sys_UserLimit where LoginID=@LoginID" +
                        " and (LimitID LIKE 'APP_%' OR LimitID LIKE 'Global_%') AND SonNum='0';";
                    // Permissions are limited to leaf entries (SonNum '0') for this login whose id
                    // matches APP_% or Global_%.
                    SuccessRes.userlimitlist = db.Query<Userlimitlist>(sql, new { LoginID = UpServerRequest.loginid }).ToList();

                    //后台专家里用户配置的 影响生产排产的配置信息
                    sql = @"SELECT 'ERPUserFreeItem' AS configkey ,Value AS  configvalue FROM Sys_Userconfig WHERE ConfigName IN ('isfreeitem')
                                    UNION ALL
                                    SELECT 'ERPUseValidDate' AS configkey, Value AS configvalue FROM Sys_Userconfig WHERE ConfigName IN('IfUseValidDate')
                                    UNION ALL
                                    SELECT 'ERPUseProduceDate' AS configkey, Value AS configvalue FROM Sys_Userconfig WHERE ConfigName IN('ifuseproducedate')
                                    UNION ALL
                                    SELECT 'ERPUseBatch' AS configkey, Value AS configvalue FROM Sys_Userconfig WHERE ConfigName IN('ifusegoodsnumber')";
                    // Four settings are renamed to fixed config keys and stacked with UNION ALL; a
                    // setting missing from Sys_Userconfig yields no row for that key.
                    SuccessRes.erpserverconfig = db.Query<erpserverconfig>(sql).ToList();

                    // Success carries the fully assembled response with an empty message.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", sign, SuccessRes);
                }

            }
            catch (Exception e)
            {
                // Every failure ends here, including a bad parameter, a missing user or a date
                // that will not parse; the same text is logged and returned.
                LoggerExtension.Error(Logger, "指尖工厂接口：UserLoginGetServerData ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, "指尖工厂接口：UserLoginGetServerData ,错误内容:" + e.Message, sign, SuccessRes);
            }
        }

        /// <summary>
        /// 密码修改
        /// </summary>
        public ExecuteResult UserModifyPassword()
        {
            // Payload for the success result and for the plain update-failure result; it stays
            // empty on other errors.
            Dictionary<string, object> result = new Dictionary<string, object>();
            try
            {
                UserModifyPasswordReqModel UpServerRequest = JsonConvert.DeserializeObject<UserModifyPasswordReqModel>(Param.ToString());
                using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateDbContext(DbConnection.ConnectionUtils.GetConnectionString(UpServerRequest.dbname)))
                {
                    string sql = @"SELECT loginid,password FROM Aps_Sys_User WHERE LoginID  = @LoginID";
                    // The stored password is kept in u both for the comparison and so it can be
                    // written back if the remote update fails.
                    Aps_Sys_UserModel u = db.QueryFirstOrDefault<Aps_Sys_UserModel>(sql, new { LoginID = UpServerRequest.loginid });
                    // An unknown login id returns ERROR without touching the database.
                    if (u == null)
                        return new ExecuteResult(ResCodeEnum.ERROR, "用户信息数据异常,未找到相应用户", "", "");
                    // The old password must equal the stored value exactly, with an ordinal,
                    // case-sensitive comparison.
                    if (!u.password.Equals(UpServerRequest.oldpassword))
                        return new ExecuteResult(ResCodeEnum.ERROR, "旧密码错误", "", "");
                    // The local row is changed first; the remote copy is updated afterwards, and
                    // the local change is undone if that step fails.
                    string sql2 = @"UPDATE Aps_Sys_User SET PassWord = @newpassword WHERE LoginID = @LoginID";
                    //写在try里面，防止连接中断等异常
                    if (db.Execute(sql2, new { LoginID = UpServerRequest.loginid, newpassword = UpServerRequest.newpassword }) > 0)
                    {
                        result.Add("content", "密码修改成功!");

                        #region 调用 指尖工厂服务器的方式
                        {
                            //调用代理服务器 更改指尖工厂数据库里的密码

                            //调用本地的MiniAppProxy更改指尖工厂服务器 数据库的密码
                            //取用户
                            dynamic _UserInfo_S = db.QueryFirstOrDefault(@"SELECT Mobile,UserName,RealName,CAST(VirtualUser AS VARCHAR(1)) as VirtualUser,Comment FROM dbo.Aps_Sys_User WHERE LoginID=@LoginID", new { LoginID = UpServerRequest.loginid});
                            // Builds a SubmitUserData request carrying the full user record read
                            // just above, with the new password in place of the stored one.
                            MiniAppApiReqModel proxyreq = new MiniAppApiReqModel();
                            proxyreq.Method = "SubmitUserData";
                            SubmitUserDataReqModel proxyreq_Data = new SubmitUserDataReqModel();
                            proxyreq_Data.FactoryAppID = UpServerRequest.factoryappid;
                            proxyreq_Data.DBName = UpServerRequest.dbname;
                            proxyreq_Data.UserData = new Dto.Input.Proxy.UserData();
                            proxyreq_Data.UserData.LoginID = UpServerRequest.loginid;
                            //这个是指尖工厂的Mobile字段不能为null
                            proxyreq_Data.UserData.Mobile = _UserInfo_S.Mobile;
                            //这个是指尖工厂的UserName字段不能为null
                            proxyreq_Data.UserData.UserName = _UserInfo_S.UserName;
                            //这个是指尖工厂的RealName字段不能为null
                            proxyreq_Data.UserData.RealName = _UserInfo_S.RealName;
                            // VirtualUser is cast to a one-character string in the query so it can
                            // be assigned as text.
                            proxyreq_Data.UserData.VirtualUser = _UserInfo_S.VirtualUser;
                            proxyreq_Data.UserData.PassWord = UpServerRequest.newpassword;  //这是修改的密码
                            // IsStop is always sent as "0", keeping the user enabled on the
                            // receiving side.
                            proxyreq_Data.UserData.IsStop = "0";   //IsStop 为0是启用 (代理服务器的后台管理这边 IsStop的设置要求一定要为0)
                            proxyreq_Data.UserData.Comment = _UserInfo_S.Comment;
                            // The user data travels as a JSON string inside the outer request, not
                            // as a nested object.
                            proxyreq.ReqData = JsonConvert.SerializeObject(proxyreq_Data);
                            // Each failure path inside this try writes the old password back
                            // before leaving, so a failed push does not leave the local password
                            // changed on its own.
                            try
                            {
                                //需要对服务器进行判断
                                dynamic resjosn = JsonConvert.DeserializeObject<object>(MiniAppProxyHelper.MiniAppProxyPostHelper(proxyreq));
                                //判断是否修改成功
                                if (resjosn.Property("ResCode") == null)
                                {
                                    //如果修改失败的话，将原密码同步回 Aps_Sys_User这个 里面
                                    string _SQL_S = @"UPDATE Aps_Sys_User SET PassWord = @oldpassword WHERE LoginID = @LoginID";
                                    // A reply without a ResCode property counts as a failure: the
                                    // old password is restored and ERROR is returned.
                                    db.Execute(_SQL_S, new { LoginID = UpServerRequest.loginid, oldpassword = u.password });
                                    return new ExecuteResult(ResCodeEnum.ERROR, "修改密码失败:服务器密码同步失败", "", "调用同步服务器异常,请稍后重试");
                                }
                                else if (resjosn.ResCode.ToString() != "1")
                                {
                                    //如果修改失败的话，将原密码同步回 Aps_Sys_User这个 里面
                                    string _SQL_S = @"UPDATE Aps_Sys_User SET PassWord = @oldpassword WHERE LoginID = @LoginID";
                                    // Only a ResCode whose text is "1" counts as success; any
                                    // other value also restores the old password.
                                    db.Execute(_SQL_S, new { LoginID = UpServerRequest.loginid, oldpassword = u.password });
                                    return new ExecuteResult(ResCodeEnum.ERROR, "修改密码失败:服务器密码同步失败", "", "调用同步服务器异常,请稍后重试");
                                }
                                // Reached only when the local update succeeded and the remote side
                                // answered ResCode 1.
                                return new ExecuteResult(ResCodeEnum.SUCCESS, "密码修改成功!", "", result);
                            }
                            catch (Exception ex)
                            {
                                //如果修改失败的话，将原密码同步回 Aps_Sys_User这个 里面
                                string _SQL_S = @"UPDATE Aps_Sys_User SET PassWord = @oldpassword WHERE LoginID = @LoginID";
                                // The exception is rethrown after the restore, so the outer catch
                                // logs it and returns an ERROR result.
                                db.Execute(_SQL_S, new { LoginID = UpServerRequest.loginid, oldpassword = u.password });
                                throw ex;
                            }

                        }
                        #endregion
                    }
                    else
                    {
                        // Zero affected rows means the update matched nothing; no remote call is
                        // made in this case.
                        result.Add("content", "密码修改失败!");
                        return new ExecuteResult(ResCodeEnum.ERROR, "密码修改失败!", "", result);
                    }

                }

            }
            catch (Exception e)
            {
                // The message and the result dictionary are returned as they stand at the point of
                // failure.
                LoggerExtension.Error(Logger, "指尖工厂接口：UserModifyPassword ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, "指尖工厂接口：UserModifyPassword ,错误内容:" + e.Message, "", result);
            }

        }



        /// <summary>
        /// 获取单据编号
        /// </summary>
        public ExecuteResult GetBillCode()
        {
            // The result dictionary stays empty unless a code is generated, so the error result
            // carries no billcode.
            Dictionary<string, object> result = new Dictionary<string, object>();
            string billcode = string.Empty;
            try
            {
                GetBillCodeReqModel _GetBillCodeReq = JsonConvert.DeserializeObject<GetBillCodeReqModel>(Param.ToString());

                using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateDbContext(DbConnection.ConnectionUtils.GetConnectionString(_GetBillCodeReq.dbname)))
                {
                    // Code generation is delegated to Utils.GetBillCodeByPR with the bill type and
                    // work mode; the context is closed before the result is packed.
                    billcode= Utils.GetBillCodeByPR(db, _GetBillCodeReq.billtype,_GetBillCodeReq.workmode);
                }
                // The generated code is returned under the key billcode.
                result.Add("billcode", billcode);
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", result);
            }
            catch (Exception e)
            {
                LoggerExtension.Error(Logger, "指尖工厂接口：GetBillCode ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, "指尖工厂接口：GetBillCode ,错误内容:" + e.Message, "", result);
            }
        }



        /// <summary>
        /// 获取指尖工厂服务器端用户自定义字段配置
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetUserDefinedConfig()
        {
            // Deserialized outside the try, so a malformed parameter throws out of this method
            // instead of becoming an ERROR result.
            GetUserDefinedConfigReqModel _GetUserDefinedConfigReq = JsonConvert.DeserializeObject<GetUserDefinedConfigReqModel>(Param.ToString());
            GetUserDefinedConfigResModel result = new GetUserDefinedConfigResModel();
            string sql = string.Empty;
            string ASDiv = string.Empty;
            // infobill_name chooses the table: Process, ReportWork or WorkOrder; any other value
            // leaves the table name empty, the query cannot run, and the catch returns ERROR.
            if (_GetUserDefinedConfigReq.infobill_name == "Process")
            {
                sql = @"Aps_Sys_UserDefinedConfig_Process";
            }
            else if (_GetUserDefinedConfigReq.infobill_name == "ReportWork")
            {
                sql = @"Aps_Sys_UserDefinedConfig_ReportWork";
            }
            else if (_GetUserDefinedConfigReq.infobill_name == "WorkOrder")
            {
                //加配置
                sql = @"Aps_Sys_UserDefinedConfig_WorkOrder";
                // Only the WorkOrder table adds the four association columns, appended with a
                // leading comma to the select list.
                ASDiv = @",associationobject,associationbillfieldlocation,associationbillfieldid,associationbaseInfo";
            }

            try
            {
                // Flag columns are cast to text so they map onto the model as strings; rows come
                // back ordered by SysID.
                string t = @" SELECT SysID,RowNo,UserDefinedID,UserDefinedName,UserDefinedType,
                                        CAST(Enable AS VARCHAR(10)) AS Enable,
                                        CAST(MustInput AS VARCHAR(10)) AS MustInput,
                                        CAST(MultiRow AS VARCHAR(10)) AS MultiRow,Decimals,
                                        CAST(DefaultCurrentTime AS VARCHAR(10)) AS DefaultCurrentTime,DateTimeFormat,
                                        GuideText,HintText,CONVERT( VARCHAR(20),CreateLoginID,123) AS CreateLoginID,CreateTime,Comment" + ASDiv + " FROM " + sql + " ORDER BY SysID ASC ";

                //数据库连接使用原有的指尖工厂服务器的连接
                using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateDbContext(DbConnection.ConnectionUtils.GetConnectionString(_GetUserDefinedConfigReq.dbname)))
                {
                    // The whole table is read with no filter and mapped into the result list.
                    result.userdefinedconfiglist = db.Query<UserDefinedConfig>(t).ToList();
                }
            }
            catch (Exception e)
            {

                LoggerExtension.Error(Logger, "wlt接口：GetUserDefinedConfig ,错误内容:" + e.Message);
                // This error result carries only the exception message, with an empty payload.
                return new ExecuteResult(ResCodeEnum.ERROR, e.Message, "", "");
            }

            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", result);
        }




        /// <summary>
        /// 提交日志
        /// </summary>
        public ExecuteResult SubmitLog()
        {
            // Deserialized outside the try, so a malformed parameter throws out of this method
            // rather than returning ERROR.
            SubmitLogReqModel _SubmitLogReq = JsonConvert.DeserializeObject<SubmitLogReqModel>(Param.ToString());

            try
            {

                using (IDbContext db = Manger.Resolve<IDbContextFactory>().CreateDbContext(DbConnection.ConnectionUtils.GetConnectionString(_SubmitLogReq.dbname)))
                {
                    // Calls the static overload and ignores its boolean result, so success is
                    // reported whenever no exception is thrown.
                    SubmitLog(db, _SubmitLogReq);
                }

            }
            catch (Exception e)
            {
                LoggerExtension.Error(Logger, "指尖工厂接口：SubmitLog ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, e.Message, "", "");
            }

            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "");
        }

        /// <summary>
        /// Static so that code which already holds an open context can write a log row; returns
        /// true when the insert affects at least one row.
        /// </summary>
        public static bool SubmitLog(IDbContext db, SubmitLogReqModel model) 
        {
            string SQL = @" INSERT INTO Aps_Sys_Log(OperateTime,LoginID ,Platform ,IP ,LogType ,OperateType ,ModuleType,DataID,DataCode ,Content ,Comment)
                                                VALUES (@OperateTime,@LoginID,@Platform,@IP,@LogType,@OperateType,@ModuleType,@DataID,@DataCode,@Content,@Comment)";
            // An empty OperateTime is replaced by the current local time to the millisecond, and
            // an empty Platform by "MiniApp"; a null value is not equal to "" and passes through
            // unchanged.
            if (db.Execute(SQL, new
            {
                OperateTime = model.OperateTime == "" ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") : model.OperateTime,
                model.loginid,
                Platform = model.Platform == "" ? "MiniApp" : model.Platform,
                model.IP,
                model.LogType,
                model.OperateType,
                model.ModuleType,
                model.DataID,
                model.DataCode,
                model.Content,
                model.Comment
            }) > 0)
            {
                return true;
            }
            return false;
        }





        /// <summary>
        /// 校验单据编号
        /// </summary>
        public ExecuteResult VerifyBillCode()
        {
            // Deserialized outside the try, so a malformed parameter throws out of this method.
            VerifyBillCodeReqModel _VerifyBillCodeReq = JsonConvert.DeserializeObject<VerifyBillCodeReqModel>(Param.ToString());
            VerifyBillCodeResModel result = new VerifyBillCodeResModel();
            try
            {
                using (IDbContext contextDB = Manger.Resolve<IDbContextFactory>().CreateDbContext(DbConnection.ConnectionUtils.GetConnectionString(_VerifyBillCodeReq.dbname)))
                {
                    string strSQL = string.Empty;
                    // billtype chooses the table to search: WorkOrder, TaskBill or ReportWork; any
                    // other type leaves strSQL empty.
                    if (_VerifyBillCodeReq.billtype == "WorkOrder")
                    {
                        strSQL = "SELECT COUNT(1) AS Count FROM dbo.Aps_Bill_WorkOrderIndex WHERE BillCode=@BillCode";
                    }
                    else if (_VerifyBillCodeReq.billtype == "TaskBill")
                    {
                        strSQL = "SELECT COUNT(1) AS Count FROM dbo.Aps_Bill_TaskIndex WHERE BillCode=@BillCode";
                    }
                    else if (_VerifyBillCodeReq.billtype == "ReportWork")
                    {
                        strSQL = "SELECT COUNT(1) AS Count FROM dbo.Aps_Bill_ReportWorkBillData WHERE BillCode=@BillCode";
                    }

                    // A null bill code is searched as an empty string; count 0 means the code is
                    // free, while any count above zero, such as 1, means it is already taken.
                    if (contextDB.SelectFirstRow(strSQL, new { BillCode = _VerifyBillCodeReq.billcode ?? string.Empty }).GetValue<int>("count") > 0)
                    {
                        // The overall result is still SUCCESS, so the caller must read resultcode
                        // to learn that the code is a duplicate.
                        result.resultdata.resultcode = "BillCodeRepeat";
                        result.resultdata.resultmsg = "【失败】单据编号重复";
                    }
                    else
                    {
                        result.resultdata.resultcode = "SUCCESS";
                        result.resultdata.resultmsg = "【成功】单据编号正常（不存在）";
                    }
                }
            }
            catch (Exception e)
            {
                LoggerExtension.Error(Logger, "指尖工厂接口：VerifyBillCode ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, e.Message, "", "");
            }

            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", result);
        }




        /// <summary>
        /// 获得用户界面列配置
        /// </summary>
        public ExecuteResult GetFunctionUIColumnUserConfig()
        {
            GetFunctionUIColumnUserConfigReqModel _GetFunctionUIColumnUserConfigReq = JsonConvert.DeserializeObject<GetFunctionUIColumnUserConfigReqModel>(Param.ToString());
            GetFunctionUIColumnUserConfigResModel result = new GetFunctionUIColumnUserConfigResModel();
            // Starts empty so an empty functionuis list still produces a success with an empty
            // list.
            result.functionuicolumnconfiglist = new List<GetFunctionUIColumnUserConfig_BackList>();
            try
            {
                // The database is opened only when at least one function UI is requested.
                if (_GetFunctionUIColumnUserConfigReq.functionuis.Count > 0)
                {
                    using (IDbContext contextDB = Manger.Resolve<IDbContextFactory>().CreateDbContext(DbConnection.ConnectionUtils.GetConnectionString(_GetFunctionUIColumnUserConfigReq.dbname)))
                    {
                        // Each requested UI gets one entry in the result, in request order, even
                        // when it has no saved configuration.
                        foreach (string item in _GetFunctionUIColumnUserConfigReq.functionuis)
                        {
                            GetFunctionUIColumnUserConfig_BackList backUIColumn = new GetFunctionUIColumnUserConfig_BackList();
                            backUIColumn.functionui = item;
                            backUIColumn.configjsondata = new List<GetFunctionUIColumnUserConfig_BackList_configjsondata>();
                            string SQL = string.Empty;
                            // For WorkOrder, the user-defined field ids are added as extra columns
                            // of the same UI through UNION ALL.
                            if (item == "WorkOrder") {
                                SQL= @"UNION ALL 
                                                    SELECT @FunctionUI as FunctionUI ,UserDefinedID as ColumnID FROM Aps_Sys_UserDefinedConfig_WorkOrder";
                            }
                            // Because the WHERE clause tests uf.LoginID, a column appears only
                            // when this login has a saved row for it.
                            string sql = string.Format(@"SELECT mf.ColumnID,CAST(uf.Display as varchar(1)) as Display 
                                                                        FROM (
	                                                                        SELECT  FunctionUI,ColumnID FROM Aps_Model_FunctionUIColumn where FunctionUI=@FunctionUI
	                                                                        "+ SQL + @"
                                                                        ) mf
                                                                        LEFT JOIN Aps_Sys_UserFunctionUIColumnConfig uf ON mf.ColumnID=uf.ColumnID AND mf.FunctionUI=uf.FunctionUI
                                                                        WHERE mf.FunctionUI=@FunctionUI AND uf.LoginID=@LoginID ");

                            DataTable dt = contextDB.QueryDataTable(sql, new { FunctionUI = item, LoginID = _GetFunctionUIColumnUserConfigReq.loginid });
                            // The DataTable is round-tripped through JSON to map its ColumnID and
                            // Display columns onto the config list; with no rows, the empty list
                            // set above is kept.
                            if (dt != null && dt.Rows.Count > 0)
                                backUIColumn.configjsondata = JsonConvert.DeserializeObject<List<GetFunctionUIColumnUserConfig_BackList_configjsondata>>(JsonConvert.SerializeObject(dt));

                            result.functionuicolumnconfiglist.Add(backUIColumn);

                        }

                    }
                }
            }
            catch (Exception e)
            {
                LoggerExtension.Error(Logger, "指尖工厂接口：GetFunctionUIColumnUserConfig ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, e.Message, "", "");
            }

            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", result);
        }


        /// <summary>
        /// 测试服务器
        /// </summary>
        public ExecuteResult TestServer()
        {
            // Only IsSaas is filled in; the rest of the model keeps its constructed values.
            TestServerBackModel result = new TestServerBackModel();
            using (IDbContext contextDB = Manger.Resolve<IDbContextFactory>().CreateFxMaster())
            {
                // Reads the IsSaas setting from the master database and reduces it to "1" when
                // positive and "0" otherwise.
                string SQL = string.Format(@"SELECT CASE WHEN ConfigValue>0 THEN '1' ELSE '0' END AS ConfigValue FROM dbo.FMD_SysConfig WHERE ConfigKey='IsSaas'");

                var _SysConfigValue = contextDB.SelectFirstRow(SQL).GetValue<string>("configvalue");

                // When the value is null, IsSaas keeps whatever the model was constructed with.
                if (_SysConfigValue != null)
                {
                    result.IsSaas = _SysConfigValue;   //是否为saas模式部署
                }


            }
            // There is no catch here, so a database failure propagates through Invoke to its
            // caller instead of becoming an ERROR result.
            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", result);
        }
    }


}
