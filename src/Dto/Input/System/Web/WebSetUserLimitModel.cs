/*
 * Adds a Type string, a list of WebSetUserLimitInfo items, a UserList of strings and the
 * IsAllLimit flag to PubReqDataModel.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebSetUserLimitModel : PubReqDataModel
    {
        public string Type { get; set; }

        public List<WebSetUserLimitInfo> UserLimitList { get; set; }

        public List<string> UserList { get; set; }

        /// <summary>
        /// Being a bool, it reads false whenever a request leaves it out.
        /// </summary>
        public bool IsAllLimit { get; set; }
    }

    public class WebSetUserLimitInfo
    {
        public string LimitID { get; set; }

        public string LimitName { get; set; }

        /// <summary>
        /// A bool like IsAllLimit, so an unset item reads false.
        /// </summary>
        public bool LimitVal { get; set; }
    }
}
