namespace TelriDor.MiniAppService.Dto
{
    /// <summary>
    /// 状态常量
    /// </summary>
    public static class StateConstraint
    {
        public const string Yes = "1";

        public const string No = "0";

        /// <summary>
        /// 任务单状态：0 未开始，1 执行中，9 已完成
        /// </summary>
        public static class TaskBillState
        {
            public const string Finished = "9";
        }

        /// <summary>
        /// 批量处理结果码
        /// </summary>
        public static class ResultCode
        {
            public const string SUCCESS = "SUCCESS";

            public const string ERROR = "ERROR";
        }
    }
}
