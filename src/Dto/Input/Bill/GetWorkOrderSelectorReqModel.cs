using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
  /// <summary>
  /// Work order picker. querymode takes all, byreportwork, byplaning or bybom. The reportwork times
  /// matter in byreportwork mode. Several search types can apply to the single searchvalue.
  /// </summary>
  public class GetWorkOrderSelectorReqModel : PublicParam
  {
    /// <summary>
    /// 单据查询范围/查询模式
    /// 完整生产过程:all
    /// 通过报工查询:byreportwork
    /// 通过计划查询:byplaning
    /// 通过工艺查询:bybom
    /// </summary>
    public string querymode { get; set; }

    /// <summary>
    /// 报工查询--工作日
    /// 报工开始日期
    /// </summary>
    public string reportworkbegintime { get; set; }

    /// <summary>
    /// 报工查询--工作日
    /// 报工结束日期
    /// </summary>
    public string reportworkendtime { get; set; }

    /// <summary>
    /// 生产货品表主键id
    /// </summary>
    public string productptypeid { get; set; }

    /// <summary>
    /// 单据是否超期
    /// </summary>
    public string billoverdue { get; set; }

    /// <summary>
    /// 单据优先级
    /// </summary>
    public string billpriority { get; set; }

    /// <summary>
    /// 单据状态列表
    /// </summary>
    public List<string> billstatelist { get; set; }

    /// <summary>
    /// 查询类型列表--查询类型数组
    /// </summary>
    public List<SearchTypeList> searchtypelist { get; set; }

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
  /// Wrapper around one search type string, so that searchtypelist is sent as a list of objects
  /// rather than a list of plain strings.
  /// </summary>
  public class SearchTypeList
  {
    /// <summary>
    /// 查询类型
    /// </summary>
    public string searchtype { get; set; }
  }
}
