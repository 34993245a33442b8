/*
 * Request model carrying a list of task-bill entries plus the shared fields from PublicParam.
 */
using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    /// <summary>
    /// 批量获取生产任务单操作人员接口-入参实体
    /// </summary>
    public class BatchSubmitTaskBillOperateReqModel : PublicParam
    {
        /// <summary>
        /// No default list is created, so this stays null unless the caller sets it.
        /// </summary>
        public List< BatchSubmitTaskBillOperate_taskbill> taskbilllist { get; set; }
    }
}
