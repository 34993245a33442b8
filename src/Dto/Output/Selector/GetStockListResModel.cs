namespace TelriDor.MiniAppService.Dto.Output.Selector
{
    /// <summary>
    /// 获取仓库列表
    /// </summary>
    public class GetStockListResModel
    {
		/// <summary>
		/// 仓库内码
		/// </summary>
		public string ktypeid { get; set; }
		/// <summary>
		/// 定义的ERP仓库内码
		/// </summary>
		public string erpkid { get; set; }
		/// <summary>
		/// 仓库类型
		/// </summary>
		public string typeid { get; set; }
		/// <summary>
		/// 序列号
		/// </summary>
		public string sonnum { get; set; }
        /// <summary>
        /// 仓库编码
        /// </summary>
        public string ktypecode { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string ktypename { get; set; }
        /// <summary>
        /// 资料名称
        /// </summary>
        public string name { get; set; }
		/// <summary>
		/// 拼音助记码
		/// </summary>
		public string namepy { get; set; }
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
