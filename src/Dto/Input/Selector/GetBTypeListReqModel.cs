/*
 * Holds the filter, search, sort and paging values of a BType list request, with parid and a list
 * of btypeids, added to the fields it inherits from PublicParam.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Input.Selector
{
    public class GetBTypeListReqModel : PublicParam
    {

        public string querymode { get; set; }

        public string includeinstop { get; set; }
        public string parid { get; set; }
        public List<string> btypeids { get; set; }
        public string searchtype { get; set; }
        public string searchvalue { get; set; }
        public string sortparam { get; set; }
        public string sorttype { get; set; }
        
        /// <summary>
        /// Unless the caller sets them, paging asks for page "1" with "10" rows, both as strings.
        /// </summary>
        public string pagesize { get; set; } = "10";
        public string pagenum { get; set; } = "1";
    }
}
