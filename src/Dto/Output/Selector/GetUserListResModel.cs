namespace TelriDor.MiniAppService.Dto.Output.Selector
{
    /// <summary>
    /// 获取用户列表
    /// </summary>
    public class GetUserListResModel
    {
		/// <summary>
		/// 用户编码
		/// </summary>
		public string loginid { get; set; }
		/// <summary>
		/// 系统类型
		/// </summary>
		public string systype { get; set; }
		/// <summary>
		/// 手机号
		/// </summary>
		public string mobile { get; set; }
        /// <summary>
        /// 登录名
        /// </summary>
        public string username { get; set; }
        /// <summary>
        /// 用户名称
        /// </summary>
        public string realname { get; set; }
		/// <summary>
		/// 用户角色
		/// </summary>
		public string userrole { get; set; }
		/// <summary>
		/// 虚拟账户
		/// </summary>
		public string virtualuser { get; set; }
		/// <summary>
		/// ERP用户ID
		/// </summary>
		public string erp_userid { get; set; }
		/// <summary>
		/// ERP企业ID
		/// </summary>
		public string erp_eid { get; set; }
		/// <summary>
		/// ERP部门ID
		/// </summary>
		public string erp_did { get; set; }
        /// <summary>
        /// ERP车间ID
        /// </summary>
        public string erp_wid { get; set; }
		/// <summary>
		/// ERP仓库ID
		/// </summary>
		public string erp_kid { get; set; }
		/// <summary>
		/// 创建时间
		/// </summary>
		public string createtime { get; set; }
		/// <summary>
		/// 停用
		/// </summary>
		public string isstop { get; set; }
		/// <summary>
		/// 备注
		/// </summary>
		public string comment { get; set; }

	}
}
