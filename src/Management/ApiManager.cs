/*
 * Resolves a service name to a ServiceDescriptor, building it on first request from the type and
 * code recorded in ApiRegister and caching it in a thread-safe dictionary.
 */
using TelriDor.MiniAppService.Descriptor;
using System;
using System.Collections.Concurrent;

namespace TelriDor.MiniAppService.Management
{
    public class ApiManager : IApiManager
    {
        private ConcurrentDictionary<string, ServiceDescriptor> _store = new ConcurrentDictionary<string, ServiceDescriptor>();
        public ApiManager()
        {
            _store = new ConcurrentDictionary<string, ServiceDescriptor>();


        }

        public ServiceDescriptor GetServiceDescriptor(string serviceName)
        {
            ServiceDescriptor serviceDescriptor;
            _store.TryGetValue(serviceName, out serviceDescriptor);
            if (serviceDescriptor == null )
            {
                Type serviceType;
                ApiRegister._storeServiceType.TryGetValue(serviceName, out serviceType);
                ServiceCode serviceCode = ServiceCode.Null;
                ApiRegister._storeServiceCode.TryGetValue(serviceName, out serviceCode);
                // A descriptor is built and cached only when both a type and a non-Null code are
                // registered; otherwise null is returned and the next call looks again. TryAdd
                // keeps whichever descriptor was stored first.
                if (serviceType != null && serviceCode != ServiceCode.Null)
                {
                    serviceDescriptor = new ServiceDescriptor(serviceType, serviceCode);
                    _store.TryAdd(serviceName, serviceDescriptor);
                }
            }
            return serviceDescriptor;
        }
    }
}
