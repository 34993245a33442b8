/*
 * Describes one task bill row for a work order. Each row holds identity and product fields, the
 * task's process, planned, completed, good and defective quantities, and scheduling and audit
 * data. Quantities and ratios are strings. The plan, actual, create and update times are DateTime
 * values. Assigned users use the Allocateduser type declared with the task bill list model.
 */
using System;
using System.Collections.Generic;
using System.Web;
using TelriDor.MiniAppService.Dto.Input.Basic;
using Newtonsoft.Json;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetTaskBillByWorkOrder_billdatalist
    {
        public string billid { get; set; }
        public string billcode { get; set; }
        public string billdate { get; set; }
        public string workorderbillid { get; set; }
        public string workorderdetailid { get; set; }
        public string tasksource { get; set; }
        public string productptypeid { get; set; }
        public string productptypecode { get; set; }
        public string productptypename { get; set; }
        public string goodsnumber { get; set; }
        public string producedate { get; set; }
        public string validdate { get; set; }
        public string taskprocessid { get; set; }
        public string taskprocesscode { get; set; }
        public string taskprocessname { get; set; }
        public string reportworkscope { get; set; }
        public string reportworkqtyratio { get; set; }
        public string planbaseqty { get; set; }
        public string completebaseqty { get; set; }
        public string goodbaseqty { get; set; }
        public string defectsbaseqty { get; set; }
        public string complete { get; set; }
        public string completeratio { get; set; }
        /// <summary>
        /// These four times, createtime and updatetime are non-nullable DateTime, so an unset value
        /// reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime planbegintime { get; set; }
        public DateTime planendtime { get; set; }
        public DateTime realitybegintime { get; set; }
        public DateTime realityendtime { get; set; }
        public string billdistributedstate { get; set; }
        public string billoverdue { get; set; }
        public string billpriority { get; set; }
        public string billstate { get; set; }
        public DateTime createtime { get; set; }
        public string createloginid { get; set; }
        public string createloginname { get; set; }
        public string updateloginid { get; set; }
        public string updateloginname { get; set; }
        public DateTime updatetime { get; set; }
        public string comment { get; set; }
        /// <summary>
        /// Unlike allocateduserlist below, this list has no initializer and stays null until set.
        /// </summary>
        public List<Allocateduser> reportworkscopeuserlist { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add users or iterate over it without a null
        /// check.
        /// </summary>
        public List<Allocateduser> allocateduserlist { get; set; } = new List<Allocateduser>();
    }
}
