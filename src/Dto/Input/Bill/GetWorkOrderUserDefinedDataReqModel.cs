/*
 * Carries one work order id, in billid, for fetching that order's user-defined data.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    public class GetWorkOrderUserDefinedDataReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 工单Id
        /// </summary>
        public string billid { get; set; }
    }
}
