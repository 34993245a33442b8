/*
 * Adds one RoutingID string to the inherited PubReqDataModel properties.
 */
namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class GetProcessListByProcessRouteModel : PubReqDataModel
    {
        public string RoutingID { get; set; }
    }
}
