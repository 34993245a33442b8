namespace TelriDor.MiniAppService.Dto.Output.Selector
{
    /// <summary>
    /// 获取BOM列表
    /// </summary>
    public class GetBOMListResModel
    {
        /// <summary>
        /// 物料BOM内码
        /// </summary>
        public string bomid { get; set; }
        /// <summary>
        /// ERP物料内码
        /// </summary>
        public string ptypeid { get; set; }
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
