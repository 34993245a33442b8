/*
 * Holds two sets of good, defective and wages totals for a work order, one under reportworkdata
 * and one under erpgeneratecompletiondata. The two nested types are distinct but have the same
 * shape and defaults.
 */
namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetWorkOrderDataOfWaitGenerateGraspBillResModel
    {
        public GetWorkOrderDataOfWaitGenerateGraspBill_reportworkdata reportworkdata { get; set; }
        public GetWorkOrderDataOfWaitGenerateGraspBill_erpgeneratecompletiondata erpgeneratecompletiondata { get; set; }

        /// <summary>
        /// Creates both nested objects, so neither is null after construction unless a caller later
        /// sets it to null.
        /// </summary>
        public GetWorkOrderDataOfWaitGenerateGraspBillResModel()
        {
            reportworkdata = new GetWorkOrderDataOfWaitGenerateGraspBill_reportworkdata();
            erpgeneratecompletiondata = new GetWorkOrderDataOfWaitGenerateGraspBill_erpgeneratecompletiondata(); 
        }
    }

    public class GetWorkOrderDataOfWaitGenerateGraspBill_reportworkdata
    {
        /// <summary>
        /// Each total defaults to the string "0", so a fresh instance reports zero rather than
        /// null.
        /// </summary>
        public string goodbaseqty { get; set; } = "0"; 
        public string defectsbaseqty { get; set; } = "0"; 
        public string wagestotal { get; set; } = "0"; 
    }

    public class GetWorkOrderDataOfWaitGenerateGraspBill_erpgeneratecompletiondata
    {
        public string goodbaseqty { get; set; } = "0";
        public string defectsbaseqty { get; set; }  = "0";
        public string wagestotal { get; set; }  = "0";
    }

}
