/*
 * Requests a change to a work order bill's state. It sends the bill id, the new StateVal and a
 * Type string, and SyncTaskState is another string sent alongside them.
 */
using System;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 更新工单状态
    /// </summary>
    public class UpdateWorkBillStateModel: PubReqDataModel
    {

        public string Type { get; set; }

        public string WorkOrderBillID { get; set; }
        public string StateVal { get; set; }
        public string SyncTaskState { get; set; }
    }
}
