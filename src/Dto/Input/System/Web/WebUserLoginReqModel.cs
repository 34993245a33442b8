/*
 * A login request carrying company name, user name, password and AGUID as strings, on top of
 * PubReqDataModel.
 */
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebUserLoginReqModel: PubReqDataModel
    {
        public string CompanyName { get; set; }
        public string UserName { get; set; }
        public string PassWord { get; set; }
        public string AGUID { get; set; }
    }
}
