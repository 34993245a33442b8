using TelriDor.MiniAppService.Dto.Input.Basic;
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
  /// <summary>
  /// Full filter set for listing task bills. Each time field (plan begin, plan end, actual begin,
  /// actual end) is sent as four strings: operator, precision, begin and end. Quantity filters use
  /// GetTaskBillList_qtycondition. Paging has no default here, unlike
  /// GetTaskBillByWorkOrderReqModel.
  /// </summary>
  public class GetTaskBillListReqModel : PublicParam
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
    /// 计划开始时间比较运算符
    /// </summary>
    public string planbegintime_comparisonoperators { get; set; }
    /// <summary>
    /// 计划开始时间比较精度
    /// </summary>
    public string planbegintime_compareaccuracy { get; set; }
    /// <summary>
    /// 计划开始时间起始值
    /// </summary>
    public string planbegintime_begin { get; set; }
    /// <summary>
    /// 计划开始时间结束值
    /// </summary>
    public string planbegintime_end { get; set; }

    /// <summary>
    /// 计划结束时间比较运算符
    /// </summary>
    public string planendtime_comparisonoperators { get; set; }
    /// <summary>
    /// 计划结束时间比较精度
    /// </summary>
    public string planendtime_compareaccuracy { get; set; }
    /// <summary>
    /// 计划结束时间起始值
    /// </summary>
    public string planendtime_begin { get; set; }
    /// <summary>
    /// 计划结束时间结束值
    /// </summary>
    public string planendtime_end { get; set; }

    /// <summary>
    /// 实际开始时间比较运算符
    /// </summary>
    public string realitybegintime_comparisonoperators { get; set; }
    /// <summary>
    /// 实际开始时间比较精度
    /// </summary>
    public string realitybegintime_compareaccuracy { get; set; }
    /// <summary>
    /// 实际开始时间起始值
    /// </summary>
    public string realitybegintime_begin { get; set; }
    /// <summary>
    /// 实际开始时间结束值
    /// </summary>
    public string realitybegintime_end { get; set; }


    /// <summary>
    /// 实际结束时间起始值
    /// </summary>
    public string realityendtime_begin { get; set; }

    /// <summary>
    /// 实际结束时间比较运算符
    /// </summary>
    public string realityendtime_comparisonoperators { get; set; }

    /// <summary>
    /// 实际结束时间比较精度
    /// </summary>
    public string realityendtime_compareaccuracy { get; set; }
    /// <summary>
    /// 实际结束时间结束值
    /// </summary>
    public string realityendtime_end { get; set; }

    /// <summary>
    /// 创建人登录id
    /// </summary>
    public string createloginid { get; set; }
    /// <summary>
    /// 修改人登录id
    /// </summary>
    public string updateloginid { get; set; }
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
    /// 报工用户登录id列表
    /// </summary>
    public List<string> reportworkloginidlist { get; set; }

    /// <summary>
    /// 分配用户登录id列表
    /// </summary>
    public List<string> allocatedloginidlist { get; set; }

    /// <summary>
    /// 工序id
    /// </summary>
    public string processid { get; set; }

    /// <summary>
    /// 工序编码
    /// </summary>
    public string processcode { get; set; }

    /// <summary>
    /// 工序名称
    /// </summary>
    public string processname { get; set; }

    /// <summary>
    /// 任务单备注
    /// </summary>
    public string billcomment { get; set; }

    /// <summary>
    /// 任务单自定义搜索项
    /// </summary>
    public List<GetTaskBillList_billuserdefinedsearch> processuserdefinedsearchlist { get; set; }

    /// <summary>
    /// 计划基本数量条件
    /// </summary>
    public GetTaskBillList_qtycondition planbaseqtycondition { get; set; }

    /// <summary>
    /// 良品基本数量条件
    /// </summary>
    public GetTaskBillList_qtycondition goodbaseqtycondition { get; set; }

    /// <summary>
    /// 不良基本数量条件
    /// </summary>
    public GetTaskBillList_qtycondition defectsbaseqtycondition { get; set; }
    /// <summary>
    /// 任务下达状态
    /// </summary>
    public string billdistributedstate { get; set; }

    /// <summary>
    /// 单据是否超期
    /// </summary>
    public string billoverdue { get; set; }

    /// <summary>
    /// 单据优先级
    /// </summary>
    public string billpriority { get; set; }

    /// <summary>
    /// 单据状态
    /// </summary>
    public string billstate { get; set; }

    /// <summary>
    /// 快捷查询类型
    /// </summary>
    public string searchtype { get; set; }
    /// <summary>
    /// 快捷查询值
    /// </summary>
    public string searchvalue { get; set; }

    /// <summary>
    /// 排序参数
    /// </summary>
    public string sortparam { get; set; }
    /// <summary>
    /// 排序类型
    /// </summary>
    public string sorttype { get; set; }
    /// <summary>
    /// 页面大小
    /// </summary>
    public string pagesize { get; set; }
    /// <summary>
    /// 页面编号
    /// </summary>
    public string pagenum { get; set; }

  }
  /// <summary>
  /// One user-defined search term for task bills. userdefinedid points at the filter configuration
  /// row, and userdefinedsearch is the value to match against it.
  /// </summary>
  public  class GetTaskBillList_billuserdefinedsearch
  {
    /// <summary>
    /// 任务单自定义筛选配置表主键id
    /// </summary>
    public string userdefinedid { get; set; }
    /// <summary>
    /// 任务单自定义搜索
    /// </summary>
    public string userdefinedsearch { get; set; }
  }
  /// <summary>
  /// Numeric filter on a quantity. conditionvalue_min and conditionvalue_max bound a range, and
  /// comparisonoperators and logicaloperator say how they combine. For example, a min of "10" and a
  /// max of "50" would describe the 10 to 50 band. Values are strings, so parsing happens
  /// downstream.
  /// </summary>
  public class GetTaskBillList_qtycondition
  {
    /// <summary>
    /// 条件
    /// </summary>
    public string condition { get; set; }
    /// <summary>
    /// 逻辑运算符
    /// </summary>
    public string logicaloperator { get; set; }
    /// <summary>
    /// 比较运算符
    /// </summary>
    public string comparisonoperators { get; set; }
    /// <summary>
    /// 条件值--最小值
    /// </summary>
    public string conditionvalue_min { get; set; }
    /// <summary>
    /// 条件值--最大值
    /// </summary>
    public string conditionvalue_max { get; set; }
  }
}
