/*
 * Adds Type, LimitLoginID and LimitID strings to the inherited PubReqDataModel properties.
 */
using System;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebGetUserLimitList : PubReqDataModel
    {
        public string Type { get; set; }

        public string LimitLoginID { get; set; }

        public string LimitID { get; set; }
    }
}
