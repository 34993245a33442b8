/*
 * Contract that finds the descriptor of a service by its name.
 */
using TelriDor.MiniAppService.Descriptor;

namespace TelriDor.MiniAppService.Management
{
    public interface IApiManager
    {
        ServiceDescriptor GetServiceDescriptor(string serviceName);
    }
}
