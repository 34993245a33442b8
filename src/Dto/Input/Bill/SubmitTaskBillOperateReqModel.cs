namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Linq.Expressions;

    /// <summary>
    /// Changes a task bill's priority and state in one request; either operation may be NoAction to
    /// leave that side unchanged.
    /// </summary>
    public class SubmitTaskBillOperateReqModel : PublicParam
    {
        /// <summary>
        /// 任务ID
        /// </summary>
        public string taskbillid { set; get; }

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
