/*
 * Filters a paged work progress list by a Begin/End string window and by lists of work states and
 * bill priorities.
 */
using System.Collections.Generic;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebWorkProgressModel : PubReqDataModel
    {
        public string Begin { get; set; }
        public string End { get; set; }
        public List<string> WorkState { get; set; }
        public List<string> BillPriority { get; set; }
        /// <summary>
        /// Page and PageSize have no defaults, so they read 0 unless the caller sets them.
        /// </summary>
        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}
