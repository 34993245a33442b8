/*
 * Contract that parses a request's ApiParameter into the descriptor of the method to call.
 */
using TelriDor.MiniAppService.Descriptor;
using TelriDor.MiniAppService.Dto;

namespace TelriDor.MiniAppService.Parser
{
    public interface IApiParser
    {
        ApiMethodDescriptor Parse(ApiParameter apiParameter);
    }
}
