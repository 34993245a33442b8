using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
  /// <summary>
  /// Batch audit of work reports. batchoperate takes "pass" or "reject". Each row names the report
  /// together with its task and work order.
  /// </summary>
  public class SubmitReportWorkAuditOperateReqModel: PublicParam
  {
    /// <summary>
    /// 回报单ids
    /// </summary>
    public List<ReportWorkBilLlist> reportworkbillids  { get; set; }

    /// <summary>
    /// 批量操作类型 
    /// pass:通过
    /// reject:驳回
    /// </summary>
    public string batchoperate { get; set; }
  }
  /// <summary>
  /// Identifies one work report together with the task bill and work order it belongs to, for batch
  /// audit.
  /// </summary>
  public class ReportWorkBilLlist
  {
    /// <summary>
    /// 回报单Id
    /// </summary>
    public string reportworkbillid { get; set; }
    /// <summary>
    /// 任务单Id
    /// </summary>
    public string taskbillid { get; set; }
    /// <summary>
    /// 工单Id
    /// </summary>
    public string workorderbillid { get; set; }
  }
}
