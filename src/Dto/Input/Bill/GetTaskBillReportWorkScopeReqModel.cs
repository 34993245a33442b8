/*
 * Pairs a task bill id with one report-work user login id, both plain strings, for a report-work
 * scope query.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    public class GetTaskBillReportWorkScopeReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 任务单表主键id
        /// </summary>
        public string taskbillid { get; set; }
        /// <summary>
        /// 报工用户登录id
        /// </summary>
        public string reportworkuserid { get; set; }
    }
}
