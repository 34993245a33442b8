/*
 * Asks for one completion bill item, identified by the pair WorkBillID and SysID.
 */
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebCompletionBillItemModel : PubReqDataModel
    {
        public string WorkBillID { get; set; }

        public string SysID { get; set; }

    }
}
