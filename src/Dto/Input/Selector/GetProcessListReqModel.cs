/*
 * Holds the filter, search, sort and paging values of a process list request, with a list of
 * processids, added to the fields it inherits from PublicParam.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Input.Selector
{
    public class GetProcessListReqModel : PublicParam
    {

        public string querymode { get; set; }

        public string includeinstop { get; set; }
        public List<string> processids { get; set; }
        public string searchtype { get; set; }
        public string searchvalue { get; set; }
        public string sortparam { get; set; }
        public string sorttype { get; set; }
        
        /// <summary>
        /// Paging defaults to page "1" of "10" rows, both as strings.
        /// </summary>
        public string pagesize { get; set; } = "10";
        public string pagenum { get; set; } = "1";
    }
}
