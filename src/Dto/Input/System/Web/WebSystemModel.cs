/*
 * Adds nothing, so it exposes exactly the five PubReqDataModel properties.
 */
namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebSystemModel : PubReqDataModel
    {

    }
}
