/*
 * Tests that exercise the admin pages over HTTP and the plug-in module in process. They check a
 * page's city list, a grid that reads users from the session's database, and a registration form
 * that validates input before it stores a request. The last test loads the module and its menus as
 * the host does. The pages are reached by path on the running server through the shared
 * ServerFixture. The grid test writes its tables straight into the session database's file first.
 */
using System.Data;
using System.IO;
using System.Linq;
using Carpa.TTGraspS.Extensioins.PlugIn;
using Dapper;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using TelriDor.DbConnection;
using Xunit;

namespace TelriDor.MiniAppService.Tests
{
    /// <summary>J26, the admin pages through the host's page handler, and J27, the plug-in module as the host loads it.</summary>
    [Collection("server")]
    public class PageTests
    {
        /// <summary>
        /// The fixture is shared by the "server" collection, so the master database file is the one
        /// the fixture created at the start of the run.
        /// </summary>
        private readonly ServerFixture _server;

        public PageTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void J26_CitiesOfAProvinceComeFromTheEmbeddedList()
        {
            // Citylist is a page method that answers with a JSON array for the posted pid; 21
            // entries are expected for this province.
            JArray cities = (JArray)_server.PostTo("UIPage/Register/PhoneRegister.gspx?method=Citylist", new { pid = "广东" });
            Assert.Equal(21, cities.Count);
            Assert.Contains(cities, city => (string)city["CityName"] == "广州");
        }

        [Fact]
        public void J26_MiniAppUserPageListsTheSessionsUsers()
        {
            // This is the file named by the SessionDataBase setting, which is not the fixture's
            // account set. It is deleted so that the tables below are created fresh on each run.
            string file = new SqliteConnectionStringBuilder(ConnectionUtils.GetSessionConnectionString()).DataSource;
            File.Delete(file);
            using (var connection = new SqliteConnection(ConnectionUtils.GetSessionConnectionString()))
            {
                connection.Open();
                // There are two users, and the second has Deleted 1. Only EID 7 has an employee
                // row, and it matches the first user's LoginID 7.
                connection.Execute(@"CREATE TABLE Wlt_Sys_WeChatUser (SysID INT, LoginID INT, Mobile NVARCHAR(20), Person NVARCHAR(50), PassWord NVARCHAR(50), Comment NVARCHAR(100), Deleted INT);
                                     CREATE TABLE Bas_Employee (EID INT, FullName NVARCHAR(50), Deleted INT);
                                     INSERT INTO Wlt_Sys_WeChatUser VALUES (1, 7, '13800000001', 'Li', 'x', '', 0), (2, 8, '13800000002', 'Gone', 'x', '', 1);
                                     INSERT INTO Bas_Employee VALUES (7, 'Li Lei', 0);");
            }
            // The reply holds the grid under "wechatuserlist", and its Rows come from the data
            // provider's Query on each read.
            JToken rows = _server.Get("UIPage/WxAppManage/WxAppUser.gspx")["wechatuserlist"]["Rows"];
            // Single requires exactly one row, so the deleted user must be left out; FullName "Li
            // Lei" can only come from joining LoginID 7 to EID 7.
            JToken user = rows.Single();
            Assert.Equal("Li Lei", (string)user["FullName"]);
            Assert.Equal("13800000001", (string)user["Mobile"]);
        }

        [Fact]
        public void J26_RegistrationIsCheckedThenRefusedByTheRegistrationService()
        {
            var data = new { Mobile = "13800000000", Descode = "A01", Company = "Works", Person = "Li", ReguserNum = "5", PayType = "00003", ProName = "广东", CityName = "广州", SubNumber = "" };
            // Only Descode and a two-digit Mobile are sent, and Wlt_Sys_RegMain does not exist
            // yet, so the phone check refuses before the table is touched. The reply is a JSON
            // string inside the JSON body, hence the second parse.
            Assert.Equal("请输入正确的联系电话!", (string)JObject.Parse((string)_server.PostTo("UIPage/Register/PhoneRegisterFunction.gspx?method=Submit", new { data = new { data.Descode, Mobile = "12" } }))["ReMessage"]);
            // IF NOT EXISTS lets the statement run against a master file that may already hold the
            // table from earlier in the same run.
            _server.Master(@"CREATE TABLE IF NOT EXISTS Wlt_Sys_RegMain (CodeNumber NVARCHAR(100), DesCode NVARCHAR(50), Company NVARCHAR(100), ProName NVARCHAR(50), CityName NVARCHAR(50), Person NVARCHAR(50), Mobile NVARCHAR(20),
                                 RegUserNum NVARCHAR(10), PayType NVARCHAR(10), RegTypeID NVARCHAR(10), EditionCode NVARCHAR(10), GraspEdition NVARCHAR(50), RegStatus NVARCHAR(1), Comment NVARCHAR(100))");
            // With the full data every check passes, yet the reply is the not-accepted message.
            JObject reply = JObject.Parse((string)_server.PostTo("UIPage/Register/PhoneRegisterFunction.gspx?method=Submit", new { data }));
            Assert.Equal("注册申请未受理!", (string)reply["ReMessage"]);
            // The request row for company Works is still stored, with RegStatus '0', so the
            // refusal comes after the insert.
            Assert.Equal("0", _server.MasterScalar<string>("SELECT RegStatus FROM Wlt_Sys_RegMain WHERE Company='Works'"));
        }

        [Fact]
        public void J27_HostLoadsThePlugInModuleAndItsMenus()
        {
            // Load is given the application's own assembly, the one that holds Global, as the host
            // would give it.
            PlugInHost.Load(typeof(Global).Assembly);
            var menus = PlugInHost.Menus["MiNiAppPlugInMenus"];
            var table = new DataTable();
            // Assert.Same checks only that GetData gives back the very DataTable it was handed,
            // not what rows that table holds.
            Assert.Same(table, menus.GetData(table, 0, null));
        }
    }
}
