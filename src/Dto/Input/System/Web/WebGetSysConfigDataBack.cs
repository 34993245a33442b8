/*
 * Six plain string properties with no base class, so none of the PubReqDataModel properties come
 * with it.
 */
using System;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebGetSysConfigDataBack
    {

        public string TeamName { get; set; }

        public string ConfigKey { get; set; }

        public string ConfigName { get; set; }

        public string ValueType { get; set; }

        public string ConfigValue { get; set; }

        public string ENumValue { get; set; }
    }
}
