/*
 * Wraps the header of a single task bill in billheaddata. The header repeats the task bill list
 * fields and adds product detail such as standard, type and area. Every time value here is a
 * string rather than a DateTime, including the plan, actual, create and update times. Both user
 * lists reuse Allocateduser from the task bill list model.
 */
using System.Collections.Generic;
using System.Web;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    /// <summary>
    /// Holds exactly one header object rather than a list; billheaddata is null until assigned.
    /// </summary>
    public class GetTaskBillDataResModel
    {
        public TaskBillData_billheaddata billheaddata { get; set; }
    }

    public class TaskBillData_billheaddata
    {
        public string billid { get; set; }
        public string billcode { get; set; }
        public string billdate { get; set; }
        public string workorderbillid { get; set; }
        public string workorderbillcode { get; set; }
        public string workorderdetailid { get; set; }
        public string tasksource { get; set; }
        public string productptypeid { get; set; }
        public string productptypecode { get; set; }
        public string productptypename { get; set; }
        public string itemtypeid { get; set; }
        public string usebatch { get; set; }
        public string goodsnumber { get; set; }
        public string standard { get; set; }
        public string type { get; set; }
        public string area { get; set; }
        public string producedate { get; set; }
        public string validdate { get; set; }
        public string erpitemid { get; set; }
        public string erpitemname { get; set; }
        public string taskprocessid { get; set; }
        public string taskprocesscode { get; set; }
        public string taskprocessname { get; set; }
        public string reportworkqtyratio { get; set; }
        /// <summary>
        /// reportworkscope is kept as a string next to reportworkscopeuserlist below; this type
        /// does not link the two.
        /// </summary>
        public string reportworkscope { get; set; }
        public string baseunitname { get; set; }
        public string planbaseqty { get; set; }
        public string completebaseqty { get; set; }
        public string goodbaseqty { get; set; }
        public string defectsbaseqty { get; set; }
        public string complete { get; set; }
        public string completeratio { get; set; }
        /// <summary>
        /// The times are strings, so their text format is whatever the producer writes; this type
        /// does no parsing.
        /// </summary>
        public string planbegintime { get; set; }
        public string planendtime { get; set; }
        public string realitybegintime { get; set; }
        public string realityendtime { get; set; }
        public string billdistributedstate { get; set; }
        public string billoverdue { get; set; }
        public string billpriority { get; set; }
        public string billstate { get; set; }
        public string createtime { get; set; }
        public string createloginid { get; set; }
        public string createloginname { get; set; }
        public string updateloginid { get; set; }
        public string updateloginname { get; set; }
        public string updatetime { get; set; }
        public string comment { get; set; }
        /// <summary>
        /// Neither user list has an initializer, so both are null until assigned. allocateduserlist
        /// and reportworkscopeuserlist are separate lists of the same Allocateduser shape.
        /// </summary>
        public List<Allocateduser> allocateduserlist { get; set; }
        public List<Allocateduser> reportworkscopeuserlist { get; set; }
    }
}
