/*
 * A plain ConfigKey/ConfigValue string pair; unlike its neighbours it has no base class.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System
{
    public class UserAppConfigModel 
    {
        public string ConfigKey { get; set; }
        public string ConfigValue { get; set; }
    }
}
