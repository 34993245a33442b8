namespace TelriDor.MiniAppService.Dto.Output.Selector
{
    /// <summary>
    /// 获取往来列表
    /// </summary>
    public class GetBTypeListResModel
    {
		/// <summary>
		/// 往来内码
		/// </summary>
		public string btypeid { get; set; }
		/// <summary>
		/// ERP往来内码
		/// </summary>
		public string erpbid { get; set; }
		/// <summary>
		/// 往来类别与级次
		/// </summary>
		public string typeid { get; set; }
		/// <summary>
		/// 序列号
		/// </summary>
		public string sonnum { get; set; }
		/// <summary>
		/// 往来编码
		/// </summary>
		public string btypecode { get; set; }
        /// <summary>
        /// 客户供应商
        /// </summary>
        public string btypename { get; set; }
        /// <summary>
        /// 资料名称
        /// </summary>
        public string name { get; set; }
		/// <summary>
		/// 拼音助记码
		/// </summary>
		public string namepy { get; set; }
		/// <summary>
		/// 地址
		/// </summary>
		public string address { get; set; }
		/// <summary>
		/// 电话
		/// </summary>
		public string tel { get; set; }
		/// <summary>
		/// 联系人
		/// </summary>
		public string person { get; set; }
		/// <summary>
		/// 手机
		/// </summary>
		public string mophone { get; set; }
		/// <summary>
		/// 创建时间
		/// </summary>
		public string createtime { get; set; }
		/// <summary>
		/// 是否停用
		/// </summary>
		public string isstop { get; set; }
		/// <summary>
		/// 备注
		/// </summary>
		public string comment { get; set; }

	}
}
