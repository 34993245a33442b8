/*
 * Carries one report-work bill id, held in billid, for fetching that bill's user-defined data.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    public class GetReportWorkUserDefinedDataReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 回报单id
        /// </summary>
        public string billid { get; set; }
    }
}
