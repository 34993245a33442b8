/*
 * Adds a single RoutingIDs string, not a list, to PubReqDataModel.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebUpdatePTypeRoutingIDModel : PubReqDataModel
    {

        public string RoutingIDs { get; set; }
    }
}
