using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Report
{
    /// <summary>
    /// Schedule per process: planned, good and defective quantities plus the count of task tickets.
    /// </summary>
    public class GetProcessScheduleReportResModel
    {
        /// <summary>
        /// 工序排程
        /// </summary>
        public List<GetProcessScheduleReport_processschedule> processschedulelist { get; set; }


    }
    /// <summary>
    /// All quantities are text without defaults; an unset value serialises as null.
    /// </summary>
    public class GetProcessScheduleReport_processschedule
    {

        /// <summary>
        /// 工序内码
        /// </summary>
        public string processid { get; set; }
        /// <summary>
        /// 工序编码
        /// </summary>
        public string processcode { get; set; }
        /// <summary>
        /// 工序名称
        /// </summary>
        public string processname { get; set; }
        /// <summary>
        /// 计划数量
        /// </summary>
        public string sumplanbaseqty { get; set; }
        /// <summary>
        /// 合格数量
        /// </summary>
        public string sumgoodbaseqty { get; set; }
        /// <summary>
        /// 不合格数量
        /// </summary>
        public string sumdefectsbaseqty { get; set; }
        /// <summary>
        /// 工票数量
        /// </summary>
        public string sumtaskbillcount { get; set; }

    }

}
