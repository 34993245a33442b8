/*
 * Same shape as the add-material result: one Resultdata, null until assigned.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System.Web;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class SubmitWorkOrderAddTaskProcessResModel
    {
        public Resultdata resultdata { get; set; }
    }
}
