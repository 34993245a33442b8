/*
 * Holds one checkstate string; this type places no limit on its values.
 */
using System.Web;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class TaskBillCheckBillStateResModel
    {
        public string checkstate { get; set; }
    }
}
