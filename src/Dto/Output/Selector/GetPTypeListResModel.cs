namespace TelriDor.MiniAppService.Dto.Output.Selector
{
    /// <summary>
    /// 获取物料列表
    /// </summary>
    public class GetPTypeListResModel
    {
		/// <summary>
		/// 物料内码
		/// </summary>
		public string ptypeid { get; set; }
		/// <summary>
		/// ERP物料内码
		/// </summary>
		public string erppid { get; set; }
		/// <summary>
		/// 物料类别与级次
		/// </summary>
		public string typeid { get; set; }
		/// <summary>
		/// 序列号
		/// </summary>
		public string sonnum { get; set; }
		/// <summary>
		/// 物料编码
		/// </summary>
		public string ptypecode { get; set; }
		/// <summary>
		/// 物料名称
		/// </summary>
		public string ptypename { get; set; }
        /// <summary>
        /// 资料名称
        /// </summary>
        public string name { get; set; }
		/// <summary>
		/// 拼音助记码
		/// </summary>
		public string namepy { get; set; }
		/// <summary>
		/// 规格
		/// </summary>
		public string standard { get; set; }
		/// <summary>
		/// 型号
		/// </summary>
		public string type { get; set; }
		/// <summary>
		/// 批准文号
		/// </summary>
		public string area { get; set; }
		/// <summary>
		/// 计价方式
		/// </summary>
		public string costmode { get; set; }
        /// <summary>
        /// 使用批次
        /// </summary>
        public string usebatch { get; set; }
        /// <summary>
        /// 使用序列号
        /// </summary>
        public string useserial { get; set; }
        /// <summary>
        /// 严格使用序列号
        /// </summary>
        public string strictserial { get; set; }
        /// <summary>
        /// 使用保质期天数
        /// </summary>
        public string useLifeday { get; set; }
        /// <summary>
        /// 使用保质期月数
        /// </summary>
        public string useLifemonth { get; set; }
		/// <summary>
		/// 保质期(天)
		/// </summary>
		public string validdays { get; set; }
		/// <summary>
		/// 有图片
		/// </summary>
		public string hasimage { get; set; }
		/// <summary>
		/// 缩略图地址
		/// </summary>
		public string imgsmallurl { get; set; }
        /// <summary>
        /// 是否采购
        /// </summary>
        public string isoutbuy { get; set; }
        /// <summary>
        /// 是否自制
        /// </summary>
        public string isselfmade { get; set; }
        /// <summary>
        /// 是否委外加工
        /// </summary>
        public string issubcontract { get; set; }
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
		/// 物料BOM内码
		/// </summary>
		public string bomid { get; set; }
		/// <summary>
		/// 物料条码类型
		/// </summary>
		public string itemtypeid { get; set; }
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
        /// 参考计量单位
        /// </summary>
        public string unitidbybarcode { get; set; }
        /// <summary>
        /// 反射出条码信息
        /// </summary>
        public string barcodebybarcode { get; set; }
        /// <summary>
        /// 简要参考单位名称
        /// </summary>
        public string unitnamebybarcode { get; set; }
    }
}
