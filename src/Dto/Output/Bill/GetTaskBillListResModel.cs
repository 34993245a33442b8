/*
 * Models a listing of task bills made of a total count, a per-state summary and the bill rows.
 * Every count, quantity and time is a string. Allocateduser is declared at the end of this
 * listing. It is the user entry also referenced by the task bill detail, task bill by work order
 * and work order body process models.
 */
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetTaskBillListResModel 
    {
        /// <summary>
        /// The total is a stored string, not computed from billdatalist, so it can differ from that
        /// list's Count.
        /// </summary>
        public string sumbillcount { get; set; }
        public GetTaskBillSum billstatesummarized { get; set; }
        public List<GetTaskBillList_billdatalist> billdatalist { get; set; }
    }

    /// <summary>
    /// Per-state summary with three counters; unlike the work order summary, it has no canceled
    /// count.
    /// </summary>
    public class GetTaskBillSum
    {
        public string notstartedbillcount { get; set; }
        public string runningbillcount { get; set; }
        public string finishedbillcount { get; set; }
    }

    public class GetTaskBillList_billdatalist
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
        public string producedate { get; set; }
        public string validdate { get; set; }
        public string erpitemid { get; set; }
        public string erpitemname { get; set; }
        public string taskprocessid { get; set; }
        public string taskprocesscode { get; set; }
        public string taskprocessname { get; set; }
        public string reportworkqtyratio { get; set; }
        public string reportworkscope { get; set; }
        public string baseunitname { get; set; }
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
        /// Null until assigned; each entry names one user by loginid and loginname.
        /// </summary>
        public List<Allocateduser> allocateduserlist { get; set; }
    }

    /// <summary>
    /// User entry with a login id, login name and comment. Reportworkuser in the report work scope
    /// model has the same three fields but is a separate type, so values must be copied field by
    /// field between them.
    /// </summary>
    public class Allocateduser
    {
        public string loginid { get; set; }
        public string loginname { get; set; }
        public string comment { get; set; }
    }


}
