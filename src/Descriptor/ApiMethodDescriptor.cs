/*
 * Holds one resolved API call: the reflected method, its attributes and parameters, plus the
 * service type, code and raw parameter payload set later by the parser.
 */
using TelriDor.MiniAppService.Dto;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TelriDor.MiniAppService.Descriptor
{
    /// <summary>
    /// 方法描述器
    /// </summary>
    public class ApiMethodDescriptor
    {
        public MethodInfo Method { get; set; }
        public List<Attribute> Attributes { get; set; }
        public ParameterInfo[] Parameters { get; set; }

        public object ParameterValues { get; set; }

        public Type ServiceType {  get; set; }

        public ServiceCode ServiceCode { get; set; }

        public ApiMethodDescriptor()
        {

        }

        /// <summary>
        /// Takes the cached ApiMethod's references, so the attribute list and parameter array are
        /// shared with the cache entry.
        /// </summary>
        public ApiMethodDescriptor(ApiMethod method)
        {
            this.Method = method.Method;
            this.Attributes= method.Attributes;
            this.Parameters= method.Parameters;
        }
     }
}
