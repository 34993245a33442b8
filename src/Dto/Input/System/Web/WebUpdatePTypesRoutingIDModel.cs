/*
 * Adds NewPTypeIDs, OldPTypeIDs and RoutingID, each a single string, to the inherited
 * PubReqDataModel properties.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebUpdatePTypesRoutingIDModel : PubReqDataModel
    {

        public string NewPTypeIDs { get; set; }

        public string OldPTypeIDs { get; set; }

        public string RoutingID { get; set; }
    }
}
