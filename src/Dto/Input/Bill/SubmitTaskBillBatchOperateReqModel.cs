/*
 * Describes one batch action over many task bills: the ids to act on, an operation string whose
 * doc comment names cancel, distributed and deleted, and the users it targets. Every value is a
 * plain string or list, with no checks in this file.
 */
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    public class SubmitTaskBillBatchOperateReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 批量进入的任务单中数据
        /// </summary>
        public List<string> taskbillids { get; set; }
        /// <summary>
        /// 批量操作类型 cancel:取消下达、distributed:下达任务、deleted:删除任务
        /// </summary>
        public string batchoperate { get; set; }

        /// <summary>
        /// 批量针对任务单中人员
        /// </summary>
        public List<SubmitTaskBillBatchOperate_allocateduser> allocateduserlist { get; set; }

    }
    /// <summary>
    /// Wraps a single login id so that each allocated user is one list element.
    /// </summary>
    public class SubmitTaskBillBatchOperate_allocateduser
    {
        /// <summary>
        /// 登录账户
        /// </summary>
        public string loginid { get; set; }
    }
}
