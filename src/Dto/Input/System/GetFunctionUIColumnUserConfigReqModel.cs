/*
 * Extends PublicParam with functionuis, a string list that stays null until it is assigned.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Input.System
{
    public class GetFunctionUIColumnUserConfigReqModel : PublicParam
    {
        public List<string> functionuis { get; set; }
    }
}
