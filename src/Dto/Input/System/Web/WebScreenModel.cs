/*
 * Filters a paged screen list by bill priority, a Begin/End string window and a list of work
 * states.
 */
using System.Collections.Generic;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebScreenModel : PubReqDataModel
    {
        /// <summary>
        /// BillPriority defaults to "". It is a single string here, while WebWorkProgressModel
        /// takes a list.
        /// </summary>
        public string BillPriority { get; set; } = "";

        public string Begin { get; set; }
        public string End { get; set; }
        public List<string> WorkState { get; set; }

        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}
