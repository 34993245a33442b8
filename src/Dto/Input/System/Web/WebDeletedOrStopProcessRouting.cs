/*
 * Type and State strings plus RoutingIDList, whose items are WebDeletedOrStopProcessRoutingInfo
 * objects that each carry one RoutingID.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebDeletedOrStopProcessRouting : PubReqDataModel
    {

        public string Type { get; set; }
        public string State { get; set; }

        public List<WebDeletedOrStopProcessRoutingInfo> RoutingIDList { get; set; }
    }
}
