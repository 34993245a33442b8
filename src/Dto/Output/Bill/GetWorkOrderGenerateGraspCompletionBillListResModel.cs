/*
 * Lists completion bills for a work order, one entry per bill. Each entry has creator, product and
 * batch data plus good, defective and wages totals.
 */
using System.Collections.Generic;
using System.Web;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetWorkOrderGenerateGraspCompletionBillListResModel
    {
        public List<GetWorkOrderGenerateGraspCompletionBillListResModel_completionbill> completionbilllist { get; set; } 
    }

    public class GetWorkOrderGenerateGraspCompletionBillListResModel_completionbill
    { 
        public string billid { get; set; } 
        public string createtime { get; set; } 
        public string createloginid { get; set; } 
        public string createloginname { get; set; } 
        public string createrealname { get; set; } 
        /// <summary>
        /// erpitemid and the three totals default to "0"; every other field stays null until set.
        /// </summary>
        public string erpitemid { get; set; } = "0"; 
        public string erppid { get; set; } 
        public string ptypeid { get; set; } 
        public string ptypecode { get; set; } 
        public string ptypename { get; set; } 
        public string goodsnumber { get; set; } 
        public string producedate { get; set; } 
        public string validdate { get; set; } 
        public string erpitemname { get; set; } 
        public string goodbaseqty { get; set; } = "0"; 
        public string defectsbaseqty { get; set; } = "0"; 
        /// <summary>
        /// Unlike the other members, wagesTotal has an upper-case T, so code that matches members
        /// by exact name must use that spelling.
        /// </summary>
        public string wagesTotal { get; set; } = "0"; 
        public string comment { get; set; }
    }
}
