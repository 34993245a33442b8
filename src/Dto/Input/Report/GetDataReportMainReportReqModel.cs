using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Report
{
    /// <summary>
    /// 获取数据报表-主栏-入参实体
    /// </summary>
    public class GetDataReportMainReportReqModel : PublicParam
    {
        /// <summary>
        /// 报工时间起期
        /// </summary>
        public string reportworkbegintime { get; set; }

        /// <summary>
        /// 报工时间止期
        /// </summary>
        public string reportworkendtime { get; set; }
        /// <summary>
        /// 生产数据统计主栏类型集合
        /// </summary>
        public List< GetDataReportMainReport_hasmainreporttype> hasmainreporttypelist { get; set; }
    }

    /// <summary>
    /// 生产数据统计主栏类型子类型
    /// </summary>
    public class GetDataReportMainReport_hasmainreporttype
    {
        /// <summary>
        /// 主栏类型
        /// </summary>
        public string mainreporttype { get; set; }
    }
}
