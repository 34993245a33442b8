/*
 * Returns a list of Reportworkuser entries; the property starts as an empty list, so enumerating a
 * fresh instance needs no null check.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetBatchTaskBillReportWorkScopeResModel
    {
        public List<Reportworkuser> reportworkuserlist { get; set; } = new List<Reportworkuser>();
        public GetBatchTaskBillReportWorkScopeResModel()
        {

        }

    }
}
