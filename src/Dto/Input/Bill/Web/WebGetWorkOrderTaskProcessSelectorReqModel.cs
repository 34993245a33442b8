namespace TelriDor.MiniAppService.Dto.Input.Bill.Web
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Linq.Expressions;

    /// <summary>
    /// Paged search of processes inside one work order.
    /// </summary>
    public class WebGetWorkOrderTaskProcessSelectorReqModel : PubReqDataModel
    {
        /// <summary>
        /// 生产工单ID
        /// </summary>
        public string WorkOrderBillID { get; set; }
        /// <summary>
        /// 查询范围
        /// </summary>
        public string queryscope { get; set; }
        /// <summary>
        /// 查询内容
        /// </summary>
        public string searchvalue { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        public string pagesize { get; set; }
        /// <summary>
        /// 当前页数量
        /// </summary>
        public string pagenum { get; set; }
    }
}
