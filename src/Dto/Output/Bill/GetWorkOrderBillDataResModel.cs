/*
 * Wraps the full header of one work order bill. It covers the source document, product and unit
 * data, batch and serial switches, and planned and finished quantities. It also holds the
 * schedule, the state, counts of tasks, processes and report bills, and the erpgenerate figures.
 * Every field is a string except createtime and updatetime, which are DateTime and read as
 * DateTime.MinValue when unset.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetWorkOrderBillHeadResModel
    {
        /// <summary>
        /// A single header object, null until assigned; unlike the list model, it carries no body
        /// process rows.
        /// </summary>
        public WorkOrderBillHeadData billheaddata
        {
            get;
            set;
        }
    }

    public class WorkOrderBillHeadData
    {
        public string billid { get; set; }
        public string billsource { get; set; }
        public string sourcebilltype { get; set; }
        public string sourcebillid { get; set; }
        public string sourcedetailid { get; set; }
        public string sourcebillcode { get; set; }
        public string billcode { get; set; }
        public string billdate { get; set; }
        public string strictprocess { get; set; }
        /// <summary>
        /// producterppid sits beside productptypeid. The head model has both, while the list and
        /// selector models carry only productptypeid.
        /// </summary>
        public string producterppid { get; set; }
        public string productptypeid { get; set; }
        public string productptypecode { get; set; }
        public string productptypename { get; set; }
        public string standard { get; set; }
        public string type { get; set; }
        public string area { get; set; }
        public string itemtypeid { get; set; }
        public string costmode { get; set; }
        public string usebatch { get; set; }
        public string useserial { get; set; }
        public string strictserial { get; set; }
        public string baseunitid { get; set; }
        public string baseerpuid { get; set; }
        public string baseunitname { get; set; }
        public string goodsnumber { get; set; }
        public string producedate { get; set; }
        public string validdate { get; set; }
        public string erpitemid { get; set; }
        public string erpitemname { get; set; }
        public string planbaseqty { get; set; }
        public string completebaseqty { get; set; }
        public string goodbaseqty { get; set; }
        public string defectsbaseqty { get; set; }
        public string planbegintime { get; set; }
        public string planendtime { get; set; }
        public string realitybegintime { get; set; }
        public string realityendtime { get; set; }
        public string productimgsmallurl { get; set; }
        public string billoverdue { get; set; }
        public string billpriority { get; set; }
        public string billstate { get; set; }
        /// <summary>
        /// taskqty, processqty and reportworkbillcount are counts held as strings and must be
        /// parsed before any arithmetic.
        /// </summary>
        public string taskqty { get; set; }
        public string processqty { get; set; }
        public string reportworkbillcount { get; set; }
        /// <summary>
        /// The erpgenerate group holds a status plus good, defective and wages totals as strings.
        /// Among the work order bill models, only this head model carries them.
        /// </summary>
        public string erpgeneratestatus { get; set; }
        public string erpgeneratecompletiongoodbaseqty { get; set; }
        public string erpgeneratecompletiondefectsbaseqty { get; set; }
        public string erpgeneratewagestotal { get; set; }
        public string createloginid { get; set; }
        public string createloginname { get; set; }
        /// <summary>
        /// The global:: prefix makes this resolve to System.DateTime even if a local type named
        /// System or DateTime exists.
        /// </summary>
        public global::System.DateTime createtime { get; set; }
        public string updateloginid { get; set; }
        public string updateloginname { get; set; }
        public global::System.DateTime updatetime { get; set; }
        public string comment { get; set; }
    }
}
