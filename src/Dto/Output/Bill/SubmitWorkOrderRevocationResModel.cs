/*
 * Carries only afteroperatebillstate, the bill state as a string after the operation.
 */
using System.Web;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class SubmitWorkOrderRevocationResModel
    {
        public string afteroperatebillstate { get; set; }
    }
}
