/*
 * Filters a paged defect detail list by bill, product and process codes, process ids, worker, and
 * begin/end string pairs for report start, report end and entry time.
 */
using System.Collections.Generic;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 次品明细
    /// </summary>
    public class WebDefectDetailList : PubReqDataModel
    {

        public string WorkBillCode { get; set; }
        public string PtypeCode { get; set; }
        public string PtypeName { get; set; }
        public string Standard { get; set; }
        public string ProcessCode { get; set; }
        /// <summary>
        /// ProcessID is a list while ProcessCode is a single string, so one request can name
        /// several processes by id but only one by code.
        /// </summary>
        public List<string> ProcessID { get; set; }
        public string ProductionUserID { get; set; }
        public string ReportWorkBeginTimeBegin { get; set; }
        public string ReportWorkBeginTimeEnd { get; set; }
        public string ReportWorkEndTimeBegin { get; set; }
        public string ReportWorkEndTimeEnd { get; set; }
        public string ReportWorkCreateTimeBegin { get; set; }
        public string ReportWorkCreateTimeEnd { get; set; }
        /// <summary>
        /// DimSumVal is free text, and nothing in this class limits its values.
        /// </summary>
        public string DimSumVal { get; set; }
        /// <summary>
        /// Page and PageSize default to 0 unless the caller sets them.
        /// </summary>
        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}
