using System.Collections.Generic;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 生产产量统计
    /// </summary>
    public class WebProductionSumListModel : PubReqDataModel
    {


        /// <summary>
        /// 产品代号
        /// </summary>
        public string PtypeCode { get; set; }

        /// <summary>
        /// 产品名称
        /// </summary>
        public string PtypeName { get; set; }

        /// <summary>
        /// 产品规格
        /// </summary>
        public string Standard { get; set; }

        /// <summary>
        /// 工单号
        /// </summary>
        public string WorkBillCode { get; set; }
        /// <summary>
        /// 工单状态
        /// </summary>
        public List<string> WorkBillState { get; set; }

        /// <summary>
        /// 计划开工开始时间
        /// </summary>
        public string BillPlanBeginTimeBegin { get; set; }

        /// <summary>
        /// 计划开工结束时间
        /// </summary>
        public string BillPlanBeginTimeEnd { get; set; }

        /// <summary>
        /// 计划完工开始时间
        /// </summary>
        public string BillPlanEndTimeBegin { get; set; }

        /// <summary>
        /// 计划完工结束时间
        /// </summary>
        public string BillPlanEndTimeEnd { get; set; }

        /// <summary>
        /// 实际开工开始时间
        /// </summary>
        public string BillRealityBeginTimeBegin { get; set; }

        /// <summary>
        /// 实际开工结束时间
        /// </summary>
        public string BillRealityBeginTimeEnd { get; set; }

        /// <summary>
        /// 实际完工开始时间
        /// </summary>
        public string BillRealityEndTimeBegin { get; set; }

        /// <summary>
        /// 实际完工结束时间
        /// </summary>
        public string BillRealityEndTimeEnd { get; set; }
        /// <summary>
        /// 工单备注
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// 生产工序代号
        /// </summary>
        public List<string> ProcessIds { get; set; }
        /// <summary>
        /// 生产任务单状态
        /// </summary>
        public List<string> TaskState { get; set; }

        /// <summary>
        /// 任务单计划开工开始时间
        /// </summary>
        public string TaskPlanBeginTimeBegin { get; set; }

        /// <summary>
        /// 任务单计划开工结束时间
        /// </summary>
        public string TaskPlanBeginTimeEnd { get; set; }

        /// <summary>
        /// 任务单计划完工开始时间
        /// </summary>
        public string TaskPlanEndTimeBegin { get; set; }

        /// <summary>
        /// 任务单计划完工结束时间
        /// </summary>
        public string TaskPlanEndTimeEnd { get; set; }

        /// <summary>
        /// 任务单实际开工开始时间
        /// </summary>
        public string TaskRealityBeginTimeBegin { get; set; }

        /// <summary>
        /// 任务单实际开工结束时间
        /// </summary>
        public string TaskRealityBeginTimeEnd { get; set; }

        /// <summary>
        /// 任务单实际完工开始时间
        /// </summary>
        public string TaskRealityEndTimeBegin { get; set; }

        /// <summary>
        /// 任务单实际完工结束时间
        /// </summary>
        public string TaskRealityEndTimeEnd { get; set; }


        /// <summary>
        /// 生产员工
        /// </summary>
        public List<string> ProductionUserID { get; set; }

        /// <summary>
        /// 核准日期开始时间
        /// </summary>
        public string AuditTimeBegin { get; set; }
        /// <summary>
        /// 核准日期结束时间
        /// </summary>
        public string AuditTimeEnd { get; set; }


        /// <summary>
        /// 报工日期开始时间（开始时间）
        /// </summary>
        public string ReportWorkBeginTimeBegin { get; set; }
        /// <summary>
        /// 报工日期结束时间（开始时间）
        /// </summary>
        public string ReportWorkBeginTimeEnd { get; set; }

        /// <summary>
        /// 报工日期开始时间（结束时间）
        /// </summary>
        public string ReportWorkEndTimeBegin { get; set; }
        /// <summary>
        /// 报工日期结束时间 （结束时间）
        /// </summary>
        public string ReportWorkEndTimeEnd { get; set; }

        /// <summary>
        /// 计价方式
        /// </summary>
        public List<string> WagePricingWay { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public List<string> BillAudit { get; set; }

        /// <summary>
        /// 审核员
        /// </summary>
        public List<string> AuditLoginIDs { get; set; }

        /// <summary>
        /// 录入日期开始时间
        /// </summary>
        public string ReportWorkCreateTimeBegin { get; set; }
        /// <summary>
        /// 录入日期结束时间
        /// </summary>
        public string ReportWorkCreateTimeEnd { get; set; }
        /// <summary>
        /// 录入人
        /// </summary>
        public List<string> ReportWorkCreateLoginIDs { get; set; }
        /// <summary>
        /// 修改人
        /// </summary>
        public List<string> ReportWorkUpdateLoginIDs { get; set; }

        /// <summary>
        /// Page and PageSize are ints with no default, so they are zero when the caller omits them.
        /// </summary>
        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}
