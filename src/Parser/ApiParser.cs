/*
 * Turns a request's dotted method string into an ApiMethodDescriptor. The text is split at the
 * last dot into service and method names, the service is resolved through the IApiManager, and the
 * public instance method is found by reflection and cached under the service.method key. Each call
 * builds a fresh descriptor carrying the service type, code and raw request content; any failure
 * sets an error ValidationResult on the request and returns null.
 */
using TelriDor.MiniAppService.Descriptor;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Management;
using TelriDor.MiniAppService.Validation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TelriDor.MiniAppService.Parser
{
    public class ApiParser : IApiParser
    {
        private IApiManager _serviceResolver;
        private ConcurrentDictionary<string, ApiMethod> _methods = new ConcurrentDictionary<string, ApiMethod>();

        public ApiParser(IApiManager serviceResolver)
        {
            _serviceResolver = serviceResolver;
        }

        public ApiMethodDescriptor Parse(ApiParameter apiParameter)
        {
            // Splitting at the last dot lets service names contain dots: "Shop.Order.getlist"
            // gives service "Shop.Order" and method "getlist"; a trailing dot leaves the method
            // name empty and is rejected below.
            int pos = apiParameter.s3PostParm.method.LastIndexOf('.');
            if (pos == -1)
            {
                apiParameter.ValidationResult = new ValidationResult(ApiCode.Error, "解析：请求的Method格式不正确！");
                return null;
            }
            string serviceName = apiParameter.s3PostParm.method.Substring(0, pos);
            string methodName = apiParameter.s3PostParm.method.Substring(pos + 1);
            if (string.IsNullOrEmpty(serviceName) || string.IsNullOrEmpty(methodName))
            {
                apiParameter.ValidationResult = new ValidationResult(ApiCode.Error, "解析：请求的Method格式不正确！");
                return null;
            }

            apiParameter.MethodDescriptor = Parse(serviceName, methodName);

            if (apiParameter.MethodDescriptor == null)
            {
                apiParameter.ValidationResult = new ValidationResult(ApiCode.Error, "解析：请求的Method不存在！");
                return null;
            }

            ParseMethodParameters(apiParameter);
            return apiParameter.MethodDescriptor;
        }

        private ApiMethodDescriptor Parse(string serviceName, string methodName)
        {
            ServiceDescriptor serviceDescriptor = _serviceResolver.GetServiceDescriptor(serviceName);
            // A descriptor without a type, or with a Null code, counts as an unknown service.
            if (serviceDescriptor == null || serviceDescriptor.ServiceType == null || serviceDescriptor.ServiceCode == ServiceCode.Null)
            {
                return null;
            }
            ApiMethod apiMethod;
            ApiMethodDescriptor apiMethodDescriptor;
            string key = serviceName + "." + methodName;
            _methods.TryGetValue(key, out apiMethod);
            if (apiMethod == null)
            {
                MethodInfo[] methods = serviceDescriptor.ServiceType.GetMethods(BindingFlags.Instance | BindingFlags.Public);
                if (methods == null)
                {
                    return null;
                }

                // Only the reflected name is lower-cased, so the requested method name must
                // already be lower case to match; among overloads, the first one GetMethods
                // returns is taken.
                MethodInfo method = methods.FirstOrDefault(item => (item.Name.ToLower() == methodName));
                if (method == null)
                {
                    return null;
                }
                List<Attribute> attributes = method.GetCustomAttributes(false).Cast<Attribute>().ToList();
                ParameterInfo[] parameters = method.GetParameters();
                // TryAdd leaves an existing entry in place if another request cached the same key
                // first; this call still uses its own lookup result.
                _methods.TryAdd(key, new ApiMethod
                {
                    Method = method,
                    Attributes = attributes,
                    Parameters = parameters
                });
                apiMethodDescriptor = new ApiMethodDescriptor
                {
                    Method = method,
                    Attributes = attributes,
                    Parameters = parameters
                };

            }
            else
            {
                // A new descriptor per call keeps the values set below and the request's parameter
                // payload off the shared cached ApiMethod.
                apiMethodDescriptor = new ApiMethodDescriptor(apiMethod);
            }

            apiMethodDescriptor.ServiceType = serviceDescriptor.ServiceType;
            apiMethodDescriptor.ServiceCode = serviceDescriptor.ServiceCode;
            return apiMethodDescriptor;
        }

        private void ParseMethodParameters(ApiParameter apiParameter)
        {
            // The request content is passed through as one object; no binding to the method's
            // individual parameters happens here.
            apiParameter.MethodDescriptor.ParameterValues = apiParameter.s3PostParm.content;
        }

        private bool GetParameterValue(ParameterInfo parameter, Dictionary<string, object> paramterValues, Dictionary<string, string> publicValues, out object value)
        {
            // Lookup order is request values, then public values, then the parameter's declared
            // default; only when none applies does it return false with a null value.
            if (paramterValues != null && paramterValues.ContainsKey(parameter.Name))
            {
                value =paramterValues[parameter.Name];
                return true;
            }

            if (publicValues != null && publicValues.ContainsKey(parameter.Name))
            {
                value = publicValues[parameter.Name];
                return true;
            }

            if (parameter.HasDefaultValue)
            {
                value = parameter.DefaultValue;
                return true;
            }
            value = null;
            return false;

        }
    }
}
