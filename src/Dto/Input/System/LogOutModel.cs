/*
 * Adds a Token string to the five PubReqDataModel properties it inherits.
 */
namespace TelriDor.MiniAppService.Dto.Input.System
{
    public class LogOutModel : PubReqDataModel
    {
        public string Token { get; set; }
    }
}
