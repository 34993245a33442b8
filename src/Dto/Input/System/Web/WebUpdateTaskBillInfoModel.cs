/*
 * Requests a change to a production task bill keyed by taskid. It carries the process, ratio,
 * scope, planned quantity and times, comment, planned man-hours and allocated users.
 */
using System.Collections.Generic;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 修改生产任务单
    /// </summary>
    public class WebUpdateTaskBillInfoModel : PubReqDataModel
    {
        public string taskid { get; set; }
        public string processid { get; set; }
        /// <summary>
        /// The ratio and quantity arrive here as strings, while WebGetTaskBillInfoResModel holds
        /// them as decimals.
        /// </summary>
        public string reportworkqtyratio { get; set; }
        public string reportworkscope { get; set; }
        public string planbaseqty { get; set; }
        public string planbegintime { get; set; }
        public string planendtime { get; set; }
        public string comment { get; set; }
        public string planmanhour { get; set; }
        public List<string> allocateduserlist { get; set; }
    }
}
