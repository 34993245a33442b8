/*
 * Adds one ProcessID string to the inherited PubReqDataModel properties.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class GetProcessDetailModel : PubReqDataModel
    {
        public string ProcessID { get; set; }

    }
}
