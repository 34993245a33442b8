namespace TelriDor.MiniAppService.Dto.Input.Selector.Web
{
    /// <summary>
    /// 获取账套列表
    /// </summary>
    public class WebGetZTListReqModel
    {
        /// <summary>
        /// 公司
        /// </summary>
        public string Company { get; set; }
    }
}
