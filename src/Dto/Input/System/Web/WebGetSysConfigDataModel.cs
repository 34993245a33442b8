/*
 * Adds SearchStr and ConfigType strings to the inherited PubReqDataModel properties.
 */
namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebGetSysConfigDataModel : PubReqDataModel
    {

        public string SearchStr { get; set; }

        public string ConfigType { get; set; }

    }
}
