namespace TelriDor.MiniAppService.Dto.Input.Selector.Web
{/// <summary>
 /// 获取序号分配方案
 /// </summary>
    public class WebGetRowIndexDataModel:PubReqDataModel
    {
        /// <summary>
        /// 获取序号数据模式
        /// </summary>
        public string DataTableType { get; set; }
    }
}
