/*
 * Flat row of seventeen string properties for one routing step: routing and process IDs,
 * report-work and wage settings, planning figures, time and comment.
 */
using TelriDor;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelriDor.MiniAppService.Dto.Output.BaseInfo
{
    public class GetProcessRoutingBodyResModel
    {
        public string routingid { get; set; }
        /// <summary>
        /// Like every field here, sortnum is text, so "10" sorts before "9" unless it is parsed
        /// first.
        /// </summary>
        public string sortnum { get; set; }
        public string processtype { get; set; }
        public string processid { get; set; }
        public string processcode { get; set; }
        public string processname { get; set; }
        /// <summary>
        /// hasdefects, reportworkqtyratio and the wage values are strings too; any flag test or
        /// arithmetic needs parsing.
        /// </summary>
        public string hasdefects { get; set; }
        public string reportworkscope { get; set; }
        public string reportworkqtyratio { get; set; }
        public string productioncycle { get; set; }
        public string planmanhour { get; set; }
        public string announcements { get; set; }
        public string wagepricingway { get; set; }
        public string wagebyhourly { get; set; }
        public string wagebybaseunit { get; set; }
        public string createtime { get; set; }
        public string comment { get; set; }
    }
}
