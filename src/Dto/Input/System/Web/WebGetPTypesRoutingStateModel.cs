/*
 * Adds NewPTypeIDs, a single string rather than a list, to PubReqDataModel.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebGetPTypesRoutingStateModel : PubReqDataModel
    {

        public string NewPTypeIDs { get; set; }
    }
}
