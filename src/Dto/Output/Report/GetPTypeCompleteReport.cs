using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Report
{
    /// <summary>
    /// Completion per material across its work orders.
    /// </summary>
    public class GetPTypeCompleteReportResModel
    {
        /// <summary>
        /// 物料完成情况
        /// </summary>
        public List<GetPTypeCompleteReport_ptypecomplete> ptypecompletelist { get; set; }


    }
    /// <summary>
    /// completeratio is passed on as given and not derived from the planned and good quantities
    /// here.
    /// </summary>
    public class GetPTypeCompleteReport_ptypecomplete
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
        /// 不合格数量
        /// </summary>
        public string sumdefectsbaseqty { get; set; }
        /// <summary>
        /// 完成比例
        /// </summary>
        public string completeratio { get; set; }
        /// <summary>
        /// 工单数量
        /// </summary>
        public string workbillcount { get; set; }

    }

}
