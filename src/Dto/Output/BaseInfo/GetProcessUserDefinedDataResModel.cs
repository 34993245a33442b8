/*
 * Holds only userdefineddatalist, a list of Userdefineddata that is null unless assigned.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Output.BaseInfo
{
    public class GetProcessUserDefinedDataResModel
    {
        public List<Userdefineddata> userdefineddatalist { get; set; }
    }
}
