using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
  /// <summary>
  /// Edits the process rows of one work order. Each row may create or update a task bill.
  /// </summary>
  public class SubmitEditWorkOrderTaskBillDataReqModel : PublicParam
  {
    /// <summary>
    /// 工单Id
    /// </summary>
    public string billid { get; set; }

    /// <summary>
    /// 生产工序明细数据
    /// </summary>
    public List<SubmitEditWorkOrderTaskBillData_bodydatalist>
      bodydatalist
    { get; set; }
  }
  /// <summary>
  /// Process row of a work order. tasksource takes 1 for process flow and 2 for production flow.
  /// processtype takes firstprocedure, intermediateprocedure, lastprocedure or parallelprocedure.
  /// sortnum is a date-time string in year, month, day, hour, minute, second order.
  /// </summary>
  public class SubmitEditWorkOrderTaskBillData_bodydatalist
  {
    /// <summary>
    /// 工单Id
    /// </summary>
    public string billid { get; set; }

    /// <summary>
    /// 工单生产工序明细表Id
    /// 时间戳
    /// 任务单Id
    /// </summary>
    public string detailid { get; set; }

    /// <summary>
    /// 任务单Id
    /// </summary>
    public string taskbillid { get; set; }

    /// <summary>
    /// 任务来源
    /// 1:工艺流程
    /// 2:生产流程
    /// </summary>
    public string tasksource { get; set; }

    /// <summary>
    /// 排序号
    /// 年月日时分秒
    /// </summary>
    public string sortnum { get; set; }

    /// <summary>
    /// 工序类型
    /// firstprocedure:第一道工序
    /// intermediateprocedure:中间工序
    /// lastprocedure:最后一道工序
    /// parallelprocedure:独立工序
    /// </summary>
    public string processtype { get; set; }

    /// <summary>
    /// 工序ID
    /// </summary>
    public string taskprocessid { get; set; }

    /// <summary>
    /// 回报数量比值
    /// </summary>
    public string reportworkqtyratio { get; set; }

    /// <summary>
    /// 生产周期
    /// 要求生产周期
    /// 生产周期数值
    /// </summary>
    public string productioncycle { get; set; }

    /// <summary>
    /// 计划用时
    /// 计划工时 行数据计划
    /// 冗余字段 计划基本工时
    /// </summary>
    public string planmanhour { get; set; }

    /// <summary>
    /// 计划数量
    /// 计划数量
    /// 冗余字段 计划基本数量
    /// </summary>
    public string planbaseqty { get; set; }

    /// <summary>
    /// 计划开始时间
    /// </summary>
    public string planbegintime { get; set; }

    /// <summary>
    /// 计划结束时间
    /// </summary>
    public string planendtime { get; set; }
    /// <summary>
    /// 完整生产分配人
    /// 构成任务单的时候添加任务人员
    /// </summary>
    public List<SubmitEditWorkOrderTaskBillData_allocateduserlist>
      allocateduserlist
    { get; set; }
    /// <summary>
    /// 备注
    /// </summary>
    public string comment { get; set; }
  }
  /// <summary>
  /// One user assigned to a work order process row, with an optional comment.
  /// </summary>
  public class SubmitEditWorkOrderTaskBillData_allocateduserlist
  {
    /// <summary>
    /// 登录账户
    /// </summary>
    public string loginid { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string comment { get; set; }
  }
}
