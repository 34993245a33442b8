/*
 * Wraps one RoutingID string as an item of WebDeletedOrStopProcessRouting.RoutingIDList.
 */
namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebDeletedOrStopProcessRoutingInfo
    {
        public string RoutingID { get; set; }
    }
}
