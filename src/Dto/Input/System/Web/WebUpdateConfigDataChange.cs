/*
 * Adds ConfigKey, ConfigName and ConfigValue strings to the inherited PubReqDataModel properties.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebUpdateConfigDataChange : PubReqDataModel
    {

        public string ConfigKey { get; set; }
        public string ConfigName { get; set; }
        public string ConfigValue { get; set; }

    }
}
