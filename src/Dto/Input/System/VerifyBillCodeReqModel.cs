/*
 * Extends PublicParam with billtype and billcode strings, both null until set.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;


namespace TelriDor.MiniAppService.Dto.Input.System
{
    public class VerifyBillCodeReqModel :PublicParam
    {

        public string billtype { get; set; }

        public string billcode { get; set; }
    }
}
