/*
 * Carries the string id of one material bill to delete, plus the inherited PublicParam fields.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    public class DeleteMaterialBillReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 领退料单Id
        /// </summary>
        public string billid { get; set; }
    }
}
