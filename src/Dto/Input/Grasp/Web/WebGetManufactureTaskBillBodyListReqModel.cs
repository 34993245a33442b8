using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Input.Grasp.Web
{
    /// <summary>
    /// 生产任务单-入参实体
    /// </summary>
    public class WebGetManufactureTaskBillBodyListReqModel : PubReqDataModel
    {
        /// <summary>
        /// 单据日期起始日期
        /// </summary>
        public string billdate_begin { get; set; }

        /// <summary>
        /// 单据日期截止日期
        /// </summary>
        public string billdate_end { get; set; }

        /// <summary>
        /// 指定单据的自制类型集合
        /// </summary>
        public List<string> selfmadetypes { get; set; }

        /// <summary>
        /// 商品ID集合
        /// </summary>
        public List<string> erppids { get; set; }

        /// <summary>
        /// 部门ID集合
        /// </summary>
        public List<string> erpwids { get; set; }

        /// <summary>
        /// 制单人集合
        /// </summary>
        public List<string> erpcreateuserids { get; set; }

        /// <summary>
        /// 商品查询条件（名称、编号）
        /// </summary>
        public string ptypesearch { get; set; } = string.Empty;

        /// <summary>
        /// 单据编号
        /// </summary>

        public string billcode { get; set; }

        /// <summary>
        /// 摘要
        /// </summary>
        public string billexplain { get; set; }

        /// <summary>
        /// 单据备注
        /// </summary>
        public string billcomment { get; set; }

        /// <summary>
        /// 表体备注
        /// </summary>
        public string bodycomment { get; set; }

        /// <summary>
        /// 排序--传入分组下的排序字段名称(Default为自定义排序)
        /// </summary>
        public string sortparam { get; set; } = "Default";

        /// <summary>
        /// 排序--传入排序方式(0:升序         1:逆序)
        /// </summary>
        public string sorttype { get; set; } = "0";

        /// <summary>
        /// 当前页显示的数据条数
        /// </summary>
        public string pagesize { get; set; } = "20";

        /// <summary>
        /// 查看指定页码的数据
        /// </summary>
        public string pagenum { get; set; } = "1";
    }
}
