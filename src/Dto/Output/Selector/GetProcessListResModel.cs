namespace TelriDor.MiniAppService.Dto.Output.Selector
{
    /// <summary>
    /// 获取工序列表
    /// </summary>
    public class GetProcessListResModel
    {
		/// <summary>
		/// 工序内码
		/// </summary>
		public string processid { get; set; }
		/// <summary>
		/// 编码
		/// </summary>
		public string processcode { get; set; }
		/// <summary>
		/// 类别名称
		/// </summary>
		public string processname { get; set; }
		/// <summary>
		/// 是否启用不合格项目
		/// </summary>
		public string hasdefects { get; set; }
		/// <summary>
		/// 报工收尾标志
		/// </summary>
		public string reportworkscope { get; set; }
		/// <summary>
		/// 报工加工系数
		/// </summary>
		public string reportworkqtyratio { get; set; }
		/// <summary>
		/// 生产周期
		/// </summary>
		public string productioncycle { get; set; }
		/// <summary>
		/// 计划工时
		/// </summary>
		public string planmanhour { get; set; }
		/// <summary>
		/// 工价计算方式
		/// </summary>
		public string wagepricingway { get; set; }
		/// <summary>
		/// 时工价
		/// </summary>
		public string wagebyhourly { get; set; }
		/// <summary>
		/// 单位工价
		/// </summary>
		public string wagebybaseunit { get; set; }
		/// <summary>
		/// 工序声明
		/// </summary>
		public string announcements { get; set; }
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
