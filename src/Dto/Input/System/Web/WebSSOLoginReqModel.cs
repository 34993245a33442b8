/*
 * Adds lower-case token, key and sign strings to PubReqDataModel. EchLoginModel, declared
 * alongside it, is a separate class of nine strings with no base class; nothing here links the
 * two.
 */
namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebSSOLoginReqModel : PubReqDataModel
    {
        public string token { get; set; }

        public string key { get; set; }

        public string sign { get; set; }


    }

    /// <summary>
    /// Its DBName is its own property, since this class does not derive from PubReqDataModel.
    /// </summary>
    public class EchLoginModel
    {
        public string LoginUserInfo { get; set; }
        public string ProTag { get; set; }
        public string UserName { get; set; }
        public string UserCode { get; set; }
        public string UserToken { get; set; }
        public string Timestamp { get; set; }
        public string DBName { get; set; }
        public string AName { get; set; }
        public string Content { get; set; }
    }
}
