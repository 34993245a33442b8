using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Report
{
    /// <summary>
    /// Defect breakdown by process, one row per defect item and process pair.
    /// </summary>
    public class GetDefectsDistributionReportResModel
    {
        /// <summary>
        /// 分类情况
        /// </summary>
        public List<GetDefectsDistributionReport_defectsdistribution> defectsdistributionlist { get; set; }


    }


    public class GetDefectsDistributionReport_defectsdistribution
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
        /// 产量
        /// </summary>
        public string sumbaseqty { get; set; }
        /// <summary>
        /// Good and defective quantities for the process as a whole; sumdefectsitembaseqty below
        /// covers only this defect item.
        /// </summary>
        public string sumgoodbaseqty { get; set; }
        /// <summary>
        /// No default value, so this is null when it is not filled, unlike the dashboard summary.
        /// </summary>
        public string sumdefectsbaseqty { get; set; }
        /// <summary>
        /// 不合格数量
        /// </summary>
        public string sumdefectsitembaseqty { get; set; }

        /// <summary>
        /// 合格比例
        /// </summary>
        public string goodratio { get; set; }  
        /// <summary>
        /// 不合格比例
        /// </summary>
        public string defectsratio { get; set; } 
        /// <summary>
        /// 不合比例
        /// </summary>
        public string defectsitemratio { get; set; }

    }
}
