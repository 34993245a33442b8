/*
 * Request that names a single process by processid, for its user-defined data, with the common
 * PublicParam fields.
 */
namespace TelriDor.MiniAppService.Dto.Input.BaseInfo
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Linq.Expressions;

    public class GetProcessUserDefinedDataReqModel : PublicParam
    {
        /// <summary>
        /// 工序ID
        /// </summary>
        public string processid { set; get; }
    }
}
