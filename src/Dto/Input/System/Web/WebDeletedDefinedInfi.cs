/*
 * Adds Type and UserDefinedID strings to the inherited PubReqDataModel properties.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebDeletedDefinedInfi : PubReqDataModel
    {

        public string Type { get; set; }
        public string UserDefinedID { get; set; }
    }
}
