/*
 * A lower-case loginid and password string pair with no base class.
 */
namespace TelriDor.MiniAppService.Dto.Model
{
    public class Aps_Sys_UserModel
    {
        public string loginid { get; set; }
        public string password { get; set; }
    }
}
