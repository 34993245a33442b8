using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    /// <summary>
    /// Task bills under one work order. queryscope is meant to be "workorderid" for lookup by work
    /// order Id. Paging defaults to page "1" of "10" rows when the client omits those fields.
    /// </summary>
    public class GetTaskBillByWorkOrderReqModel : PublicParam
    {
        /// <summary>
        /// 查询范围--默认值 workorderid 按照工单Id单据查询
        /// </summary>
        public string queryscope { get; set; }

        /// <summary>
        /// 工单Id
        /// </summary>
        public string workorderbillid { get; set; }

        /// <summary>
        /// 分配用户登录id
        /// </summary>
        public string allocatedloginid { get; set; }

        /// <summary>
        /// 工序id
        /// </summary>
        public string processid { get; set; }

        /// <summary>
        /// 单据是否超期
        /// </summary>
        public string billoverdue { get; set; }

        /// <summary>
        /// 单据优先级
        /// </summary>
        public string billpriority { get; set; }

        /// <summary>
        /// 单据状态
        /// </summary>
        public string billstate { get; set; }


        /// <summary>
        /// 是否包含分配用户
        /// </summary>
        public string hasallocateduser { get; set; }

        /// <summary>
        /// 是否包含允许报工范围登录ID列表的用户
        /// </summary>
        public string hasreportworkscopeuser { get; set; }

        /// <summary>
        /// 每页显示记录数
        /// </summary>
        public string pagesize { get; set; } = "10";

        /// <summary>
        /// 页数
        /// </summary>
        public string pagenum { get; set; } = "1";
    }
}
