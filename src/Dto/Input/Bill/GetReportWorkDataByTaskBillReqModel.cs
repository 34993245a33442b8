namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    /// <summary>
    /// Pages through the work reports tied to one task bill. pagesize and pagenum default to "10"
    /// and "1", so a client that omits them gets the first ten rows, not an unpaged result.
    /// </summary>
    public class GetReportWorkDataByTaskBillReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 任务单id
        /// 根据任务单获取关联的回报单
        /// </summary>
        public string taskbillid { get; set; }
        /// <summary>
        /// 每页显示记录数
        /// </summary>
        public string pagesize { get; set; } = "10";

        /// <summary>
        /// 页数
        /// </summary>
        public string pagenum { get; set; } = "1";
    }
}
