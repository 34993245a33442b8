using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    /// <summary>
    /// Filter for task bills listed for batch work reporting. Every filter is a string, or a list
    /// of strings for billstates, so the consumer decides how to read a null, empty or unrecognised
    /// value. searchtype and searchvalue are sent as a pair.
    /// </summary>
    public class GetBatchReportWorkTaskBillListReqModel: TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 查询范围
        /// </summary>
        public string queryscope { get; set; }
        /// <summary>
        /// 工单Id
        /// </summary>
        public string workorderbillid { get; set; }
        /// <summary>
        /// 分配用户登录id
        /// </summary>
        public string allocatedloginid { get; set; }
        /// <summary>
        /// 计划基本数量未完成
        /// </summary>
        public string planbaseqtyunfinished { get; set; }
        /// <summary>
        /// 单据状态
        /// </summary>
        public List<string> billstates { get; set; }
        /// <summary>
        /// 快捷查询选择列表
        /// </summary>
        public string searchtype { get; set; }
        /// <summary>
        /// 快捷查询选择确认的快捷查询值列表
        /// </summary>
        public string searchvalue { get; set; }
    }
}
