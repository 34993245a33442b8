/*
 * Flat row of five strings: a processid with a login's id, code and name, and a comment.
 */
using TelriDor;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelriDor.MiniAppService.Dto.Output.BaseInfo
{
    public class GetProcessReportWorkScopeResModel
    {
        public string processid { get; set; }
        public string loginid { get; set; }
        public string logincode { get; set; }
        public string loginname { get; set; }
        public string comment { get; set; }
    }
}
