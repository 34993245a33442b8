/*
 * Holds one production task bill's details as returned data: bill, product and process ids and
 * names, batch data, quantities, planned and actual times, scope, distribution state, and the
 * users tied to the task. Unlike the request models around it, it has no PubReqDataModel base.
 */
using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Output.Bill;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 生产任务单详情
    /// </summary>
    public class WebGetTaskBillInfoResModel
    {
        public string taskid { get; set; }
        public string workorderbillid { get; set; }
        public string billcode { get; set; }
        public string taskbillcode { get; set; }
        public string ptypeid { get; set; }
        public string ptypecode { get; set; }
        public string ptypename { get; set; }
        public string standard { get; set; }
        public string type { get; set; }
        public string area { get; set; }
        public string erpitemid { get; set; }
        public string itemtypeid { get; set; }
        public string usebatch { get; set; }
        public string erpitemname { get; set; }
        public string goodsnumber { get; set; }
        public string producedate { get; set; }
        public string validdate { get; set; }
        public string processid { get; set; }
        public string processcode { get; set; }
        public string processname { get; set; }
        /// <summary>
        /// The ratio and the quantities are decimals, while times and ids stay strings. A
        /// non-nullable decimal reads 0 when absent.
        /// </summary>
        public decimal reportworkqtyratio { get; set; }
        public decimal planbaseqty { get; set; }
        public decimal completebaseqty { get; set; }
        public decimal goodbaseqty { get; set; }
        public decimal defectsbaseqty { get; set; }
        public string planbegintime { get; set; }
        public string planendtime { get; set; }
        public string realitybegintime { get; set; }
        public string realityendtime { get; set; }
        public string reportworkscope { get; set; }
        public string comment { get; set; }
        public string billdistributedstate { get; set; }
        /// <summary>
        /// allocateduserlist holds plain strings, while reportworkscopeuserlist holds Allocateduser
        /// objects from the Output.Bill namespace.
        /// </summary>
        public List<string> allocateduserlist { get; set; }
        public List<Allocateduser> reportworkscopeuserlist { get; set; }
    }
}
