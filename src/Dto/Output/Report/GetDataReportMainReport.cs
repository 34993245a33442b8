using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Report
{
    /// <summary>
    /// Dashboard payload combining the summary and four lists; the lists stay null unless they are
    /// filled.
    /// </summary>
    public class GetDataReportMainReportResModel
    {
        /// <summary>
        /// 报表数据汇总
        /// </summary>
        public GetDataReportMainReport_mainsummarydata mainsummarydata { get; set; }

        /// <summary>
        /// 物料完成情况
        /// </summary>
        public List<GetDataReportMainReport_ptypecomplete> ptypecompletelist { get; set; }

        /// <summary>
        /// 报工排行榜
        /// </summary>
        public List<GetDataReportMainReport_reportworkranking> reportworkrankinglist { get; set; }

        /// <summary>
        /// 不合格项目分布
        /// </summary>
        public List<GetDataReportMainReport_defectsdistribution> defectsitemdistributionlist { get; set; }

        /// <summary>
        /// 工序排程情况
        /// </summary>
        public List<GetDataReportMainReport_processschedule> processschedulelist { get; set; }

    }
    /// <summary>
    /// Every total and ratio is text that defaults to "0", so an empty period still shows zeros
    /// instead of missing fields. Ratios are passed on as given and are not computed here.
    /// </summary>
    public class GetDataReportMainReport_mainsummarydata
    {
        /// <summary>
        /// 工单数量
        /// </summary>
        public string workbillcount { get; set; } = "0";
        /// <summary>
        /// 计划数量
        /// </summary>
        public string sumplanbaseqty { get; set; } = "0";
        /// <summary>
        /// 合格数量
        /// </summary>
        public string sumgoodbaseqty { get; set; } = "0";
        /// <summary>
        /// 不合格数量
        /// </summary>
        public string sumdefectsbaseqty { get; set; }="0";
        /// <summary>
        /// 合格率
        /// </summary>
        public string goodratio { get; set; }="0";
        /// <summary>
        /// 不合格率
        /// </summary>
        public string defectsratio { get; set; } = "0";
    }
    /// <summary>
    /// 物料完成情况
    /// </summary>
    public class GetDataReportMainReport_ptypecomplete
    {
        /// <summary>
        /// 物料内码
        /// </summary>
        public string ptypeid { get; set; }
        /// <summary>
        /// 物料类别
        /// </summary>
        public string typeid { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string ptypecode { get; set; }
        /// <summary>
        /// 物料名称
        /// </summary>
        public string ptypename { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string standard { get; set; }
        /// <summary>
        /// 型号
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 批准文号
        /// </summary>
        public string area { get; set; }
        /// <summary>
        /// 计划数量
        /// </summary>
        public string sumplanbaseqty { get; set; }
        /// <summary>
        /// 合格数量
        /// </summary>
        public string sumgoodbaseqty { get; set; }
        /// <summary>
        /// 完成比例
        /// </summary>
        public string completeratio { get; set; }
    }


    /// <summary>
    /// 报工排行榜
    /// </summary>
    public class GetDataReportMainReport_reportworkranking
    {
        /// <summary>
        /// 用户登录Id
        /// </summary>
        public string userid { get; set; }
        /// <summary>
        /// 工号
        /// </summary>
        public string username { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string realname { get; set; }
        /// <summary>
        /// 合格数量
        /// </summary>
        public string sumgoodbaseqty { get; set; }
    }

    /// <summary>
    /// Per defect item, with its total defective quantity as text.
    /// </summary>
    public class GetDataReportMainReport_defectsdistribution
    {

        /// <summary>
        /// 不合格内码
        /// </summary>
        public string defectsid { get; set; }
        /// <summary>
        /// 不合格编码
        /// </summary>
        public string defectscode { get; set; }
        /// <summary>
        /// 不合格名称
        /// </summary>
        public string defectsname { get; set; }
        /// <summary>
        /// 不合格数量
        /// </summary>
        public string sumdefectsitembaseqty { get; set; }

    }
    /// <summary>
    /// 工序排程情况
    /// </summary>
    public class GetDataReportMainReport_processschedule
    {

        /// <summary>
        /// 工序内码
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
        /// 计划数量
        /// </summary>
        public string sumplanbaseqty { get; set; }
        /// <summary>
        /// 合格数量
        /// </summary>
        public string sumgoodbaseqty { get; set; }
        /// <summary>
        /// 工票数量
        /// </summary>
        public string sumtaskbillcount { get; set; }

    }
}
