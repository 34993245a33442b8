/*
 * Gathers a mini-app user's login data from the database named in the request and returns it as
 * one keyed dictionary. The data is the user's profile, the edition and version tags, the
 * configuration list and the user's permission rows. Invoke picks the handler by method name.
 * UserLoginGetServerData deserializes the inherited Param into the request model, opens one
 * database context and runs four queries in order, each feeding a named entry of the result. An
 * exception at any step is logged and turned into an ERROR result carrying an errordata entry. The
 * nested protected classes describe the request and response shapes.
 */
using Carpa;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Web;
using System.Data;
using Newtonsoft.Json;
using TelriDor.MiniAppService.Invoker.Basic;

namespace TelriDor.MiniAppService.Invoker.WeChat
{
    public class WeChatApiInvoker : BasicInvoker, IBasicInvoker
    {
        public WeChatApiInvoker(Type serviceType, string methodName, object param)
            : base(serviceType, methodName, param)
        {
        }

        public ExecuteResult Invoke()
        {
            // Starts as ERROR, so any method name other than userlogingetserverdata returns an
            // error result without touching the database.
            ExecuteResult executeResult = new ExecuteResult(ResCodeEnum.ERROR);

            // Lower-casing makes the match case-insensitive, so "UserLoginGetServerData" and
            // "USERLOGINGETSERVERDATA" both reach the handler.
            if (this.MethodName.ToLower() == "userlogingetserverdata")
            {
                executeResult = UserLoginGetServerData();
            }
            return executeResult;

        }


        public ExecuteResult UserLoginGetServerData()
        {
            // The same "sign" function name is passed to both the success and the error result.
            string funcName = "sign";
            Dictionary<string, object> resultJson = new Dictionary<string, object>();
            Dictionary<string, string> userdatajson = new Dictionary<string, string>();
            Dictionary<string, string> serverdatajson = new Dictionary<string, string>();
            Dictionary<string, string> errordatajson = new Dictionary<string, string>();
            DataTable dt = new DataTable();

            try
            {
                // Param's text must be JSON whose keys match the request model's lower-case
                // property names; dbname then selects the connection string.
                UserLoginGetServerDataModel reqModel = JsonConvert.DeserializeObject<UserLoginGetServerDataModel>(Param.ToString());

                string sql = string.Empty;
                string loginid = string.Empty;
                // All four queries share this context, which the using block disposes at the end,
                // also when a query throws.
                using (var conn = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(reqModel.dbname)))
                {
                    sql = "select loginid,username,mobile,erpuserid,loginappkey from Aps_Sys_User where loginid=@loginid;";
                    dt = conn.QueryDataTable(sql, new { loginid = reqModel.loginid }, commandType: CommandType.Text);

                    // Only the first matching row is read; the loginid taken here, not the one in
                    // the request, is reused for the permission query.
                    if (dt.Rows.Count > 0)
                    {
                        loginid = dt.Rows[0]["loginid"].ToString();
                        userdatajson.Add("loginid", loginid);
                        userdatajson.Add("username", dt.Rows[0]["username"].ToString());
                        userdatajson.Add("mobile", dt.Rows[0]["mobile"].ToString());
                        userdatajson.Add("erpuserid", dt.Rows[0]["erpuserid"].ToString());
                    }

                    resultJson.Add("userdata", userdatajson);


                    //获取版本信息
                    string loginappkey = dt.Rows[0]["loginappkey"].ToString();
                    // TOP 1 keeps only one edition row; with no match, serverdata simply has no
                    // editionname key.
                    sql = "select TOP 1 editionname from Aps_Sys_ServerConfig where FactoryAppKey=@loginappkey;";
                    dt = conn.QueryDataTable(sql, new { loginappkey = loginappkey }, commandType: CommandType.Text);
                    if (dt.Rows.Count > 0)
                    {
                        serverdatajson.Add("editionname", dt.Rows[0]["editionname"].ToString());
                    }

                    // The tags come from the editionname sent in the request, not the one just
                    // read; if the returned dictionary lacks protag or prover, the indexers below
                    // throw and the catch block runs.
                    Dictionary<string, string> verInfo = TTERPVersion.CheckedVersion(conn, reqModel.editionname);
                    serverdatajson.Add("protag", verInfo["protag"]);
                    serverdatajson.Add("prover", verInfo["prover"]);
                    // serverversion is always sent as an empty string.
                    serverdatajson.Add("serverversion", "");
                    
                    resultJson.Add("serverdata", serverdatajson);

                    //获取配置信息
                    sql = "select configkey,configvalue from Aps_Sys_ConfigData order by SortNum asc;";
                    // The query takes no parameters, so every configuration row is returned,
                    // ordered by SortNum, and stored as the DataTable itself.
                    dt = conn.QueryDataTable(sql, commandType: CommandType.Text);
                    resultJson.Add("serverconfig", dt);


                    //获取账户权限
                    sql = "select limitid,limitvalue from Aps_Sys_UserLimit where LoginID=@loginid ;";
                    // Permissions are filtered by the loginid read from Aps_Sys_User.
                    dt = conn.QueryDataTable(sql, new { loginid = loginid }, commandType: CommandType.Text);
                    resultJson.Add("userlimitlist", dt);                    
                }

                // Success carries an empty message; the payload holds userdata, serverdata,
                // serverconfig and userlimitlist.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", funcName, resultJson);
            }
            catch (Exception e)
            {
                // Only the exception message is logged, not its stack trace.
                Logger.Error("指尖工厂接口：UserLoginGetServerData ,错误内容:" + e.Message);
                // The code is written as the enum member's name text, not its numeric value.
                errordatajson.Add("errorcode", ResCodeEnum.ERROR.ToString());
                errordatajson.Add("errormsg", "");

                // Entries added before the failure stay in resultJson, so an error result can
                // carry partial data next to errordata.
                resultJson.Add("errordata", errordatajson);


                // The caller receives the same text that was logged.
                return new ExecuteResult(ResCodeEnum.ERROR, "指尖工厂接口：UserLoginGetServerData ,错误内容:" + e.Message, funcName, resultJson);
            }

        }



        /// <summary>
        /// Request body fields; dbname, loginid and editionname are read by UserLoginGetServerData.
        /// </summary>
        protected class UserLoginGetServerDataModel
        {
            /// <summary>
            /// 指尖工厂AppID
            /// </summary>
            public string factoryappid { get; set; }
            /// <summary>
            /// 用户ID
            /// </summary>
            public string loginid { get; set; }
            /// <summary>
            /// 数据中心
            /// </summary>
            public string dbname { get; set; }

            
            /// <summary>
            /// 版本号
            /// </summary>
            public string editionname { get; set; }
            


        }

        /// <summary>
        /// Response shape whose property names mirror the keys the handler puts in resultJson.
        /// </summary>
        protected class UserLoginGetServerDataResModel
        {
            /// <summary>
            /// 错误信息
            /// </summary>
            public Errorata Errorata { get; set; }

            /// <summary>
            /// 用户数据
            /// </summary>
            public Userdata userdata { get; set; }

            /// <summary>
            /// 服务中心数据
            /// </summary>
            public Serverdata serverdata { get; set; }

            /// <summary>
            /// 服务中心参数设置
            /// </summary>
            public List<Serverconfig> serverconfig { get; set; }

            /// <summary>
            /// 访问权限
            /// </summary>
            public Userlimitlist userlimitlist { get; set; }



        }

        /// <summary>
        /// Error block with a code and a message.
        /// </summary>
        protected class Errorata
        {
            /// <summary>
            /// 错误代码
            /// </summary>
            public ErrorCodeEnum Errorcode { get; set; }

            /// <summary>
            /// 错误信息
            /// </summary>
            public string Errormsg { get; set; }
        }


        /// <summary>
        /// Profile fields matching the columns copied from Aps_Sys_User; loginappkey is read only
        /// to look up the edition.
        /// </summary>
        protected class Userdata
        {
            /// <summary>
            /// 用户登录名
            /// </summary>
            public string loginid { get; set; }

            /// <summary>
            /// 用户姓名
            /// </summary>
            public string username { get; set; }

            /// <summary>
            /// 手机号码
            /// </summary>
            public string mobile { get; set; }

            /// <summary>
            /// ERP用户ID
            /// </summary>
            public string erpuserid { get; set; }


        }

        /// <summary>
        /// Version fields matching the keys written to serverdata.
        /// </summary>
        protected class Serverdata
        {
            /// <summary>
            /// 	生产标签
            /// </summary>
            public string protag { get; set; }

            /// <summary>
            /// 	生产确认
            /// </summary>
            public string prover { get; set; }

            /// <summary>
            /// 	版本号
            /// </summary>
            public string editionname { get; set; }

            /// <summary>
            /// 	服务中心版本号
            /// </summary>
            public string serverversion { get; set; }


        }

        /// <summary>
        /// One configuration entry, matching a row of Aps_Sys_ConfigData.
        /// </summary>
        protected class Serverconfig
        {
            public string configkey { get; set; }

            public string configvalue { get; set; }
        }

        /// <summary>
        /// One permission entry, matching a row of Aps_Sys_UserLimit.
        /// </summary>
        protected class Userlimitlist
        {
            public string limitid { get; set; }

            public string limitvalue { get; set; }
        }



    }
}
