/*
 * Filters a paged query of process completion output by product ids, name and code, bill code and
 * state, process and worker ids, and begin/end string pairs for report start, report end and entry
 * time.
 */
using System.Collections.Generic;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 工序完工产量查询
    /// </summary>
    public class WebProductionQtyListModel : PubReqDataModel
    {
        public List<string> PtypeIds { get; set; }
        public string PtypeName { get; set; }
        public string PtypeCode { get; set; }
        public string WorkBillCode { get; set; }
        public string WorkBillState { get; set; }
        /// <summary>
        /// The id filters are lists, so several processes or workers can be named at once. They
        /// stay null when omitted.
        /// </summary>
        public List<string> ProcessIds { get; set; }
        public string ReportWorkBeginTimeBegin { get; set; }
        public string ReportWorkBeginTimeEnd { get; set; }
        public string ReportWorkEndTimeBegin { get; set; }
        public string ReportWorkEndTimeEnd { get; set; }
        public List<string> ProductionUserID { get; set; }
        public string ReportWorkCreateTimeBegin { get; set; }
        public string ReportWorkCreateTimeEnd { get; set; }
        /// <summary>
        /// DimSumVal is a free string, and nothing in this class limits its values.
        /// </summary>
        public string DimSumVal { get; set; }
        /// <summary>
        /// Page and PageSize read 0 unless the caller sets them.
        /// </summary>
        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}
