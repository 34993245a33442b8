/*
 * Returns a single Resultdata, the same shape as the task bill edit result.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class SubmitEditWorkOrderTaskBillDataResModel
    {
        public Resultdata resultdata { get; set; }
    }
}
