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
    }
}
