using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
  /// <summary>
  /// Submits one work report header with one or more detail rows and its custom fields.
  /// </summary>
  public class SubmitReportWorkBillDataReqModel : PublicParam
  {
    /// <summary>
    /// 回报单数据--单据头部数据
    /// </summary>
    public SubmitReportWorkBillHeadData billheaddata { get; set; }

    /// <summary>
    /// 回报单的子行数据
    /// 可以多个
    /// </summary>
    public List<ReportWorkDataList> reportworkdatalist { get; set; }

    /// <summary>
    /// 回报单自定义字段参数
    /// </summary>
    public List<SubmitReportWorkBillHeadUserDefinedData> billheaduserdefineddata { get; set; }
  }
  /// <summary>
  /// Header of a single work report. editbill, editbillid and editcreateloginid are used only when
  /// editing. billaudit takes 2 for pass and 3 for reject. productionuserid defaults to the
  /// logged-in account.
  /// </summary>
  public class SubmitReportWorkBillHeadData
  {
    /// <summary>
    /// 编辑单据
    /// </summary>
    public string editbill { get; set; }
    /// <summary>
    /// 编辑单据id
    /// 传编辑回报单的id
    /// </summary>
    public string editbillid { get; set; }
    /// <summary>
    /// 编辑生成的单据创建人登录id
    /// </summary>
    public string editcreateloginid { get; set; }
    /// <summary>
    /// 回报日期
    /// 下达日期
    /// 默认当前时间
    /// </summary>
    public string billdate { get; set; }

    /// <summary>
    /// 工单id
    /// </summary>
    public string workorderbillid { get; set; }

    /// <summary>
    /// 任务单id
    /// </summary>
    public string taskbillid { get; set; }

    /// <summary>
    /// 工序id
    /// </summary>
    public string taskprocessid { get; set; }

    /// <summary>
    /// 生产人
    /// 默认当前账号登录的人
    /// </summary>
    public string productionuserid { get; set; }
    /// <summary>
    /// 生产货品 
    /// </summary>
    public string productptypeid { get; set; }

    /// <summary>
    /// 生产货品批号
    /// </summary>
    public string goodsnumber { get; set; }

    /// <summary>
    /// 生产货品生产日期
    /// </summary>
    public string producedate { get; set; }


    /// <summary>
    /// 生产货品保质期至
    /// </summary>
    public string validdate { get; set; }

    /// <summary>
    /// 存货物料编码--冗余产生的字段
    /// </summary>
    public string erpitemid { get; set; }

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
  /// Detail row of a work report, one per producer, with its own time span and quantities. workhour
  /// and workminute hold the gap between the begin and end times. wagesprice and wagestotal are
  /// redundant copies kept on the row.
  /// </summary>
  public class ReportWorkDataList
  {
    /// <summary>
    /// 回报单表主键id
    /// </summary>
    public string billid { get; set; }

    /// <summary>
    /// 生产人
    /// </summary>
    public string productionuserid { get; set; }

    /// <summary>
    /// 报工开始日期-- 生产开始时间
    /// 当前默认时间
    /// </summary>
    public string reportworkbegintime { get; set; }

    /// <summary>
    /// 报工结束- 生产结束时间
    /// 当前默认时间
    /// </summary>
    public string reportworkendtime { get; set; }

    /// <summary>
    /// 合计工时--小时
    /// 生产时间的时间差
    /// </summary>
    public string workhour { get; set; }

    /// <summary>
    /// 合计工时--分钟
    /// 生产时间的时间差
    /// </summary>
    public string workminute { get; set; }

    /// <summary>
    /// 生产单位id
    /// </summary>
    public string ptypeunitid { get; set; }

    /// <summary>
    /// 良品数量--生产单位数量
    /// </summary>
    public string goodunitqty { get; set; }

    /// <summary>
    /// 良品数量--基本单位数量
    /// </summary>
    public string goodbaseqty { get; set; }

    /// <summary>
    /// 不良品数量--生产单位数量
    /// </summary>
    public string defectsunitqty { get; set; }

    /// <summary>
    /// 不良品数量--基本单位数量
    /// </summary>
    public string defectsbaseqty { get; set; }

    /// <summary>
    /// 工价方式 跟随工序设置
    /// </summary>
    public string wagepricingway { get; set; }

    /// <summary>
    /// 工价 冗余
    /// </summary>
    public string wagesprice { get; set; }

    /// <summary>
    /// 工总计 冗余
    /// </summary>
    public string wagestotal { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string comment { get; set; }

    /// <summary>
    /// 不良品集合
    /// 可以多个不良品
    /// </summary>
    public List<ReportWorkDefectsList> reportworkdefectslist { get; set; }
  }

  /// <summary>
  /// 回报明细的不对品集合
  /// </summary>
  public class ReportWorkDefectsList
  {
    /// <summary>
    /// 生成人
    /// </summary>
    public string productionuserid { get; set; }
    /// <summary>
    /// 不良品id
    /// </summary>
    public string defectsid  { get; set; }

    /// <summary>
    /// 不良品数量
    /// 生产单位数量
    /// </summary>
    public string defectsunitqty { get; set; }
    /// <summary>
    /// 不良品数量
    /// 基本单位数量
    /// </summary>
    public string defectsbaseqty { get; set; }
    /// <summary>
    /// 备注
    /// </summary>
    public string comment { get; set; }
  }
  /// <summary>
  /// Custom field on a work report header, keyed by the userdefinedid of the user-defined table
  /// row.
  /// </summary>
  public  class SubmitReportWorkBillHeadUserDefinedData
  {
    /// <summary>
    /// 用户自定义表自增id
    /// </summary>
    public string userdefinedid{ get; set; }
    /// <summary>
    /// 自定义类型
    /// </summary>
    public string userdefinedtype { get; set; }

    /// <summary>
    /// 自定义值
    /// </summary>
    public string userdefinedvalue { get; set; }
  }
}
