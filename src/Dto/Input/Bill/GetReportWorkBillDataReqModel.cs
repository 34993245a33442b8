/*
 * Carries the string id of one report-work bill to fetch, plus the inherited PublicParam fields.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    public class GetReportWorkBillDataReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 回报单Id
        /// </summary>
        public string reportworkbillid { get; set; }
    }
}
