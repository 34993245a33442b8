/*
 * Drives the bill and base-data endpoints of the running service through the shared ServerFixture.
 * Each test seeds the account database with raw SQL through Account, calls an endpoint by its
 * dotted name through Call, and asserts on the reply's Code, Msg or Content. Every test uses IDs
 * tagged with its own job number, such as PT-J13 or WO-J15, because xUnit gives one fixture
 * instance to every class in the "server" collection. Some assertions also use Contains or filter
 * on those IDs, so that rows seeded by other tests do not change their results.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelriDor.MiniAppService.Tests
{
    /// <summary>Jobs J13–J19: look-ups, selectors, work orders, task bills, report-work bills, completion, material bills.</summary>
    [Collection("server")]
    public class BillJobTests
    {
        /// <summary>
        /// xUnit injects this single fixture into every test class of the "server" collection, and
        /// tests in that collection do not run in parallel.
        /// </summary>
        private readonly ServerFixture _server;

        public BillJobTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void J13_ProductUnitsAreGroupedByProductLargestRateFirst()
        {
            // PT-J13 gets two units, pcs at rate 1 and box at rate 12. PT-J13B gets pcs only, so
            // the reply must keep each product's units apart.
            _server.Account(@"INSERT INTO Aps_Bas_Unit (UnitID, UnitName) VALUES ('UN-PCS', 'pcs'), ('UN-BOX', 'box');
                              INSERT INTO Aps_Bas_PTypeUnit (PTypeID, UnitID, UnitNum, UnitRate, IsDefault, IsStop) VALUES ('PT-J13', 'UN-PCS', 1, 1, 1, 0), ('PT-J13', 'UN-BOX', 2, 12, 0, 0), ('PT-J13B', 'UN-PCS', 1, 1, 1, 0);");
            JToken products = _server.Call("BaseInfo.GetPTypeUnitList", new { ptypeids = new[] { "PT-J13", "PT-J13B" } })["Content"]["basedatalist"];
            // The expected order is box (rate 12) and then pcs (rate 1), which matches
            // largest-rate-first as the test name says.
            Assert.Equal(new[] { "box", "pcs" }, products.Single(product => (string)product["ptypeid"] == "PT-J13")["unitdatalist"].Select(unit => (string)unit["unitname"]));
            // Single fails if any of PT-J13's units leaked into PT-J13B's list.
            Assert.Equal("pcs", (string)products.Single(product => (string)product["ptypeid"] == "PT-J13B")["unitdatalist"].Single()["unitname"]);
        }

        [Fact]
        public void J14_UnitSelectorListsTheUnits()
        {
            _server.Account("INSERT INTO Aps_Bas_Unit (UnitID, UnitName) VALUES ('UN-J14', 'kg')");
            // Contains is used instead of an exact list because units seeded by other tests are in
            // the same table.
            JArray units = (JArray)_server.Call("WebSelector.GetUnitList", new { }, true)["Content"];
            Assert.Contains(units, unit => (string)unit["UId"] == "UN-J14" && (string)unit["FullName"] == "kg");
        }

        [Fact]
        public void J14_CurrencySelectorListsTheCurrenciesHomeCurrencyFirst()
        {
            // C-OLD is marked Deleted=1 and must be left out. C-RMB has Sysrow=1 and is expected
            // ahead of C-USD, even though it was inserted second.
            _server.Account(@"CREATE TABLE Ac_Currency (CID NVARCHAR(50), UserCode NVARCHAR(50), FullName NVARCHAR(100), Sysrow INT, Rate DECIMAL(22,8), BasisType INT, Deleted INT);
                              INSERT INTO Ac_Currency VALUES ('C-USD', 'USD', 'Dollar', 0, 7.1, 0, 0), ('C-RMB', 'RMB', 'Yuan', 1, 1, 0, 0), ('C-OLD', 'OLD', 'Old', 0, 1, 0, 1);");
            JObject reply = _server.Call("WebSelector.GetCurrencyList", new { }, true);
            Assert.Equal("SUCCESS", (string)reply["Code"]);
            // The exact sequence checks both rules at once: the deleted currency is excluded, and
            // the Sysrow=1 currency comes first.
            Assert.Equal(new[] { "C-RMB", "C-USD" }, reply["Content"].Select(currency => (string)currency["CID"]));
        }

        [Fact]
        public void J15_WorkOrderStateCheck()
        {
            // Four work orders are seeded: state 0, state 9, a deleted one with state 1, and state
            // 5, which none of the asserted names covers.
            _server.Account(@"INSERT INTO Aps_Bill_WorkOrderIndex (BillID, BillCode, BillState, Deleted) VALUES ('WO-J15-0', 'A', 0, 0), ('WO-J15-9', 'B', 9, 0), ('WO-J15-D', 'C', 1, 1), ('WO-J15-X', 'D', 5, 0);");
            // The local helper returns only Content.checkstate for one bill ID.
            string State(string billid) => (string)_server.Call("Bill.WorkOrderCheckBillState", new { billid })["Content"]["checkstate"];
            Assert.Equal("NotStarted", State("WO-J15-0"));
            Assert.Equal("Finished", State("WO-J15-9"));
            Assert.Equal("Deleted", State("WO-J15-D"));
            // An ID with no row at all maps to "InExistence".
            Assert.Equal("InExistence", State("WO-J15-none"));
            // For state 5 the test reads Msg rather than checkstate, and expects the error text
            // for an unrecognised bill state.
            Assert.Equal("单据类型异常，不是系统值", (string)_server.Call("Bill.WorkOrderCheckBillState", new { billid = "WO-J15-X" })["Msg"]);
        }

        [Fact]
        public void J16_ReportersOfARestrictedTaskAreItsScopeAfterTheAdministrator()
        {
            // ReportWorkScope=1 on the task, with one scope row for U0016, makes this a restricted
            // task whose reporters come from Aps_Bill_TaskReportWorkScope.
            _server.Account(@"INSERT INTO Aps_Sys_User (LoginID, SysType, UserName, IsStop, Deleted) VALUES ('U0016', 0, 'fitter', 0, 0);
                              INSERT INTO Aps_Bill_TaskIndex (BillID, BillCode, ReportWorkScope, Deleted) VALUES ('TK-J16', 'RW-J16', 1, 0);
                              INSERT INTO Aps_Bill_TaskReportWorkScope (BillID, LoginID) VALUES ('TK-J16', 'U0016');");
            JToken users = _server.Call("Bill.GetBatchTaskBillReportWorkScope", new { taskbillids = new[] { "TK-J16" } })["Content"]["reportworkuserlist"];
            // The exact order is the fixture's own LoginID first, then the scoped user U0016.
            Assert.Equal(new[] { _server.LoginID, "U0016" }, users.Select(user => (string)user["loginid"]));
        }

        [Fact]
        public void J16_BatchOperationRepliesWithEachTask()
        {
            _server.Account("INSERT INTO Aps_Bill_TaskIndex (BillID, BillCode, WorkOrderBillID, BillState, Deleted) VALUES ('TK-J16B', 'RW-J16B', 'WO-J16B', 1, 0);");
            // The reply's taskbillidlist gives back the task's BillCode, not its BillID.
            JToken tasks = _server.Call("Bill.SubmitTaskBillBatchOperate", new { batchoperate = "Finished", taskbillids = new[] { "TK-J16B" } })["Content"]["taskbillidlist"];
            Assert.Equal("RW-J16B", (string)tasks.Single()["taskbillcode"]);
        }

        [Fact]
        public void J17_ReportDefectsAreListedWithTheirNames()
        {
            _server.Account(@"INSERT INTO Aps_Bas_Defects (DefectsID, DefectsName) VALUES ('DF-J17', 'Scratch');
                              INSERT INTO Aps_Bill_ReportWorkBillDefects (BillID, DefectsID, DefectsBaseQty) VALUES ('RP-J17', 'DF-J17', 3);");
            // Single requires exactly one defect row for report RP-J17.
            JToken defect = _server.Call("WebSystem.WebGetReportDefectsData", new { ReportID = "RP-J17" }, true)["Content"].Single();
            Assert.Equal("Scratch", (string)defect["DefectsName"]);
            // DefectsName is joined in from Aps_Bas_Defects, while the quantity 3 comes from the
            // report's own defect row.
            Assert.Equal(3m, (decimal)defect["DefectsBaseQty"]);
        }

        [Fact]
        public void J18_CompletionWithoutItsRecordIsRefused()
        {
            // No completion record is seeded with SysID 404, so the call must refuse with a
            // failure message and a not-found Content.
            JObject reply = _server.Call("WebSystem.WebCompletionBillItem", new { SysID = "404" }, true);
            Assert.Equal("生单失败", (string)reply["Msg"]);
            Assert.Equal("未找到对应完工入库数据", (string)reply["Content"]);
        }

        [Fact]
        public void J18_CompletionDeletionKeepsErpBillsUnlessItDeletesTheRecord()
        {
            // WO-J18 gets two completion records pointing at ERP bills 81 and 82. Only 81 has a
            // Bill_SelfMadeIndex row.
            _server.Account(@"CREATE TABLE Bill_SelfMadeReceiveBill (BillNumberId INT); CREATE TABLE Bill_SelfMadeReceiveBill_Product (BillNumberId INT); CREATE TABLE Bill_SelfMadeIndex (BillNumberId INT);
                              INSERT INTO Bill_SelfMadeIndex VALUES (81);
                              INSERT INTO Aps_Bill_ErpGenerateCompletionBill (BillID, ErpBillID, BillStatus, Deleted) VALUES ('WO-J18', 81, 1, 0), ('WO-J18', 82, 1, 0);");
            // SysID is not inserted by the seed, so it is read back from the table by ErpBillID.
            long SysID(int erpBillID) => _server.AccountScalar<long>("SELECT SysID FROM Aps_Bill_ErpGenerateCompletionBill WHERE ErpBillID=@erpBillID", new { erpBillID });
            // The WorkBillID does not match record 81's BillID, so the call replies ERROR and ERP
            // bill 81 must still exist afterwards.
            JObject otherWorkOrder = _server.Call("WebSystem.WebDeletedCompletion", new { WorkBillID = "WO-J18-other", SysID = SysID(81).ToString() }, true);
            Assert.Equal("ERROR", (string)otherWorkOrder["Code"]);
            Assert.Equal(1L, _server.AccountScalar<long>("SELECT COUNT(*) FROM Bill_SelfMadeIndex WHERE BillNumberId=81"));
            _server.Account("UPDATE Aps_Sys_ConfigData SET ConfigValue='true' WHERE ConfigKey='DeleteBillLinkageDeleteGenerateErpBill'");
            JObject erpBillGone = _server.Call("WebSystem.WebDeletedCompletion", new { WorkBillID = "WO-J18", SysID = SysID(82).ToString() }, true);
            // The config is reset before the assertions run, so a failing assertion cannot leave
            // the linkage setting on for later tests.
            _server.Account("UPDATE Aps_Sys_ConfigData SET ConfigValue='false' WHERE ConfigKey='DeleteBillLinkageDeleteGenerateErpBill'");
            // With linkage on, deleting record 82, whose ERP bill has no Bill_SelfMadeIndex row,
            // replies ERROR with the deletion-failure message.
            Assert.Equal("ERROR", (string)erpBillGone["Code"]);
            Assert.Equal("删除失败", (string)erpBillGone["Msg"]);
        }

        [Fact]
        public void J19_MaterialBillTypesAndStocks()
        {
            // K-J19 hangs under parent '00000'. K-ROOT is a parent node with one child, and it is
            // expected to be absent from the stock list.
            _server.Account("INSERT INTO Aps_Bas_Stock (KTypeID, StockName, ParID, Deleted, IsStop, SonCount, SonNum) VALUES ('K-J19', 'Main store', '00000', 0, 0, 0, 0), ('K-ROOT', 'All', 'root', 0, 0, 1, 1)");
            JToken types = _server.Call("WebSystem.WebBillTypeList", new { }, true)["Content"]["billdt"];
            // OrderBy makes the check independent of reply order while still requiring exactly
            // these two bill types.
            Assert.Equal(new[] { "MaterialBackBill", "MaterialBill" }, types.Select(type => (string)type["BillType"]).OrderBy(type => type));
            JToken stocks = _server.Call("WebSystem.WebStockNameList", new { }, true)["Content"]["billdt"];
            Assert.Equal("Main store", (string)stocks.Single()["StockName"]);
        }
    }
}
