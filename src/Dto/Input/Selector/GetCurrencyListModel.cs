namespace TelriDor.MiniAppService.Dto.Input.Selector
{
    /// <summary>
    /// 获取币种列表数据请求
    /// </summary>
    public class GetCurrencyListModel: PubReqDataModel
    {
        /// <summary>
        /// 查询类型 1显示有效数据0全部
        /// </summary>
        public string CID { get; set; }
    }
}
