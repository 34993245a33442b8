/*
 * Same password pair as UserModifyPasswordModel, but with lower-case names and PublicParam as the
 * base.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;


namespace TelriDor.MiniAppService.Dto.Input.System
{
    public class UserModifyPasswordReqModel : PublicParam
    {
        public string oldpassword { get; set; }
        public string newpassword { get; set; }
    }
}
