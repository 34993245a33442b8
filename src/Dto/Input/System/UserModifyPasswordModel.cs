/*
 * Adds OldPassword and NewPassword strings to the inherited PubReqDataModel properties.
 */
namespace TelriDor.MiniAppService.Dto.Input.System
{
    public class UserModifyPasswordModel : PubReqDataModel
    {
        
        public string OldPassword { get; set; }//旧密码
        public string NewPassword { get; set; }//新密码
    }
}
