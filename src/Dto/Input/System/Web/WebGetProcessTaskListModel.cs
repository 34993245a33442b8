/*
 * Adds BeginDate and EndDate, both unparsed strings, to the PubReqDataModel properties.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebGetProcessTaskListModel : PubReqDataModel
    {

        public string BeginDate { get; set; }
        public string EndDate { get; set; }
    }
}
