/*
 * Carries a list of task bill id strings for one batch report-work scope query, with the inherited
 * PublicParam fields.
 */
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    public class GetBatchTaskBillReportWorkScopeReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 任务单列表
        /// </summary>
        public List<string> taskbillids { get; set; }
    }
}
