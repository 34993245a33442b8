/*
 * Extends PublicParam with two more strings, billtype and workmode, both null until set.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;


namespace TelriDor.MiniAppService.Dto.Input.System
{
    public class GetBillCodeReqModel : PublicParam
    {

        public string billtype { get; set; }

        public string workmode { get; set; }
    }
}
