/*
 * Request that names a work order bill by billid and gives beforeoperatebillstate, its state
 * before auditing, which is one of Wait, Candidate, Confirm, Complete or Open.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Linq.Expressions;

    public class SubmitWorkOrderRevocationReqModel : PublicParam
    {
        /// <summary>
        /// 审核单据前的单据状态: Wait:等待;Candidate:候选;Confirm:确认;Complete:完成;Open:打开;
        /// </summary>
        public string beforeoperatebillstate { set; get; }
        /// <summary>
        /// 单据ID
        /// </summary>
        public string billid { set; get; }
    }
}
