/*
 * Request that names a task bill by taskbillid for a state check, together with the common
 * PublicParam fields.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Linq.Expressions;

    public class TaskBillCheckBillStateReqModel : PublicParam
    {
        /// <summary>
        /// 任务ID
        /// </summary>
        public string taskbillid { set; get; }
    }
}
