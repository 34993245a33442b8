/*
 * Adds one ProcessId string, spelled with a lower-case d, to PubReqDataModel.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebGetProcessReportWorkScopeModel : PubReqDataModel
    {
        public string ProcessId { get; set; }
    }
}
