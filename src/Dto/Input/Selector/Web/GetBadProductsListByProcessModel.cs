namespace TelriDor.MiniAppService.Dto.Input.Selector.Web
{
    /// <summary>
    /// 按工序查询不良品列表
    /// </summary>
    public class GetBadProductsListByProcessModel : PubReqDataModel
    {
        /// <summary>
        /// 工序ID
        /// </summary>
        public string ProcessID { get; set; }
    }
}
