/*
 * Asks for one report bill by its ReportID string.
 */
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 获取报工单详情
    /// </summary>
    public class WebGetReportBillInfo : PubReqDataModel
    {

        public string ReportID { get; set; }
        /// <summary>
        /// Defaults to the empty string rather than null, so an omitted value reads as "".
        /// </summary>
        public string FirstOrLastIdType { get; set; } = "";
    }
}
