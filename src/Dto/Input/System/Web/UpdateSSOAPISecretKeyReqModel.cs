/*
 * Adds a single SSOAPISecretKey string to the PubReqDataModel properties.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class UpdateSSOAPISecretKeyReqModel : PubReqDataModel
    {

        public string SSOAPISecretKey { get; set; }
    }
}
