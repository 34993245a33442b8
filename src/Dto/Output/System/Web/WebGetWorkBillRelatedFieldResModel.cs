namespace TelriDor.MiniAppService.Dto.Output.System.Web
{
    /// <summary>
    /// 工单关联字段
    /// </summary>
    public class WebGetWorkBillRelatedFieldResModel
    {
        /// <summary>
        /// 用户定义Id
        /// </summary>
        public string userdefinedid { get; set; }
        /// <summary>
        /// 自定义值
        /// </summary>
        public string userdefinedvalue { get; set; }
    }
}
