using System.Collections.Generic;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebSalarySumListModel: PubReqDataModel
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
        /// The list of production user ids to include.
        /// </summary>
        public List<string> ProductionUserID { get; set; }
       
        /// <summary>
        /// Paging ints are zero when left out.
        /// </summary>
        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}
