/*
 * Reports the outcome of a batch submission as one entry per task bill. Each entry names its work
 * order, product and process, so it can be matched to the submitted item.
 */
using System.Collections.Generic;
using System.Web;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class SubmitBatchReportWorkBillDataResModel
    {
        public List<SubmitBatchReportWorkBillData_billresult> billresultlist { get; set; }
    }

    public class SubmitBatchReportWorkBillData_billresult
    {
        public string workorderbillid { get; set; }
        public string workorderbillcode { get; set; }
        public string productptypeid { get; set; }
        public string productptypename { get; set; }
        public string taskbillid { get; set; }
        public string taskprocessid { get; set; }
        public string taskprocessname { get; set; }
        /// <summary>
        /// resultcode and resultmsg belong to each entry, so entries in one batch can carry
        /// different outcomes.
        /// </summary>
        public string resultcode { get; set; }
        public string resultmsg { get; set; }
    }
}
