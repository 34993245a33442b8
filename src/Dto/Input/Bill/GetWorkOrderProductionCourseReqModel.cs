namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    /// <summary>
    /// Production history of a work order, optionally narrowed to one task bill. Paging has no
    /// default, so an omitted pagesize or pagenum reaches the consumer as null.
    /// </summary>
    public class GetWorkOrderProductionCourseReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 工单Id
        /// </summary>
        public string billid { get; set; }

        /// <summary>
        /// 任务单id
        /// </summary>
        public string taskbillid { get; set; }

        /// <summary>
        /// 每页显示记录数
        /// </summary>
        public string pagesize { get; set; }

        /// <summary>
        /// 页数
        /// </summary>
        public string pagenum { get; set; }
    }
}
