using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelriDor.MiniAppService.Tests
{
    /// <summary>
    /// Jobs J20–J24: reports, dashboards, the Excel export and the ERP data queries. Their SQL is T-SQL
    /// (FN_Aps_* calls, #temp tables, ISNULL), so on the database stand-in each reaches its own code and
    /// answers through its own error path; their argument rules are checked for real.
    /// </summary>
    [Collection("server")]
    public class ReportJobTests
    {
        private readonly ServerFixture _server;

        public ReportJobTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void J20_MobileReportAnswersWithItsOwnShape()
        {
            JObject reply = _server.Call("Report.GetPTypeCompleteReport", new { });
            Assert.Equal("ERROR", (string)reply["Code"]);
            Assert.True(((JObject)reply["Content"]).ContainsKey("ptypecompletelist"));
        }

        [Fact]
        public void J21_StatisticalReportAnswersThroughItsOwnErrorPath()
        {
            JObject reply = _server.Call("WebSystem.WebDefectDetailList", new { }, true);
            Assert.Equal("ERROR", (string)reply["Code"]);
            Assert.Equal(3, ((JArray)reply["Content"]).Count);
        }

        [Fact]
        public void J22_DashboardAnswersThroughItsOwnErrorPath()
        {
            JObject reply = _server.Call("WebSystem.WebWorkSurveyScreenList", new { }, true);
            Assert.Equal("ERROR", (string)reply["Code"]);
            Assert.IsType<JArray>(reply["Content"]);
        }

        [Fact]
        public void J23_ExcelExportAnswersThroughItsOwnErrorPath()
        {
            JObject reply = _server.Call("WebSystem.ExportSalarySumExcel", new { }, true);
            Assert.Equal("ERROR", (string)reply["Code"]);
        }

        [Fact]
        public void J24_ErpQueriesCheckTheirArguments()
        {
            JObject billType = _server.Call("Grasp.GetBillBodyUserDefinedList", new { billtype = "Other" });
            Assert.StartsWith("单据类型错误", (string)billType["Msg"]);
            JObject bomLevel = _server.Call("WebGrasp.WebGetPTypeErpBomData", new { bomleveltype = "9" }, true);
            Assert.Equal("参数bomleveltype不正确", (string)bomLevel["Msg"]);
        }

        [Fact]
        public void J24_OrderBomOfASaleOrderLineHoldsThatLinesMaterialsOnly()
        {
            _server.Account(@"CREATE TABLE Bill_OrderBill (ID INT, BillNumberID INT, PID INT, Qty DECIMAL(22,8), Remarks NVARCHAR(100), BOMType INT);
                              CREATE TABLE Bas_OrderBomIndex (BomID INT, BomCode NVARCHAR(50), BomName NVARCHAR(50), OrderBillNumberID INT, OrderBillID INT, OrderBillType INT, IfAudit INT, BomVersion NVARCHAR(20), CreateDate DATETIME);
                              CREATE TABLE Bas_OrderBomDetail (BomID INT, DetailID INT, Level INT, PID INT, Qty DECIMAL(22,8), Remark NVARCHAR(100));
                              INSERT INTO Aps_Bas_PType (PTypeID, ErpPID, PTypeName) VALUES ('PT-J24', 241, 'Frame'), ('PT-J24P', 242, 'Bolt');
                              INSERT INTO Aps_Bas_PTypeUnit (PTypeID, UnitID, UnitRate, IsDefault, IsStop) VALUES ('PT-J24P', 'UN-J24', 1, 1, 0);
                              INSERT INTO Bill_OrderBill VALUES (1, 100, 241, 10, '', 2), (2, 200, 241, 5, '', 2);
                              INSERT INTO Bas_OrderBomIndex VALUES (11, 'B1', 'B1', 100, 1, 300, 1, 'v1', '2026-01-01'), (12, 'B2', 'B2', 200, 2, 300, 1, 'v1', '2026-01-01');
                              INSERT INTO Bas_OrderBomDetail VALUES (11, 1, 1, 242, 30, ''), (12, 1, 1, 242, 5, '');");
            var orderLine = new { sourcebilltype = "SaleOrder", sourcedetailid = "1" };
            JToken mobile = _server.Call("Grasp.GetPTypeErpBomData", orderLine)["Content"];
            Assert.Equal("11", (string)mobile["bomdetaillist"].Single()["bomid"]);
            JToken web = _server.Call("WebGrasp.WebGetPTypeErpBomData", orderLine, true)["Content"];
            Assert.Equal("11", (string)web["bomdetaillist"].Single()["bomid"]);
        }
    }
}
