/*
 * Request that carries a list of process ids for one batch defect lookup, together with the common
 * fields inherited from PublicParam.
 */
namespace TelriDor.MiniAppService.Dto.Input.BaseInfo
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Collections.Generic;
    using global::System.Linq.Expressions;

    public class GetBatchProcessDefectsListReqModel : PublicParam
    {
        /// <summary>
        /// 指定批量工序ID
        /// </summary>
        public List<string> processids { set; get; }
    }
}
