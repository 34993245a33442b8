/*
 * Same shape as the task bill check: one unconstrained checkstate string.
 */
using System.Web;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class WorkOrderCheckBillStateResModel
    {
        public string checkstate { get; set; }
    }
}
