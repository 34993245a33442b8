/*
 * Returns a list of Userdefineddata entries from the Input.Basic namespace; the list is null until
 * a caller assigns it.
 */
using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetReportWorkUserDefinedDataResModel
    {
        public List<TelriDor.MiniAppService.Dto.Input.Basic.Userdefineddata> userdefineddatalist { get; set; }
        public GetReportWorkUserDefinedDataResModel()
        {

        }
    }
}
