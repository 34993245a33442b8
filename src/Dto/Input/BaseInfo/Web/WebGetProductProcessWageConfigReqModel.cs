/*
 * Carries the same product and process id pair as GetProductProcessWageConfigReqModel, but derives
 * from PubReqDataModel instead of PublicParam.
 */
namespace TelriDor.MiniAppService.Dto.Input.BaseInfo.Web
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Linq.Expressions;

    public class WebGetProductProcessWageConfigReqModel : PubReqDataModel
    {
        /// <summary>
        /// 产品ID
        /// </summary>
        public string ptypeid { get; set; }

        /// <summary>
        /// 工序ID
        /// </summary>
        public string processid { get; set; }
    }
}
