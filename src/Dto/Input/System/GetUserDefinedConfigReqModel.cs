/*
 * Extends PublicParam with one extra string property, infobill_name.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;


namespace TelriDor.MiniAppService.Dto.Input.System
{
    public class GetUserDefinedConfigReqModel : PublicParam
    {

        public string infobill_name { get; set; }
    }
}
