/*
 * Adds BeginDate, EndDate, PType, Comment and OperateType strings, a UserID list and int paging to
 * PubReqDataModel.
 */
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebGetLogListModel : PubReqDataModel
    {

        public string BeginDate { get; set; }
        public string EndDate { get; set; }
        /// <summary>
        /// A list, so one request can name several IDs; it is null when never assigned.
        /// </summary>
        public List<string> UserID { get; set; }
        public string PType { get; set; }
        public string Comment { get; set; }
        public string OperateType { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}
