/*
 * One list entry of five strings, where FactoryAppID starts as an empty string rather than null.
 */
namespace TelriDor.MiniAppService.Dto.Output.Selector.Web
{
    public class WebGetZTListResModel
    {
        public string AGUID { get; set; }

        public string DBName { get; set; }

        public string ACode { get; set; }

        public string AName { get; set; }

        public string FactoryAppID { get; set; } = string.Empty;
    }
}
