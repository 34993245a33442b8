/*
 * Carries a list of Reportworkuser entries, each with loginid, loginname and comment. The type
 * mirrors Allocateduser but is declared separately.
 */
using System.Collections.Generic;
using System.Web;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetTaskBillReportWorkScopeResModel
    {
        public List<Reportworkuser> reportworkuserlist { get; set; }
    }

    public class Reportworkuser
    {
        public string loginid { get; set; }
        public string loginname { get; set; }
        public string comment { get; set; }
    }
}
