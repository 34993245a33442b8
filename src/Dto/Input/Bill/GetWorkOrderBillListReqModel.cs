using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    /// <summary>
    /// Full filter set for listing work orders. querymode picks the query scope. The reportwork
    /// begin and end times apply to the report-based mode. The time and quantity fields follow the
    /// same pattern as GetTaskBillListReqModel. The billstate comment gives 50 as the value for the
    /// full production process.
    /// </summary>
    public class GetWorkOrderBillListReqModel : PublicParam
    {
        /// <summary>
        /// 单据查询范围/查询模式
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
        /// 需要严格工序
        /// </summary>
        public string reqstrictprocess { get; set; }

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
        /// 实际结束时间比较运算符
        /// </summary>
        public string realityendtime_comparisonoperators { get; set; }

        /// <summary>
        /// 实际结束时间比较精度
        /// </summary>
        public string realityendtime_compareaccuracy { get; set; }
        /// <summary>
        /// 实际结束时间起始值
        /// </summary>
        public string realityendtime_begin { get; set; }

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
        /// 单据编号--关键信息 进行模糊匹配---单据编码
        /// </summary>
        public string billcode { get; set; }

        /// <summary>
        /// 工序id
        /// </summary>
        public string processid { get; set; }

        /// <summary>
        /// 单据备注
        /// </summary>
        public string billcomment { get; set; }

        /// <summary>
        /// 工单自定义搜索
        /// </summary>
        public List<GetWorkOrderBillList_billuserdefinedsearch> billuserdefinedsearchlist { get; set; }


        /// <summary>
        /// 计划基本数量条件
        /// </summary>
        public GetWorkOrderBillList_qtycondition planbaseqtycondition { get; set; }

        /// <summary>
        /// 良品基本数量条件
        /// </summary>
        public GetWorkOrderBillList_qtycondition goodbaseqtycondition { get; set; }

        /// <summary>
        /// 不良基本数量条件
        /// </summary>
        public GetWorkOrderBillList_qtycondition defectsbaseqtycondition { get; set; }

        /// <summary>
        /// 快捷查询
        /// </summary>
        public string fastsearch { get; set; }

        /// <summary>
        /// 单据是否超期
        /// </summary>
        public string billoverdue { get; set; }

        /// <summary>
        /// 单据优先级
        /// </summary>
        public string billpriority { get; set; }

        /// <summary>
        /// 单据状态 完整生产过程:50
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
    /// User-defined search term for work orders. It has the same shape as
    /// GetTaskBillList_billuserdefinedsearch, but is kept as a separate type.
    /// </summary>
    public class GetWorkOrderBillList_billuserdefinedsearch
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
    /// Quantity range filter for work orders. It has the same fields as
    /// GetTaskBillList_qtycondition.
    /// </summary>
    public class GetWorkOrderBillList_qtycondition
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
