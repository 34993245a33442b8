/*
 * Wraps one Resultdata from Input.Basic; resultdata is null until a caller assigns it.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class SubmitMaterialBackBillDataResModel
    {
        public Resultdata resultdata { get; set; }
    }

}
