/*
 * Adds Type and RoutingID strings to the inherited PubReqDataModel properties.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebRountingGxListModel : PubReqDataModel
    {
        public string Type { get; set; }
        public string RoutingID { get; set; }
    }
}
