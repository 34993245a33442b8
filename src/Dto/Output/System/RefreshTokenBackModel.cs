namespace TelriDor.MiniAppService.Dto.Output.System
{
    /// <summary>
    /// Token and login key default to empty so the reply never carries null for them.
    /// </summary>
    public class RefreshTokenBackModel
    {
        /// <summary>
        /// 公司注册状态
        /// </summary>
        public string LoginRegStatus { get; set; }
        /// <summary>
        /// token值
        /// </summary>
        public string TokenKey { get; set; } = string.Empty;
        /// <summary>
        /// 登录key
        /// </summary>
		public string LoginKey { get; set; } = string.Empty;
		/// <summary>
		/// 判断新老令牌
		/// </summary>
		public string RefreshCode { get; set; }
		/// <summary>
		/// 公司维护号版本
		/// </summary>
		public string WLTVersion { get; set; }
		/// <summary>
		/// 公司维护号日期
		/// </summary>
		public string WLTDate { get; set; }
	}
}
