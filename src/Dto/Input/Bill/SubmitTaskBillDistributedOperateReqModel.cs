/*
 * Requests a distribute or cancel-distribute action on one task bill, given by its id, together
 * with a list of allocated users. The operation is a free string, and nothing in this file checks
 * it.
 */
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    public class SubmitTaskBillDistributedOperateReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 任务单Id
        /// </summary>
        public string taskbillid { get; set; }

        /// <summary>
        /// 任务单下达操作类型 cancel代表取消下达 下达distributed
        /// </summary>
        public string distributedoperate { get; set; }

        /// <summary>
        /// 任务用户分配列表
        /// </summary>
        public List<SubmitTaskBillDistributedOperate_allocateduser>
          allocateduserlist
        { get; set; }
    }
}
