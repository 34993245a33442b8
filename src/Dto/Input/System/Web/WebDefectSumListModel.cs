/*
 * Filters a paged defect summary by bill, product, standard and process text, lists of process,
 * defect and worker ids, and begin/end string pairs for report start, report end and entry time.
 */
using System.Collections.Generic;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 次品统计表
    /// </summary>
    public class WebDefectSumListModel : PubReqDataModel
    {



        public string WorkBillCode { get; set; }
        public string PtypeCode { get; set; }
        public string PtypeName { get; set; }
        public string Standard { get; set; }
        public string ProcessCode { get; set; }
        public string ProcessName { get; set; }
        /// <summary>
        /// These three filters are lists, so a request can name several processes, defects or
        /// workers at once. They stay null when omitted.
        /// </summary>
        public List<string> ProcessIds { get; set; }
        public List<string> DefectIds { get; set; }
        public List<string> ProductionUserID { get; set; }
        public string ReportWorkBeginTimeBegin { get; set; }
        public string ReportWorkBeginTimeEnd { get; set; }
        public string ReportWorkEndTimeBegin { get; set; }
        public string ReportWorkEndTimeEnd { get; set; }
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
