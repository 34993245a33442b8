/*
 * Holds the filters of a paged report bill list request on top of PubReqDataModel: codes and id
 * lists, min/max quantity ranges, audit and pricing lists, and a begin/end string pair for each
 * date.
 */
using System.Collections.Generic;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class GetReportBillListModel : PubReqDataModel
    {
        public string WorkBillCode { get; set; }
        public List<string> ProcessIds { get; set; }
        public List<string> PtypeIds { get; set; }
        public string ProduceUserID { get; set; }
        /// <summary>
        /// The quantity bounds are non-nullable ints. An omitted bound therefore reads as 0 and
        /// cannot be told apart from an explicit 0.
        /// </summary>
        public int ReportQtyMin { get; set; }
        public int ReportQtyMax { get; set; }
        public int GoodsQtyMin { get; set; }
        public int GoodsQtyMax { get; set; }
        public int DefectsQtyMin { get; set; }
        public int DefectsQtyMax { get; set; }
        public string TaskState { get; set; }
        public List<string> AuditID { get; set; }
        public List<string> AuditState { get; set; }
        public List<string> PricingWay { get; set; }
        public string CreateUserID { get; set; }
        public string UpdateUserID { get; set; }
        /// <summary>
        /// Each date filter is a pair of strings, and nothing in this class parses or orders them.
        /// </summary>
        public string ReportWorkBeginBeginTime { get; set; }
        public string ReportWorkBeginEndTime { get; set; }
        public string ReportWorkEndBeginTime { get; set; }
        public string ReportWorkEndEndTime { get; set; }
        public string AuditTimeBeginTime { get; set; }
        public string AuditTimeEndTime { get; set; }
        public string CreateTimeBeginTime { get; set; }
        public string CreateTimeEndTime { get; set; }
        public string UpdateTimeBeginTime { get; set; }
        public string UpdateTimeEndTime { get; set; }
        /// <summary>
        /// Page and PageSize have no defaults, so both read 0 unless the caller sets them.
        /// </summary>
        public int Page { get; set; }
        public int PageSize { get; set; }

    }
}
