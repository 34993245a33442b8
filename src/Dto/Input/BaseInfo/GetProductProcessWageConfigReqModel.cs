/*
 * Request that pairs one product id with one process id to look up their wage configuration, with
 * the common PublicParam fields.
 */
namespace TelriDor.MiniAppService.Dto.Input.BaseInfo
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Linq.Expressions;

    public class GetProductProcessWageConfigReqModel : PublicParam
    {
        /// <summary>
        /// 产品ID
        /// </summary>
        public string ptypeid { set; get; }

        /// <summary>
        /// 工序ID
        /// </summary>
        public string processid { set; get; }
    }
}
