/*
 * Adds Type and ProcessID strings to the inherited PubReqDataModel properties.
 */
using System;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class GetProcessUserDefinedModel : PubReqDataModel
    {
        public string Type { get; set; }
        public string ProcessID { get; set; }

    }
}
