/*
 * Filters a paged material list by lists of bill types, KTypeIDs, workshops and logins, plus
 * product code and name, bill code and a begin/end date. A second small request names one bill by
 * BillID.
 */
using System.Collections.Generic;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebMateriallListModel : PubReqDataModel
    {
        /// <summary>
        /// The list filters have no defaults and stay null when omitted.
        /// </summary>
        public List<string> BillTypes { get; set; }
        public List<string> KTypeIDs { get; set; }

        public List<string> WorkShopIDs { get; set; }

        public List<string>  LoginIDs { get; set; }


        /// <summary>
        /// Text filters default to string.Empty, so an unset filter reads as "" rather than null.
        /// </summary>
        public string PTypeCode { get; set; } = string.Empty;

        public string PTypeName { get; set; } = string.Empty;

        public string BillCode { get; set; } = string.Empty;

        public string BeginDate { get; set; } = string.Empty;

        public string  EndDate { get; set; } = string.Empty;


     
        /// <summary>
        /// Unless the caller sets them, paging asks for page 1 with 20 rows.
        /// </summary>
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 20;
    }

    public class WebMaterialCreateOrderModel: PubReqDataModel
    {
        public string BillID { get; set; }
    }

}
