using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
  /// <summary>
  /// Summary counterpart of GetReportWorkBillListReqModel. It has the same filters, without
  /// sorting, paging or the hasreportworkuser flag, because it returns totals rather than rows.
  /// </summary>
  public class GetReportWorkSummaryDataReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
  {
    /// <summary>
    /// 单据审核状态
    /// </summary>
    public string billauditstate { get; set; }

    /// <summary>
    /// 创建人
    /// </summary>
    public string createloginid { get; set; }
    /// <summary>
    /// 创建时间起始值
    /// </summary>
    public string createtime_begin { get; set; }
    /// <summary>
    /// 创建时间终止值
    /// </summary>
    public string createtime_end { get; set; }

    /// <summary>
    /// 修改时间起始值
    /// </summary>
    public string updatetime_begin { get; set; }
    /// <summary>
    /// 修改时间终止值
    /// </summary>
    public string updatetime_end { get; set; }


    /// <summary>
    /// 生产人登录id列表
    /// </summary>
    public List<string> reportworkusers { get; set; }
    /// <summary>
    /// 工单Id
    /// </summary>
    public string workorderbillid { get; set; }

    /// <summary>
    /// 任务单Id
    /// </summary>
    public string taskbillid { get; set; }
    /// <summary>
    /// 工序id
    /// </summary>
    public string processid { get; set; }
  }
}
