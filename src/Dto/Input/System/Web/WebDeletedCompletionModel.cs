/*
 * Requests deletion of a completion bill, naming it by the same WorkBillID and SysID pair that
 * WebCompletionBillItemModel uses.
 */
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 删除完工单
    /// </summary>
    public class WebDeletedCompletionModel : PubReqDataModel
    {
        public string WorkBillID { get; set; }
        public string SysID { get; set; }
    }
}
