using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Grasp
{
    /// <summary>
    /// 基础资料输出模型
    /// </summary>
    public class GetBOMBodyResModel
    {
        /// <summary>
        /// 单据物料
        /// </summary>
        public List<GetBOMBody_basedata> basedatalist { get; set; }
    }
}
