/*
 * IsSaas is text that starts at "0", so an unset flag reads as "0".
 */
namespace TelriDor.MiniAppService.Dto.Output.System
{
    public class TestServerBackModel
    {
        /// <summary>
        /// 是否SaaS
        /// </summary>
        public string IsSaas { get; set; } = "0";
    }
}
