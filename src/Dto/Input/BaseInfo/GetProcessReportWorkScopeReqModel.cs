/*
 * Request that names a single process by processid, together with the common fields inherited from
 * PublicParam.
 */
namespace TelriDor.MiniAppService.Dto.Input.BaseInfo
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Linq.Expressions;

    public class GetProcessReportWorkScopeReqModel : PublicParam
    {
        /// <summary>
        /// 工序主档id
        /// </summary>
        public string processid { set; get; }
    }
}
