using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Report
{
    /// <summary>
    /// 获取不良品分布报表-入参实体
    /// </summary>
    public class GetDefectsDistributionReportReqModel : PublicParam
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
        /// 指定查询的工序ID集合
        /// </summary>
        public List<string> processids { get; set; }

        /// <summary>
        /// 指定查询的不良项ID集合
        /// </summary>
        public List<string> defectsids { get; set; }

        // <summary>
        /// 模糊查询类型
        /// </summary>
        public string searchtype { get; set; }

        /// <summary>
        /// 搜索内容(为空则关闭模糊搜索)
        /// </summary>
        public string searchvalue { get; set; }

        /// <summary>
        /// 排序--传入分组下的排序字段名称(Default为自定义排序)
        /// </summary>
        public string sortparam { get; set; }

        /// <summary>
        /// 排序--传入排序方式(0:升序         1:逆序)
        /// </summary>
        public string sorttype { get; set; }

        /// <summary>
        /// 当前页显示的数据条数
        /// </summary>
        public string pagesize { get; set; } = "10";

        /// <summary>
        /// 查看指定页码的数据
        /// </summary>
        public string pagenum { get; set; } = "1";
    }
}
