/*
 * Carries the single string id of a material bill whose data is requested.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    public class GetMaterialBillDataReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 领退料单Id
        /// </summary>
        public string billid { get; set; }
    }
}
