using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
  /// <summary>
  /// Edits one task bill's process, plan, reporting scope and assigned users. Numbers and times are
  /// kept as strings for the consumer to parse.
  /// </summary>
  public class SubmitEditTaskBillDataReqModel : PublicParam
  {
    /// <summary>
    /// 任务单Id
    /// </summary>
    public string billid { get; set; }

    /// <summary>
    /// 工序类型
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
    /// 允许报工范围
    /// 工序id
    /// </summary>
    public string reportworkscope { get; set; }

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
    public List<SubmitEditTaskBillData_Allocateduserlist>
      allocateduserlist
    { get; set; }
    /// <summary>
    /// 备注
    /// </summary>
    public string comment { get; set; }


  }
  /// <summary>
  /// One user assigned to a task bill, with an optional comment.
  /// </summary>
  public class SubmitEditTaskBillData_Allocateduserlist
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
