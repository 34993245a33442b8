/*
 * Pairs a registered service type with its service code and lifetime, which defaults to Singleton
 * when the third constructor argument is omitted.
 */
using TelriDor.MiniAppService.Dto;
using System;

namespace TelriDor.MiniAppService.Descriptor
{
    public  class ServiceDescriptor
    {
        public LifeStyle LifeStyle {  get; set; }

        public Type ServiceType { get; set; }

        public ServiceCode ServiceCode { get; set; }

        public ServiceDescriptor(Type serviceType, ServiceCode serviceCode, LifeStyle life = LifeStyle.Singleton)
		{
            
            ServiceType = serviceType;  
            this.ServiceCode = serviceCode;

            LifeStyle = life;
        }
	}
}
