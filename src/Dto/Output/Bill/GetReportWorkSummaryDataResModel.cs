/*
 * Carries report-work totals in one SummaryData object; the outer property is null until assigned.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetReportWorkSummaryDataResModel
    {
        public SummaryData summarydata { get; set; }
        public GetReportWorkSummaryDataResModel()
        {

        }
    }
    /// <summary>
    /// Every figure, counts and ratios included, is a string, and this class computes nothing, so
    /// how totals relate to their parts depends on whoever fills it, and values must be parsed
    /// before any arithmetic.
    /// </summary>
    public class SummaryData
    {
        public string wagestotal { get; set; }

        public string auditedbillcount { get; set; }

        public string unauditedbillcount { get; set; }

        public string allbillcount { get; set; }

        public string goodbaseqty { get; set; }

        public string defectsbaseqty { get; set; }

        public string allbaseqty { get; set; }

        public string goodratio { get; set; }

        public string defectsratio { get; set; }

    }
}
