namespace TelriDor.MiniAppService.Dto.Output.Selector
{
    /// <summary>
    /// 获取加工路线列表
    /// </summary>
    public class GetProcessRoutingListResModel
    {
		/// <summary>
		/// 加工路线表内码
		/// </summary>
		public string routingid { get; set; }
		/// <summary>
		/// 编码
		/// </summary>
		public string routingcode { get; set; }
		/// <summary>
		/// 名称
		/// </summary>
		public string routingname { get; set; }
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
		/// <summary>
		/// 加工路线明细
		/// </summary>
		public string processdetail { get; set; } = "";

	}
}
