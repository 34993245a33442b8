/*
 * Adds routing ID, code, name and comment strings, four string lists, create and update bounds,
 * IsStop and paging to PubReqDataModel.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebGetProcessRoutingListModel : PubReqDataModel
    {


        public string RoutingID { get; set; }

        public string RoutingCode { get; set; }

        public string RoutingName { get; set; }

        public string RoutingComment { get; set; }

        /// <summary>
        /// The four List&lt;string&gt; members let one request name several values each, and each
        /// is null when not assigned.
        /// </summary>
        public List<string> ProcessID { get; set; }

        public List<string> CreateLoginID { get; set; }

        public List<string> PTypes { get; set; }

        /// <summary>
        /// The begin and end bounds stay strings, so their format is whatever the caller sends.
        /// </summary>
        public string CreateBegin { get; set; }

        public string CreateEnd { get; set; }

        public List<string> UpdateLoginID { get; set; }

        public string UpdateBegin { get; set; }

        public string UpdateEnd { get; set; }

        /// <summary>
        /// Page and PageSize are ints and read 0 when the request leaves them out.
        /// </summary>
        public int Page { get; set; }

        public int PageSize { get; set; }

        public string IsStop { get; set; }

    }
}
