/*
 * Adds a single Type string to the inherited PubReqDataModel properties.
 */
using System;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebGetUserLimitTreeModel : PubReqDataModel
    {
        public string Type { get; set; }
    }
}
