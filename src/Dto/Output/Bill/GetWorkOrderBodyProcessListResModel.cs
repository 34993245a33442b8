/*
 * Lists the process rows of a work order, each with the id of its task bill and the users assigned
 * to it. Each row repeats the fields of ReturnWorkOrderBillbodyList except tasksource, and adds
 * taskbillid and allocateduserlist.
 */
using System.Collections.Generic;
using System.Web;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetWorkOrderBodyProcessListResModel
    { 
        public List<ReturnWorkOrderBodyProcessList> bodydatalist { get; set; }
    }

    public class ReturnWorkOrderBodyProcessList
    {
        public string billid { get; set; }
        public string detailid { get; set; }
        /// <summary>
        /// Ties the process row to a task bill; the list model's body rows have no such field.
        /// </summary>
        public string taskbillid { get; set; }
        public string sortnum { get; set; }
        public string processtype { get; set; }
        public string taskprocessid { get; set; }
        public string taskprocesscode { get; set; }
        public string taskprocessname { get; set; }
        public string reportworkqtyratio { get; set; }
        public string productioncycle { get; set; }
        public string planmanhour { get; set; }
        public string planbaseqty { get; set; }
        public string completebaseqty { get; set; }
        public string goodbaseqty { get; set; }
        public string defectsbaseqty { get; set; }
        public string complete { get; set; }
        public string completeratio { get; set; }
        public string planbegintime { get; set; }
        public string planendtime { get; set; }
        public string realitybegintime { get; set; }
        public string realityendtime { get; set; }
        public string comment { get; set; }
        /// <summary>
        /// Reuses Allocateduser from the task bill list model; null until assigned.
        /// </summary>
        public List<Allocateduser> allocateduserlist { get; set; }
    }
}
