/*
 * Holds the filter, search, sort and paging values of a process routing list request, with a list
 * of routingids, added to the fields it inherits from PublicParam.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Input.Selector
{
    public class GetProcessRoutingListReqModel : PublicParam
    {

        public string querymode { get; set; }

        public string includeinstop { get; set; }
        public List<string> routingids { get; set; }
        public string searchtype { get; set; }
        public string searchvalue { get; set; }
        public string sortparam { get; set; }
        public string sorttype { get; set; }
        
        public string pagesize { get; set; } = "10";
        public string pagenum { get; set; } = "1";

        /// <summary>
        /// Defaults to "0". Like the paging values, it is a string rather than a bool.
        /// </summary>
        public string hasprocessdetail { get; set; } = "0";

    }
}
