/*
 * Requests a revoke of a back work order bill by WorkBillID, sending BeforeRevokeState as a string
 * alongside it.
 */
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 后道工单撤回
    /// </summary>
    public class WebWorkBillRevokeModel : PubReqDataModel
    {


        public string WorkBillID { get; set; }

        public string BeforeRevokeState { get; set; }
    }
}
