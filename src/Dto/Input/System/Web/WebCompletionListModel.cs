/*
 * Filters a paged completion list by work bill code, a list of product ids and the bill comment.
 */
using System.Collections.Generic;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebCompletionListModel : PubReqDataModel
    {
        public string WorkBillCode { get; set; }
        public List<string> PtypeIds { get; set; }

        public string WorkBillComment { get; set; }
        /// <summary>
        /// Page and PageSize are ints with no defaults, so they read 0 when omitted.
        /// </summary>
        public int Page { get; set; }
        public int PageSize { get; set; }

    }
}
