namespace TelriDor.MiniAppService.Dto.Output.Selector
{
    /// <summary>
    /// 获取币种类型列表
    /// </summary>
    public class GetCurrencyListResModel
    {
		/// <summary>
		/// 币种内码
		/// </summary>
		public string CID { get; set; }
		/// <summary>
		/// 币种编码
		/// </summary>
		public string UserCode { get; set; }
		/// <summary>
		/// 币种名称
		/// </summary>
		public string FullName { get; set; }
		/// <summary>
		/// 拼音助记码
		/// </summary>
		public string PyCode { get; set; }
		/// <summary>
		/// 记账币种
		/// </summary>
		public string HomeCurrency { get; set; }
		/// <summary>
		/// 汇率
		/// </summary>
		public string Rate { get; set; }
		/// <summary>
		/// 汇率基础
		/// </summary>
		public string BasisType { get; set; }
		/// <summary>
		/// 汇率基础名称
		/// </summary>
		public string BasisTypeName { get; set; }
        /// <summary>
        /// 停用
        /// </summary>
        public string IsStop { get; set; }
		/// <summary>
		/// 备注
		/// </summary>
		public string Comment { get; set; }
	}
}
