/*
 * Requests a new state for a task: TaskID, the new StateVal and a Type string, in the same shape
 * that UpdateWorkBillStateModel uses for bills.
 */
using System;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 生产任务状态更新
    /// </summary>
    public class WebUpdateTaskStateModel : PubReqDataModel
    {

        public string Type { get; set; }

        public string TaskID { get; set; }
        public string StateVal { get; set; }
    }
}
