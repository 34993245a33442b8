/*
 * Supplies work order rows for a selector as one flat list of headers. Each header has source,
 * product, batch, quantity, schedule, state and audit fields, all as strings. Unlike the work
 * order list model, it has no body process rows and no completebaseqty.
 */
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetWorkOrderSelectorResModel
    {

        /// <summary>
        /// Null until assigned; readers must tell a missing list apart from an empty one.
        /// </summary>
        public List<WorkOrderSelectorBillDataList> billdatalist { get; set; }
    }

    public class WorkOrderSelectorBillDataList
    {
        public string billid { get; set; }
        public string billsource { get; set; }
        public string sourcebilltype { get; set; }
        public string sourcebillid { get; set; }
        public string billcode { get; set; }
        public string billdate { get; set; }
        public string productptypeid { get; set; }
        public string productptypecode { get; set; }
        public string productptypename { get; set; }
        public string standard { get; set; }
        public string type { get; set; }
        public string area { get; set; }
        public string goodsnumber { get; set; }
        public string producedate { get; set; }
        public string validdate { get; set; }
        public string erpitemid { get; set; }
        public string erpitemname { get; set; }
        public string planbaseqty { get; set; }
        public string goodbaseqty { get; set; }
        public string defectsbaseqty { get; set; }
        public string planbegintime { get; set; }
        public string planendtime { get; set; }
        public string realitybegintime { get; set; }
        public string realityendtime { get; set; }
        /// <summary>
        /// productimgsmallurl is a plain string, and nothing here checks that it holds a URL.
        /// </summary>
        public string productimgsmallurl { get; set; }
        public string billoverdue { get; set; }
        public string billpriority { get; set; }
        public string billstate { get; set; }
        /// <summary>
        /// taskqty and processqty are counts held as strings, as in the list and head models.
        /// </summary>
        public string taskqty { get; set; }
        public string processqty { get; set; }
        public string createloginid { get; set; }
        public string createloginname { get; set; }
        public string createtime { get; set; }
        public string updateloginid { get; set; }
        public string updateloginname { get; set; }
        public string updatetime { get; set; }
        public string comment { get; set; }
    }
}
