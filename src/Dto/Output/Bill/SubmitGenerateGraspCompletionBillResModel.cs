/*
 * Returns a result code and message plus the erpbillid and erpbillcode of a generated bill.
 * ResultData here is its own type, distinct from Resultdata in Input.Basic.
 */
using System.Web;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class SubmitGenerateGraspCompletionBillResModel 
    {
        public ResultData resultdata { get; set; }
        public GenerateBillData generatebilldata { get; set; }

        /// <summary>
        /// Both nested objects are created here, so they are non-null right after construction.
        /// </summary>
        public SubmitGenerateGraspCompletionBillResModel()
        {
            resultdata = new ResultData();
            generatebilldata = new GenerateBillData();
        }
    }

    public class ResultData
    {
        public string resultcode { get; set; }
        public string resultmsg { get; set; }
    }

    public class GenerateBillData
    {
        public string erpbillid { get; set; }
        public string erpbillcode { get; set; }
    }
}
