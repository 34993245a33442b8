/*
 * Request that names a work order bill by billid for a data refresh, together with the common
 * PublicParam fields.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Linq.Expressions;

    public class WorkOrderRefreshSyncGraspDataReqModel : PublicParam
    {
        /// <summary>
        /// 生产工单ID
        /// </summary>
        public string billid { set; get; }
    }
}
