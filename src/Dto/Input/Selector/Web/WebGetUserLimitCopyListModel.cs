namespace TelriDor.MiniAppService.Dto.Input.Selector.Web
{
    /// <summary>
    /// 查询流程卡权限复制列表
    /// </summary>
    public class WebGetUserLimitCopyListModel:PubReqDataModel
    {
        /// <summary>
        ///被复制权限用户的赣鄱云ID
        /// </summary>
        public string CopyLimitUserID { get; set; }
    }
}
