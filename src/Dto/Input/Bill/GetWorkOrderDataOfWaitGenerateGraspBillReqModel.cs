/*
 * Carries one work order id, in billid, for the data awaiting Grasp bill generation.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    public class GetWorkOrderDataOfWaitGenerateGraspBillReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 工单Id
        /// </summary>
        public string billid { get; set; }
    }
}
