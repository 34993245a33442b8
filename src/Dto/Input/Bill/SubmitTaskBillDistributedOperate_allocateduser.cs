/*
 * A single allocated user, identified only by login id, with none of the PublicParam fields.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    public class SubmitTaskBillDistributedOperate_allocateduser
    {
        /// <summary>
        /// 登录ID
        /// </summary>
        public string loginid { set; get; }
    }
}
