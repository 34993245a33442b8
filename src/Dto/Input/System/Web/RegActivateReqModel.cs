/*
 * Adds DogNo, RegisterCode and Type, all strings, to the inherited PubReqDataModel properties;
 * none of them are checked here.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class RegActivateReqModel: PubReqDataModel
    {

        public string DogNo { get; set; }

        public string RegisterCode { get; set; }

        public string Type { get; set; }
    }
}
