using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Dapper;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.IntiDB;
using TelriDor.MiniAppService.Validation;
using Xunit;

namespace TelriDor.MiniAppService.Tests
{
    /// <summary>
    /// The running server (started by start.sh; FXMINIAPP_URL overrides its address), a master database
    /// holding one account set, and that account set's database installed by the project's own scripts.
    /// Each test run uses new names, since the server caches account sets by AGUID.
    /// </summary>
    public class ServerFixture
    {
        public string BaseUrl { get; } = Environment.GetEnvironmentVariable("FXMINIAPP_URL") ?? "http://127.0.0.1:8080/FxMiniAppService/";

        public string AGUID { get; } = Guid.NewGuid().ToString();

        public string DBName { get; } = "ZT" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public string LoginID { get; } = "U0001";

        public string Token { get; }

        public ServerFixture()
        {
            // What Application_Start does, so that this process reaches the databases as the server does.
            typeof(Global).GetMethod("Application_Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Global(), new object[] { null, EventArgs.Empty });
            Directory.CreateDirectory(ConnectionUtils.DataFolder);
            File.Delete(Path.Combine(ConnectionUtils.DataFolder, ConnectionUtils.FxMasterName + ".db"));
            Master(@"CREATE TABLE FMD_AccountList (AGUID NVARCHAR(50), DBName NVARCHAR(50), ACode NVARCHAR(50), AName NVARCHAR(100), Display INT, Actived INT, ISDeleted INT, CompanyID INT, Used INT);
                     CREATE TABLE FMD_SysConfig (ConfigKey NVARCHAR(50), ConfigValue NVARCHAR(50));
                     CREATE TABLE FMD_Company (Id INT, FullName NVARCHAR(100));
                     INSERT INTO FMD_AccountList VALUES (@AGUID, @DBName, '001', 'Demo', 1, 1, 0, 0, 1);
                     INSERT INTO FMD_SysConfig VALUES ('IsSaas', '0');", new { AGUID, DBName });
            InitWLTS3DB.InitS3DBStart(ConnectionUtils.GetConnectionString(DBName));
            Token = JwtHelper.SetJwtEncode(new Dictionary<string, object> { { "LoginID", LoginID }, { "exp", DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds() } }, JwtHelper.JWT_SECRET);
            Account("INSERT INTO Aps_Sys_User (LoginID, SysType, UserName, RealName, UserRole, PassWord, LoginAppKey, IsStop, Deleted) VALUES (@LoginID, 1, 'admin', 'Admin', 1, '123', @Token, 0, 0)", new { LoginID, Token });
        }

        /// <summary>Runs SQL on the master database's file.</summary>
        public void Master(string sql, object param = null)
        {
            Run(ConnectionUtils.FxMasterName, sql, param);
        }

        /// <summary>Runs SQL on the account set's database file.</summary>
        public void Account(string sql, object param = null)
        {
            Run(DBName, sql, param);
        }

        public T AccountScalar<T>(string sql, object param = null)
        {
            return Scalar<T>(DBName, sql, param);
        }

        public T MasterScalar<T>(string sql, object param = null)
        {
            return Scalar<T>(ConnectionUtils.FxMasterName, sql, param);
        }

        private static T Scalar<T>(string dbname, string sql, object param)
        {
            using (var connection = Open(dbname))
            {
                return connection.ExecuteScalar<T>(sql, param);
            }
        }

        private static void Run(string dbname, string sql, object param)
        {
            using (var connection = Open(dbname))
            {
                connection.Execute(sql, param);
            }
        }

        private static SqliteConnection Open(string dbname)
        {
            var connection = new SqliteConnection(ConnectionUtils.GetConnectionString(dbname));
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Posts a sealed envelope to the gateway as a client does: a new AES key a request, DES-sealed in sign.
        /// Web methods get the account set, the login and its token.
        /// </summary>
        public JObject Call(string method, object content, bool web = false)
        {
            return Call(method, content, web, web ? Token : null);
        }

        public JObject Call(string method, object content, bool web, string token)
        {
            JObject body = JObject.FromObject(content ?? new object());
            var defaults = web ? new JObject { ["AGUID"] = AGUID, ["LoginID"] = LoginID, ["DBName"] = DBName } : new JObject { ["dbname"] = DBName, ["loginid"] = LoginID };
            foreach (var field in defaults.Properties())
            {
                if (body[field.Name] == null)
                {
                    body[field.Name] = field.Value;
                }
            }
            string key = Guid.NewGuid().ToString("N");
            var envelope = new { method = "FxMiniAppService." + method, version = "1.0", timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(), sign = DES.EncryptDES(key), content = AES.AesEncryptor_Base64(body.ToString(), key) };
            return Post(JsonConvert.SerializeObject(envelope), token);
        }

        /// <summary>GETs a path of the application, such as the cloud stand-in's record, as JSON.</summary>
        public JToken Get(string path)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return JToken.Parse(client.DownloadString(BaseUrl + path));
            }
        }

        /// <summary>POSTs JSON to a path of the application, such as a page's web method.</summary>
        public JToken PostTo(string path, object body)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return JToken.Parse(client.UploadString(BaseUrl + path, JsonConvert.SerializeObject(body)));
            }
        }

        public JObject Post(string json, string token = null)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                if (token != null)
                {
                    client.Headers["authorization"] = token;
                }
                return JObject.Parse(client.UploadString(BaseUrl + "MiniAppAPIGateway.gspx", json));
            }
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
