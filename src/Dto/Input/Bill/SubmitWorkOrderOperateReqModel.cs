namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Linq.Expressions;

    /// <summary>
    /// Same shape as the task bill operate request, but keyed by work order billid.
    /// </summary>
    public class SubmitWorkOrderOperateReqModel : PublicParam
    {
        /// <summary>
        /// 单据ID
        /// </summary>
        public string billid { set; get; }

        /// <summary>
        /// 优先级操作 NoAction 无动作；Urgent 加急；Stop 停工
        /// </summary>
        public string billpriorityoperate { set; get; }

        /// <summary>
        /// 单据状态操作:NoAction 无动作;Auditing:提交审核;Clean:清除;Confirm:审核确认;Recall：反审核;
        /// </summary>
        public string billstateoperate { set; get; }
    }
}
