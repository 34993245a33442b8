using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    /// <summary>
    /// Paged, sorted list of work report bills. Time ranges come as separate begin and end strings.
    /// reportworkusers filters by several producers at once, and hasreportworkuser is a flag kept
    /// as a string.
    /// </summary>
    public class GetReportWorkBillListReqModel : PublicParam
    {
        /// <summary>
        /// 单据审核状态
        /// </summary>
        public string billauditstate { get; set; }

        /// <summary>
        /// 创建人登录id
        /// </summary>
        public string createloginid { get; set; }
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
        /// 生产人登录id列表
        /// </summary>
        public List<string> reportworkusers { get; set; }
        /// <summary>
        /// 工单Id
        /// </summary>
        public string workorderbillid { get; set; }

        /// <summary>
        /// 任务单Id
        /// </summary>
        public string taskbillid { get; set; }
        /// <summary>
        /// 工序id
        /// </summary>
        public string processid { get; set; }
        /// <summary>
        /// 是否包含生产人
        /// </summary>
        public string hasreportworkuser { get; set; }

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
}
