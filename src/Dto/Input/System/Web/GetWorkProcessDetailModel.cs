/*
 * Asks for process detail by naming the bill, its detail row and the process with three string
 * ids, plus the shared PubReqDataModel fields.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 获取工序详情
    /// </summary>
    public class GetWorkProcessDetailModel : PubReqDataModel
    {

        public string WorkOrderBillID { get; set; }

        public string WorkOrderDetailID { get; set; }

        public string ProcessID { get; set; }
    }
}
