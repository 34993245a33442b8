using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Report
{
    /// <summary>
    /// 获取工序进度报表-入参实体
    /// </summary>
    public class GetProcessScheduleReportReqModel : PublicParam
    {
        /// <summary>
        /// 指定查询的工序ID
        /// </summary>
        public string processid { get; set; }

        /// <summary>
        ///  生产过单据状态------1:已审核               2:所有(未审核+已审核)
        /// </summary>
        public string billstate { get; set; }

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
