/*
 * Nests column settings per screen: the result holds a list of entries, each naming a functionui
 * and listing its columns with a display value, all kept as strings.
 */
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.System
{
    public class GetFunctionUIColumnUserConfigResModel
    {
        public List<GetFunctionUIColumnUserConfig_BackList> functionuicolumnconfiglist { get; set; }

    }

    public class GetFunctionUIColumnUserConfig_BackList
    {
        public string functionui { get; set; }
        public List<GetFunctionUIColumnUserConfig_BackList_configjsondata> configjsondata { get; set; }

    }

    public class GetFunctionUIColumnUserConfig_BackList_configjsondata
    {
        public string columnid { get; set; }
        public string display { get; set; }

    }

}
