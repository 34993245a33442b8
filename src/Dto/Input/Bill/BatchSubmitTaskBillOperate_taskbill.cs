namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    /// <summary>
    /// One row of a batch task bill operation. It pairs a task bill Id with the priority and state
    /// to apply to it. All three are strings, so any numeric or enum meaning is parsed by the
    /// consumer and nothing here checks the values.
    /// </summary>
    public class BatchSubmitTaskBillOperate_taskbill
    {
        /// <summary>
        /// 任务单Id
        /// </summary>
        public string taskbillid { get; set; }
        /// <summary>
        /// 批量操作优先级
        /// </summary>
        public string billpriorityoperate { get; set; }
        /// <summary>
        /// 批量操作状态
        /// </summary>
        public string billstateoperate { get; set; }
    }
}
