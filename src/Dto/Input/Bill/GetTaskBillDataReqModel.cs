/*
 * Carries one task bill id, in billid, for fetching that task bill's data.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    public class GetTaskBillDataReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 任务单Id
        /// </summary>
        public string billid { get; set; }
    }
}
