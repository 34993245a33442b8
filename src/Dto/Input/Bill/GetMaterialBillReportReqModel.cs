using System;
using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    /// <summary>
    /// Paged, sorted report over issue and return slips. Filters arrive in three nested groups:
    /// view, quick and search. Any group may be null. pagesize and pagenum are strings with no
    /// default, unlike the task bill requests that default to "10" and "1".
    /// </summary>
    public class GetMaterialBillReportReqModel : PublicParam
    {
        /// <summary>
        /// 单据查询范围数组
        /// </summary>
        public List<string> queryscopes { get; set; }
        /// <summary>
        /// 视图条件
        /// </summary>
        public GetMaterialBillReportReqModel_viewqueryparam viewqueryparam { get; set; }
        /// <summary>
        /// 快捷查询参数
        /// </summary>
        public GetMaterialBillReportReqModel_quickqueryparam quickqueryparam { get; set; }

        /// <summary>
        /// 搜索查询参数
        /// </summary>
        public GetMaterialBillReportReqModel_searchqueryparam searchqueryparam { get; set; }

        /// <summary>
        /// 创建人登录id
        /// </summary>
        public string createloginid { get; set; }

        /// <summary>
        /// 修改人登录id
        /// </summary>
        public string updateloginid { get; set; }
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
    /// View-mode filter for the slip report. viewquery selects the view, and the other fields hold
    /// the single value that view filters on.
    /// </summary>
    public class GetMaterialBillReportReqModel_viewqueryparam
    {
        /// <summary>
        /// 视图查询类型
        /// </summary>
        public string viewquery { get; set; }
        /// <summary>
        /// PType表主键ID
        /// </summary>
        public string ptypeid { get; set; }
        /// <summary>
        /// 经办人
        /// </summary>
        public string applyuserid { get; set; }
        /// <summary>
        /// 单据类型
        /// </summary>
        public string billtype { get; set; }
        /// <summary>
        /// 公司仓库id
        /// </summary>
        public string ktypeid { get; set; }
    }
    /// <summary>
    /// Quick filter for the slip report. quickqueryvalue holds a slip Id, so the search is for one
    /// slip, not a fuzzy text match.
    /// </summary>
    public class GetMaterialBillReportReqModel_quickqueryparam
    {
        /// <summary>
        /// 快捷查询类型
        /// </summary>
        public string quickquery { get; set; }
        /// <summary>
        /// 快捷查询值--领退料单Id
        /// </summary>
        public string quickqueryvalue { get; set; }
    }
    /// <summary>
    /// Detailed search for the slip report. The apply-time range is carried as an operator, a
    /// precision, a begin value and an end value, all as strings, so their format is fixed by the
    /// consumer. The list fields allow several values per criterion.
    /// </summary>
    public class GetMaterialBillReportReqModel_searchqueryparam
    {
        /// <summary>
        /// 申请时间比较运算符
        /// </summary>
        public string applydatetime_comparisonoperators { get; set; }
        /// <summary>
        /// 申请时间比较精度
        /// </summary>
        public string applydatetime_compareaccuracy { get; set; }
        /// <summary>
        /// 申请时间起始值
        /// </summary>
        public string applydatetime_begin { get; set; }
        /// <summary>
        /// 申请时间结束值
        /// </summary>
        public string applydatetime_end { get; set; }

        /// <summary>
        /// PType编码
        /// </summary>
        public string ptypecode { get; set; }
        /// <summary>
        /// PType名称
        /// </summary>
        public string ptypename { get; set; }
        /// <summary>
        /// 单据类型数组
        /// </summary>
        public List<String> billtypes { get; set; }
        /// <summary>
        /// 经办人id数组
        /// </summary>
        public List<string> applyuserids { get; set; }

        /// <summary>
        /// 仓库id数组
        /// </summary>
        public List<string> ktypeids { get; set; }

        /// <summary>
        /// 车间ID列表
        /// </summary>
        public List<string> workshopids { get; set; }
        /// <summary>
        /// 单据备注
        /// </summary>
        public string comment { get; set; }

    }
}
