/*
 * Request that names a single routing document by routingid, together with the common fields
 * inherited from PublicParam.
 */
namespace TelriDor.MiniAppService.Dto.Input.BaseInfo
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Linq.Expressions;

    public class GetProcessRoutingBodyReqModel : PublicParam
    {
        /// <summary>
        /// 工艺路线单据id
        /// </summary>
        public string routingid { set; get; }
    }
}
