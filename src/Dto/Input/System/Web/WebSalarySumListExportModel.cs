/*
 * Requests an export of the salary summary. It carries the same date windows, DimSumVal, worker
 * ids and paging as WebSalarySumListModel, plus the ordered list of table columns to write.
 */
using System.Collections.Generic;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebSalarySumListExportModel : PubReqDataModel
    {

        /// <summary>
        /// 投入日期开始时间
        /// </summary>
        public string ReportWorkBeginTimeBegin { get; set; }

        /// <summary>
        /// 投入日期结束时间
        /// </summary>
        public string ReportWorkBeginTimeEnd { get; set; }

        /// <summary>
        /// 完工日期开始时间
        /// </summary>
        public string ReportWorkEndTimeBegin { get; set; }

        /// <summary>
        /// 完工日期结束时间
        /// </summary>
        public string ReportWorkEndTimeEnd { get; set; }
        /// <summary>
        /// 录入日期开始时间
        /// </summary>
        public string ReportWorkCreateTimeBegin { get; set; }
        /// <summary>
        /// 录入日期结束时间
        /// </summary>
        public string ReportWorkCreateTimeEnd { get; set; }

        /// <summary>
        /// 核准日期开始时间
        /// </summary>
        public string AuditTimeBegin { get; set; }
        /// <summary>
        /// 核准日期结束时间
        /// </summary>
        public string AuditTimeEnd { get; set; }
        /// <summary>
        /// 汇总维度
        /// </summary>
        public string DimSumVal { get; set; }

        /// <summary>
        /// A list of worker ids that stays null when omitted.
        /// </summary>
        public List<string> ProductionUserID { get; set; }

        /// <summary>
        /// Page and PageSize have no defaults and read 0 when omitted.
        /// </summary>
        public int Page { get; set; }
        public int PageSize { get; set; }
        /// <summary>
        /// Each entry pairs a ColumnName with a Property string, and the list keeps the order the
        /// caller gives.
        /// </summary>
        public List<WebSalarySumListExportModel_TableColumns> TableColumns { get; set; }

    }
    /// <summary>
    /// One export column, given as a ColumnName and the Property string it goes with.
    /// </summary>
    public class WebSalarySumListExportModel_TableColumns
    {
        public string ColumnName { get; set; }
        public string Property { get; set; }
    }
}
