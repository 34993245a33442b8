namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    /// <summary>
    /// Process rows of one work order. processname is a fuzzy match. materialbillstatus takes "1"
    /// for not collected and "2" for collected.
    /// </summary>
    public class GetWorkOrderBodyProcessListReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 工单Id
        /// </summary>
        public string billid { get; set; }
        /// <summary>
        /// 工序名称--关键信息 进行模糊匹配---工序名称
        /// 查询参数
        /// </summary>
        public string processname { get; set; }

        /// <summary>
        /// 物料领取状态
        /// 1：未领取
        /// 2：已领取
        /// </summary>
        public string materialbillstatus { get; set; }
    }
}
