using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
  /// <summary>
  /// Submits one work report header covering several work order and task rows. It also carries
  /// defect rows and custom fields. forcedsubmitbymorethanplanbaseqty is a flag that lets a good
  /// quantity above the planned base quantity go through.
  /// </summary>
  public class SubmitBatchReportWorkBillDataReqModel : PublicParam
  {
    /// <summary>
    /// 良品数量是否超过计划基本数量
    /// </summary>
    public string forcedsubmitbymorethanplanbaseqty { get; set; }

    /// <summary>
    /// 回报单数据--单据头部数据
    /// </summary>
    public SubmitBatchReportWorkBillData_billheaddata billheaddata { get; set; }

    /// <summary>
    /// 回报单的工单任务数据
    /// </summary>
    public List<SubmitBatchReportWorkBillData_billbodyprocess> billbodyprocess { get; set; }

    /// <summary>
    /// 不良品列表数据
    /// </summary>
    public List<SubmitBatchReportWorkBillData_billdefects> billdefectslist { get; set; }

    /// <summary>
    /// 回报单自定义字段参数
    /// </summary>
    public List<SubmitBatchReportWorkBillData_billheaduserdefineddata> billheaduserdefineddata { get; set; }
  }
  /// <summary>
  /// Header of a batch work report. billid is sent only when editing. Quantities exist in both
  /// production units and base units. The times default to now, and workhour and workminute default
  /// to the gap between them. wagepricingway takes 1 to 5, and billaudit takes 2 for pass and 3 for
  /// reject.
  /// </summary>
  public class SubmitBatchReportWorkBillData_billheaddata
  {
    /// <summary>
    /// 回报单Id
    /// 修改单据时 传递此参数
    /// </summary>
    public string billid { get; set; }

    /// <summary>
    /// 回报日期
    /// 下达日期
    /// 默认当前时间
    /// </summary>
    public string billdate { get; set; }

    /// <summary>
    /// 回报来源
    /// 1027:生产工序/任务单
    /// 1001:报工录入
    /// "1030"
    /// </summary>
    public string reportworksource { get; set; }

    /// <summary>
    /// 生产人
    /// </summary>
    public string productionuserid { get; set; }

    /// <summary>
    /// 生产单位
    /// </summary>
    public string ptypeunitid { get; set; }

    /// <summary>
    /// 货品数量类型
    /// 良品
    /// </summary>
    public string goodqtytype { get; set; }

    /// <summary>
    /// 生产单位数量
    /// 良品数量
    /// </summary>
    public string goodunitqty { get; set; }

    /// <summary>
    /// 基本单位数量
    /// 良品数量
    /// </summary>
    public string goodbaseqty { get; set; }

  /// <summary>
  /// 生产单位数量
  /// 不良品数量
  /// </summary>
  public string defectsunitqty { get; set; }

    /// <summary>
    /// 基本单位数量
    /// 不良品数量
    /// </summary>
    public string defectsbaseqty { get; set; }

    /// <summary>
    /// 报工时间--开始日期
    /// 生产开始时间
    /// 默认当前时间
    /// </summary>
    public string reportworkbegintime { get; set; }

    /// <summary>
    /// 报工时间--结束日期
    /// 生产结束时间
    /// 默认当前时间
    /// </summary>
    public string reportworkendtime { get; set; }

    /// <summary>
    /// 工时--小时
    /// 合计工时
    /// 默认当前时间差（小时）
    /// </summary>
    public string workhour { get; set; }


    /// <summary>
    /// 工时--分钟
    /// 合计工时
    /// 默认当前时间差（分钟）
    /// </summary>
    public string workminute { get; set; }

    /// <summary>
    /// 工价方式
    /// 1.自定义
    /// 2.按工时
    /// 3.按数量
    /// 4.件工
    /// 5.比例件工
    /// </summary>
    public string wagepricingway { get; set; }


    /// <summary>
    /// 单据审核状态
    /// 2:通过
    /// 3:驳回
    /// </summary>
    public string billaudit { get; set; }

    /// <summary>
    /// 审核人登录账户
    /// </summary>
    public string auditloginid { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string comment { get; set; }

  }
  /// <summary>
  /// One work order and task pair covered by a batch report. productptypename and taskprocessname
  /// are redundant copies of the names, not keys.
  /// </summary>
  public class SubmitBatchReportWorkBillData_billbodyprocess
  {
    /// <summary>
    /// 工单ID
    /// </summary>
    public string workorderbillid { get; set; }

    /// <summary>
    /// 工单编号
    /// </summary>
    public string workorderbillcode { get; set; }

    /// <summary>
    /// 生产货品
    /// </summary>
    public string productptypeid { get; set; }

    /// <summary>
    /// 生产货品冗余
    /// </summary>
    public string productptypename { get; set; }

    /// <summary>
    /// 任务单
    /// </summary>
    public string taskbillid { get; set; }

    /// <summary>
    /// 生产工序
    /// </summary>
    public string taskprocessid { get; set; }

    /// <summary>
    /// 生产工序 冗余
    /// </summary>
    public string taskprocessname { get; set; }
  }

  /// <summary>
  /// Defect row of a batch report. With no defectsid the row is added; with one, the existing row
  /// is edited.
  /// </summary>
  public class SubmitBatchReportWorkBillData_billdefects
  {
    /// <summary>
    /// 自增id不传递新增缺陷品 传递编辑
    /// </summary>
    public string defectsid{ get; set; }

    /// <summary>
    /// 不良品数量
    /// </summary>
    public string defectsunitqty { get; set; }

    /// <summary>
    /// 不良品数量
    /// </summary>
    public string defectsbaseqty { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string comment { get; set; }
  }

  /// <summary>
  /// Custom header field of a batch report. With no userdefinedid the field is added; with one, it
  /// is edited.
  /// </summary>
  public class SubmitBatchReportWorkBillData_billheaduserdefineddata
  {
    /// <summary>
    /// 用户自定义主键id
    /// 不传递新增 传递编辑
    /// </summary>
    public string userdefinedid{ get; set; }
    /// <summary>
    /// 自定义字段类型
    /// </summary>
    public string userdefinedtype { get; set; }

    /// <summary>
    /// 自定义字段数据
    /// </summary>
    public string userdefinedvalue { get; set; }
  }
}
