namespace TelriDor.MiniAppService.Dto.Output.Selector
{
    /// <summary>
    /// 获取不合格项目列表
    /// </summary>
    public class GetDefectsListResModel
    {
        /// <summary>
        /// 不合格项目内码
        /// </summary>
        public string defectsid { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string defectscode { get; set; }
        /// <summary>
        /// 类别名称
        /// </summary>
        public string defectsname { get; set; }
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
