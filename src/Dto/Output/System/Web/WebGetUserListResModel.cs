namespace TelriDor.MiniAppService.Dto.Output.System.Web
{
    /// <summary>
    /// 获取用户
    /// </summary>
    public class WebGetUserListResModel
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserID { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 人员ID
        /// </summary>
        public string OperatorID { get; set; }
        /// <summary>
        /// 人员工号
        /// </summary>
        public string OperatorName { get; set; }
        /// <summary>
        /// 是否虚拟账户
        /// </summary>
        public bool VirtualUser { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Comment { get; set; }
        /// <summary>
        /// 手机号
        /// </summary>
        public string Mobile { get; set; }
    }
}
