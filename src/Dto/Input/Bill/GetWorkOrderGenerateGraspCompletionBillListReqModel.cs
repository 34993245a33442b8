/*
 * Carries one work order id, in billid, for listing its generated Grasp completion bills.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    public class GetWorkOrderGenerateGraspCompletionBillListReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 工单Id
        /// </summary>
        public string billid { get; set; }
    }
}
