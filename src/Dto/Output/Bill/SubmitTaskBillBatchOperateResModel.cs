/*
 * Lists one result per task bill in a batch operation, each with the bill's id and code and its
 * own result code and message.
 */
using System.Collections.Generic;
using System.Web;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class SubmitTaskBillBatchOperateResModel
    {
        public List<SubmitTaskBillBatchOperate_taskbillid> taskbillidlist { get; set; }
    }

    public class SubmitTaskBillBatchOperate_taskbillid
    {
        public string taskbillid { get; set; }
        public string taskbillcode { get; set; }
        public string resultcode { get; set; }
        public string resultmsg { get; set; } 
    }
}
