using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using TelriDor.MiniAppService.Common;
using Xunit;

namespace TelriDor.MiniAppService.Tests
{
    /// <summary>Jobs J01–J12 and J25: session start, sign-in, users, licence, server link, settings, log, codes, fields, columns, master data, wages.</summary>
    [Collection("server")]
    public class SystemJobTests
    {
        /// <summary>
        /// Fixture supplied to the "server" collection; xUnit injects it through the constructor,
        /// so every test here shares its server and account database.
        /// </summary>
        private readonly ServerFixture _server;

        public SystemJobTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void J01_TestServerRepliesTheSaasFlag()
        {
            // The reply envelope carries Code, Msg and Content; this job must answer SUCCESS with
            // the flag as the string "0", not as a number or boolean.
            JObject reply = _server.Call("System.TestServer", new { });
            Assert.Equal("SUCCESS", (string)reply["Code"]);
            Assert.Equal("0", (string)reply["Content"]["IsSaas"]);
        }

        [Fact]
        public void J01_SessionStartReachesItsOwnCodeOnErpTables()
        {
            // Sys_Loginuser is the ERP's; the job reports the missing table through its own catch.
            JObject reply = _server.Call("System.UserLoginGetServerData", new { });
            // Only the prefix naming the interface is checked, so the text after it is free to
            // vary.
            Assert.Equal("ERROR", (string)reply["Code"]);
            Assert.StartsWith("指尖工厂接口：UserLoginGetServerData", (string)reply["Msg"]);
        }

        [Fact]
        public void J02_AccountSetListAndSaasCheck()
        {
            JObject list = _server.Call("WebSelector.GetZTList", new { }, true, null);
            // Single throws on zero or several matches, so the fixture's own AGUID must be listed
            // exactly once, with the fixture's database name and the name "Demo".
            JToken set = list["Content"].Single(item => (string)item["AGUID"] == _server.AGUID);
            Assert.Equal(_server.DBName, (string)set["DBName"]);
            Assert.Equal("Demo", (string)set["AName"]);
            // Agrees with the IsSaas flag from J01: both report "0".
            Assert.Equal("0", (string)_server.Call("WebSystem.CheckIsSAAS", new { }, true, null)["Content"]["Value"]);
        }

        [Fact]
        public void J02_SignInRefusesAnUnknownAccountSetAndSsoWithoutKey()
        {
            // The account-set check runs before the user name and password matter, so any
            // credentials yield the account-set message.
            JObject login = _server.Call("WebSystem.UserLogin", new { AGUID = "no-such-set", UserName = "admin", PassWord = "123" }, true, null);
            Assert.Equal("账套有误，请检查", (string)login["Msg"]);
            // An SSO call with an empty key must be refused with the single-sign-on failure
            // message whatever the token holds.
            JObject sso = _server.Call("WebSystem.SSOLogin", new { token = "bm90IGEgdG9rZW4=", key = "" }, true, null);
            Assert.Equal("单点登录失败！", (string)sso["Msg"]);
        }

        [Fact]
        public void J03_PasswordChangeIsSavedAndMirroredToTheCloud()
        {
            _server.Account("INSERT INTO Aps_Sys_User (LoginID, UserName, RealName, PassWord, Mobile, IsStop, Deleted) VALUES ('U0003', 'worker', 'Worker', 'old', '13800000000', 0, 0)");
            // The wrong old password is tried first; the later success with "old" shows this
            // refusal left the stored password unchanged.
            JObject wrong = _server.Call("System.UserModifyPassword", new { loginid = "U0003", oldpassword = "bad", newpassword = "new" });
            Assert.Equal("旧密码错误", (string)wrong["Msg"]);
            JObject reply = _server.Call("System.UserModifyPassword", new { loginid = "U0003", oldpassword = "old", newpassword = "new" });
            Assert.Equal("SUCCESS", (string)reply["Code"]);
            // The new password must be written to the local user row and not only sent onward.
            Assert.Equal("new", _server.AccountScalar<string>("SELECT PassWord FROM Aps_Sys_User WHERE LoginID='U0003'"));
            Assert.Contains(_server.Get("CloudStandIn/Received"), item => (string)item["Method"] == "SubmitUserData" && (string)item["Request"]["UserData"]["LoginID"] == "U0003" && (string)item["Request"]["UserData"]["PassWord"] == "new");
        }

        [Fact]
        public void J04_DongleActivationIsRefusedAndLeavesTheRegistration()
        {
            _server.Account("INSERT INTO Aps_Sys_RegData (FactoryAppID, DogNo, RegStatus) VALUES ('F-J04', 'DOG-1', 0)");
            // Type "1" is the dongle path; DOG-2 does not match the registered DOG-1, so the job
            // must answer ERROR with the dongle message in Content.
            JObject reply = _server.Call("WebSystem.RegActivate", new { FactoryAppID = "F-J04", Type = "1", DogNo = "DOG-2", RegisterCode = "R" }, true);
            Assert.Equal("ERROR", (string)reply["Code"]);
            Assert.Equal("狗号不存在", (string)reply["Content"]);
            // A refused activation must not overwrite the dongle number already registered.
            Assert.Equal("DOG-1", _server.AccountScalar<string>("SELECT DogNo FROM Aps_Sys_RegData WHERE FactoryAppID='F-J04'"));
        }

        [Fact]
        public void J04_NewTrialRowReadsBackAsTrialWithItsDueDate()
        {
            // The row WebGetServerConfig makes when the trial starts: only FactoryAppID and the sealed FirstUseDate.
            _server.Account("INSERT INTO Aps_Sys_RegData (FactoryAppID, FirstUseDate) VALUES ('F-J04T', @FirstUseDate)", new { FirstUseDate = AES.AesEncryptor_Base64("2026-11-01", "F-J04T") });
            // GetDueTime unseals FirstUseDate with the same FactoryAppID and must report status
            // "0" for a trial.
            JToken due = _server.Call("WebSystem.GetDueTime", new { FactoryAppID = "F-J04T" }, true)["Content"];
            Assert.Equal("0", (string)due["regStatus"]);
            // The due time expected is one month after the sealed first-use date.
            Assert.Equal(new DateTime(2026, 12, 1), (DateTime)due["dueTime"]);
        }

        [Fact]
        public void J05_ServerLinkRefusesAddressesThatAreNotPublic()
        {
            // A loopback address, a bare host name and a non-HTTP scheme must each be refused with
            // the same message before anything is saved.
            foreach (string url in new[] { "http://127.0.0.1:8080", "localhost", "ftp://files.example.com" })
            {
                JObject reply = _server.Call("WebSystem.WebOperateServerConfig", new { ServerUrl = url, SubmitType = "Add" }, true);
                Assert.Equal("请填写支持外网访问的地址", (string)reply["Content"]);
            }
            // A new server AppID is exactly 32 lowercase hexadecimal characters.
            Assert.Matches("^[0-9a-f]{32}$", (string)_server.Call("WebSystem.WebNewServerConfigAppID", new { }, true)["Content"]);
        }

        [Fact]
        public void J06_J25_SettingsComeFromTheInstallScriptsWithTheStampedVersion()
        {
            JArray settings = (JArray)_server.Call("WebSystem.WebGetSysConfigData", new { }, true)["Content"];
            // The version and its date come from the install scripts; Single also requires each
            // key to appear once.
            Assert.Equal("V2.1.1.0", (string)settings.Single(item => (string)item["ConfigKey"] == "ServerVersion")["ConfigValue"]);
            Assert.Equal("2025-06-19", (string)settings.Single(item => (string)item["ConfigKey"] == "ServerVersionDate")["ConfigValue"]);
        }

        [Fact]
        public void J06_SavingAnotherSettingLeavesTaskProgressAlone()
        {
            // Seeds a live work order and one task whose CompleteBaseQty is 8, so any change made
            // by saving a setting would show up.
            _server.Account(@"INSERT INTO Aps_Bill_WorkOrderIndex (BillID, Deleted) VALUES ('WO-J06', 0);
                              INSERT INTO Aps_Bill_TaskIndex (BillID, WorkOrderBillID, PlanBaseQty, GoodBaseQty, DefectsBaseQty, CompleteBaseQty, BillState, Complete, Deleted) VALUES ('T-J06', 'WO-J06', 10, 5, 3, 8, 1, 0, 0);");
            _server.Call("WebSystem.WebUpdateConfigDataChange", new { ConfigKey = "QtyPoint", ConfigName = "QtyPoint", ConfigValue = "2" }, true);
            // Saving QtyPoint as "2" must leave the task's complete quantity at 8.
            Assert.Equal(8m, _server.AccountScalar<decimal>("SELECT CompleteBaseQty FROM Aps_Bill_TaskIndex WHERE BillID='T-J06'"));
        }

        [Fact]
        public void J07_LogEntriesAreWritten()
        {
            // The mobile call sends an empty Platform, yet the stored row must read "MiniApp",
            // while the web call keeps the "Web" it sends.
            Assert.Equal("SUCCESS", (string)_server.Call("System.SubmitLog", new { OperateTime = "", Platform = "", LogType = "Operate", DataCode = "J07-mobile" })["Code"]);
            Assert.Equal("SUCCESS", (string)_server.Call("WebSystem.WebSubmitlog", new { OperateTime = "", Platform = "Web", LogType = "Operate", DataCode = "J07-web" }, true)["Code"]);
            Assert.Equal("MiniApp", _server.AccountScalar<string>("SELECT Platform FROM Aps_Sys_Log WHERE DataCode='J07-mobile'"));
            Assert.Equal("Web", _server.AccountScalar<string>("SELECT Platform FROM Aps_Sys_Log WHERE DataCode='J07-web'"));
        }

        [Fact]
        public void J08_BillCodeCheckFindsRepeatedCodes()
        {
            // An existing work order with code GD-J08 makes that code a repeat; GD-NEW has no row,
            // so it passes.
            _server.Account("INSERT INTO Aps_Bill_WorkOrderIndex (BillID, BillCode) VALUES ('WO-J08', 'GD-J08')");
            JObject repeated = _server.Call("System.VerifyBillCode", new { billtype = "WorkOrder", billcode = "GD-J08" });
            // The verdict sits two levels down, in Content.resultdata.resultcode, not in the
            // envelope's Code.
            Assert.Equal("BillCodeRepeat", (string)repeated["Content"]["resultdata"]["resultcode"]);
            JObject unused = _server.Call("System.VerifyBillCode", new { billtype = "WorkOrder", billcode = "GD-NEW" });
            Assert.Equal("SUCCESS", (string)unused["Content"]["resultdata"]["resultcode"]);
        }

        [Fact]
        public void J08_NewBillCodeNeedsTheSqlServerProcedure()
        {
            JObject reply = _server.Call("System.GetBillCode", new { billtype = "WorkOrder" });
            // Against the test database the job fails inside its own catch, which names
            // GetBillCode at the start of Msg.
            Assert.StartsWith("指尖工厂接口：GetBillCode", (string)reply["Msg"]);
        }

        [Fact]
        public void J09_CustomFieldConfigReachesItsOwnCode()
        {
            JObject reply = _server.Call("System.GetUserDefinedConfig", new { });
            Assert.Equal("ERROR", (string)reply["Code"]);
            // The test database is SQLite, so the config read fails with SQLite's error text in
            // Msg.
            Assert.StartsWith("SQLite error", (string)reply["Msg"]);
            _server.Account(@"INSERT INTO Aps_Bill_ReportWorkBillData (BillID, Deleted) VALUES ('RW-J09', 0), ('RW-J09-D', 1);
                              INSERT INTO Aps_Bill_ReportWorkBillUserDefinedData (BillID, UserDefinedID) VALUES ('RW-J09', 'UD-J09'), ('RW-J09-D', 'UD-J09-D');");
            // Local helper returning the Content of WebDefinedShow for a report-work field.
            string Shown(string id) => (string)_server.Call("WebSystem.WebDefinedShow", new { Type = "ReportWork", UserDefinedID = id }, true)["Content"];
            // A field holding a value on a live bill is shown; one used only by a bill with
            // Deleted=1 is not.
            Assert.Equal("Yes", Shown("UD-J09"));
            Assert.Equal("No", Shown("UD-J09-D"));
        }

        [Fact]
        public void J09_DeletingAFieldTakesItsValuesAndColumnSettings()
        {
            _server.Account(@"INSERT INTO Aps_Sys_UserDefinedConfig_WorkOrder (UserDefinedID, UserDefinedName) VALUES ('UserDefined91', 'Colour');
                              INSERT INTO Aps_Bill_WorkOrderUserDefinedData (BillID, UserDefinedID) VALUES ('WO-J09', 'UserDefined91');
                              INSERT INTO Aps_Sys_UserFunctionUIColumnConfig (LoginID, FunctionUI, ColumnID, Display) VALUES ('U0001', 'WorkOrder', 'UserDefined91', 0);");
            // Type "WorkBill" maps to the work-order tables seeded above; the job answers
            // "success" in Content.
            Assert.Equal("success", (string)_server.Call("WebSystem.WebDeletedDefined", new { Type = "WorkBill", UserDefinedID = "UserDefined91" }, true)["Content"]);
            // Sums both counts so one query proves the field's bill values and its column settings
            // are all gone: 0 + 0 = 0.
            Assert.Equal(0L, _server.AccountScalar<long>("SELECT (SELECT COUNT(*) FROM Aps_Bill_WorkOrderUserDefinedData WHERE UserDefinedID='UserDefined91') + (SELECT COUNT(*) FROM Aps_Sys_UserFunctionUIColumnConfig WHERE ColumnID='UserDefined91')"));
        }

        [Fact]
        public void J10_PersonalPreferenceIsSavedAndReadBack()
        {
            var memory = new { MemoryType = "Grid", MemoryConfig = "J10", MemoryContent = "{\"width\":120}" };
            // The first save for this type and config adds a row and answers with the add message.
            Assert.Equal("新增成功", (string)_server.Call("WebBill.WebUpdateUserMemoryConfig", memory, true)["Msg"]);
            // A second save with the same type and config answers with the update message.
            Assert.Equal("更新成功", (string)_server.Call("WebBill.WebUpdateUserMemoryConfig", new { memory.MemoryType, memory.MemoryConfig, MemoryContent = "{\"width\":80}" }, true)["Msg"]);
            // Single proves the second save replaced the first row rather than adding another, and
            // MemoryContent must hold the later width 80.
            JToken saved = _server.Call("WebBill.WebGetUserMemoryConfig", new { memory.MemoryType, memory.MemoryConfig }, true)["Content"].Single();
            Assert.Equal("{\"width\":80}", (string)saved["MemoryContent"]);
            Assert.Equal("Grid", (string)saved["MemoryType"]);
        }

        [Fact]
        public void J11_ProcessDetailListsItsWorkersAndDefects()
        {
            _server.Account(@"INSERT INTO Aps_Bas_Process (ProcessID, ProcessCode, ProcessName, Deleted) VALUES ('P-J11', 'GX01', 'Cutting', 0);
                              INSERT INTO Aps_Bas_ProcessReportWorkScope (ProcessID, LoginID) VALUES ('P-J11', 'U0001');
                              INSERT INTO Aps_Bas_ProcessHaveDefects (ProcessID, DefectsID) VALUES ('P-J11', 'D1');");
            // The detail holds three lists, process info, members and defects, each matched to the
            // single row seeded for P-J11.
            JToken detail = _server.Call("WebSystem.GetProcessDetail", new { ProcessID = "P-J11" }, true)["Content"];
            Assert.Equal("Cutting", (string)detail["Processinfo"].Single()["ProcessName"]);
            Assert.Equal("U0001", (string)detail["Processmember"].Single()["LoginID"]);
            Assert.Equal("D1", (string)detail["Processdefects"].Single()["DefectsID"]);
        }

        [Fact]
        public void J12_WageConfigurationNeedsTheRight()
        {
            // Without any wage right, add (Type "1") and edit (Type "2") are refused with separate
            // messages.
            JObject add = _server.Call("WebSystem.WebAddOrEditWagesConfig", new { Type = "1" }, true);
            Assert.Equal("当前用户没有工资配置新增权限", (string)add["Msg"]);
            JObject edit = _server.Call("WebSystem.WebAddOrEditWagesConfig", new { Type = "2" }, true);
            Assert.Equal("当前用户没有工资配置编辑权限", (string)edit["Msg"]);
            // Only now is the add right granted to U0001 and a ByTime wage row seeded, so the next
            // add passes the right check and reaches the duplicate check.
            _server.Account(@"INSERT INTO Aps_Sys_UserLimit (LoginID, LimitID, LimitValue) VALUES ('U0001', 'PC_WagesConfig_Add', 1);
                              INSERT INTO Aps_Bas_WagesConfig (WagesID, PTypeID, UnitID, ProcessID, WagePricingWay, IsStop) VALUES ('W-J12', '', '', '', 'ByTime', 0);");
            JObject repeated = _server.Call("WebSystem.WebAddOrEditWagesConfig", new { Type = "1", WagePricingWay = "ByTime" }, true);
            Assert.Equal("ERROR", (string)repeated["Code"]);
            // A second ByTime entry for the same empty product type, unit and process is refused,
            // with the message in Content and Code ERROR.
            Assert.Equal("已存在工资类型为【计价方式】的数据", (string)repeated["Content"]);
        }
    }
}
