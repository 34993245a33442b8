/*
 * A lower-case label/value string pair with no base class.
 */
namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebResAssociationField
    {
        public string label { get; set; }
        public string value { get; set; }
    }
}
