namespace TelriDor.MiniAppService.Dto.Output.Selector
{
    /// <summary>
    /// 获取车间列表
    /// </summary>
    public class GetWorkShopListResModel
    {
		/// <summary>
		/// 车间内码
		/// </summary>
		public string workshopid { get; set; }
		/// <summary>
		/// ERP车间内码
		/// </summary>
		public string erpwid { get; set; }
		/// <summary>
		/// 车间类型
		/// </summary>
		public string typeid { get; set; }
		/// <summary>
		/// 序列号
		/// </summary>
		public string sonnum { get; set; }
		/// <summary>
		/// 车间编码
		/// </summary>
		public string workshopcode { get; set; }
		/// <summary>
		/// 车间名称
		/// </summary>
		public string workshopname { get; set; }
		/// <summary>
		/// 车间名称
		/// </summary>
		public string name { get; set; }
		/// <summary>
		/// 拼音助记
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
		/// 当前创建时间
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
