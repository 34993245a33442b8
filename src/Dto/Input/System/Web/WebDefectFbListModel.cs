/*
 * Requests the paged defect distribution, filtered only by three begin/end string windows: report
 * start, report end and entry time.
 */
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 次品分布
    /// </summary>
    public class WebDefectFbListModel : PubReqDataModel
    {

        public string ReportWorkBeginTimeBegin { get; set; }
        public string ReportWorkBeginTimeEnd { get; set; }
        public string ReportWorkEndTimeBegin { get; set; }
        public string ReportWorkEndTimeEnd { get; set; }
        public string ReportWorkCreateTimeBegin { get; set; }
        public string ReportWorkCreateTimeEnd { get; set; }
        /// <summary>
        /// Page and PageSize have no defaults and read 0 when omitted.
        /// </summary>
        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}
