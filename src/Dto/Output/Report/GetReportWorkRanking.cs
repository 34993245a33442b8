using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Report
{
    /// <summary>
    /// Ranking rows per user, process and product material.
    /// </summary>
    public class GetReportWorkRankingResModel
    {
        /// <summary>
        /// 排行榜
        /// </summary>
        public List<GetReportWorkRanking_reportworkranking> reportworkrankinglist { get; set; }


    }
    /// <summary>
    /// sumbaseqty is documented as the planned quantity, while the defect report uses the same name
    /// for output; the ratios are delivered as precomputed text.
    /// </summary>
    public class GetReportWorkRanking_reportworkranking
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
        /// 物料内码
        /// </summary>
        public string productptypeid { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string productptypecode { get; set; }
        /// <summary>
        /// 物料名称
        /// </summary>
        public string productptypename { get; set; }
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
        /// 合格数量
        /// </summary>
        public string  sumgoodbaseqty { get; set; }
        /// <summary>
        /// 不合格数量
        /// </summary>
        public string sumdefectsbaseqty { get; set; }
        /// <summary>
        /// 计划数量
        /// </summary>
        public string sumbaseqty { get; set; }
        /// <summary>
        /// 合格比例
        /// </summary>
        public string goodratio { get; set; }
        /// <summary>
        /// 不合格比例
        /// </summary>
        public string defectsratio { get; set; }
    }
}
