/*
 * Request that names the work order bill to delete by billid, together with the common PublicParam
 * fields.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Linq.Expressions;

    public class SubmitWorkOrderDeleteReqModel : PublicParam
    {
        /// <summary>
        /// 单据ID
        /// </summary>
        public string billid { set; get; }
    }
}
