using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Selector
{
    /// <summary>
    /// 基础资料类型列表
    /// </summary>
    public class BaseDataListModel<T>
    {
        /// <summary>
        /// 基础资料类型列表
        /// </summary>
        public List<T> basedatalist { get; set; }
    }
}
