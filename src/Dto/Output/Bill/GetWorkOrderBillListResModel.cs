/*
 * Returns work orders for a listing: a four-state count summary plus one row per work order, with
 * each row nesting its process rows in bodydatalist. Counts, quantities and times are all strings.
 * That includes createtime and updatetime, which are DateTime in the single work order head model.
 * Each row is a narrower version of that head model without the erpgenerate fields.
 */
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetWorkOrderBillListResModel
    {
        /// <summary>
        /// Null until assigned. Its counts are stored values and are not recomputed from
        /// billdatalist.
        /// </summary>
        public ReturnWorkOrderBillSum billstatesummarized
        {
            get;
            set;
        }

        public List<ReturnWorkOrderBillList> billdatalist
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Four per-state counters; the task bill summary has the same first three but no canceled
    /// count.
    /// </summary>
    public class ReturnWorkOrderBillSum
    {
        public string notstartedbillcount { get; set; }
        public string runningbillcount { get; set; }
        public string finishedbillcount { get; set; }
        public string canceledbillcount { get; set; }
    }

    public class ReturnWorkOrderBillList
    {
        public string billid { get; set; }
        public string billsource { get; set; }
        public string sourcebilltype { get; set; }
        public string sourcebillid { get; set; }
        public string sourcedetailid { get; set; }
        public string billcode { get; set; }
        public string billdate { get; set; }
        public string strictprocess { get; set; }
        public string productptypeid { get; set; }
        public string productptypecode { get; set; }
        public string productptypename { get; set; }
        public string standard { get; set; }
        public string type { get; set; }
        public string area { get; set; }
        public string itemtypeid { get; set; }
        public string goodsnumber { get; set; }
        public string producedate { get; set; }
        public string validdate { get; set; }
        public string planbaseqty { get; set; }
        public string completebaseqty { get; set; }
        public string goodbaseqty { get; set; }
        public string defectsbaseqty { get; set; }
        public string erpitemid { get; set; }
        public string erpitemname { get; set; }
        public string baseunitname { get; set; }
        public string planbegintime { get; set; }
        public string planendtime { get; set; }
        public string realitybegintime { get; set; }
        public string realityendtime { get; set; }
        public string productimgsmallurl { get; set; }
        public string billoverdue { get; set; }
        public string billpriority { get; set; }
        public string billstate { get; set; }
        public string taskqty { get; set; }
        public string processqty { get; set; }
        public string createloginid { get; set; }
        public string createloginname { get; set; }
        /// <summary>
        /// createtime and updatetime are strings here, so a value taken from the head model's
        /// DateTime must be formatted first.
        /// </summary>
        public string createtime { get; set; }
        public string updateloginid { get; set; }
        public string updateloginname { get; set; }
        public string updatetime { get; set; }
        public string comment { get; set; }
        /// <summary>
        /// Process rows for this work order, null until assigned. Each row has its own billid
        /// field, and nothing here makes it match the parent's billid.
        /// </summary>
        public List<ReturnWorkOrderBillbodyList> bodydatalist { get; set; }
    }

    /// <summary>
    /// One process step of a work order. sortnum is a string, so sorting it as text puts "10"
    /// before "2" unless it is parsed to a number first.
    /// </summary>
    public class ReturnWorkOrderBillbodyList
    {
        public string billid { get; set; }
        public string detailid { get; set; }
        public string tasksource { get; set; }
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
        /// <summary>
        /// complete and completeratio are stored next to the quantity fields and are not derived
        /// from completebaseqty and planbaseqty.
        /// </summary>
        public string complete { get; set; }
        public string completeratio { get; set; }
        public string planbegintime { get; set; }
        public string planendtime { get; set; }
        public string realitybegintime { get; set; }
        public string realityendtime { get; set; }
        public string comment { get; set; }
    }
}
