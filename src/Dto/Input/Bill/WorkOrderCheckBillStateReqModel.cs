/*
 * Request that names a work order bill by billid for a state check, together with the common
 * PublicParam fields.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Linq.Expressions;

    public class WorkOrderCheckBillStateReqModel : PublicParam
    {
        /// <summary>
        /// 单据ID
        /// </summary>
        public string billid { set; get; }
    }
}
