/*
 * Asks for one task bill by its TaskId string, plus the shared PubReqDataModel fields.
 */
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 获取任务中转单据
    /// </summary>
    public class GetTaskBillInfoModel : PubReqDataModel
    {

        public string TaskId { get; set; }
    }
}
