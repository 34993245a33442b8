/*
 * Bundles a reflected method with its parameter array and attribute list as one value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TelriDor.MiniAppService.Dto
{
    public class ApiMethod
    {
        public List<Attribute> Attributes { get; set; }

        public MethodInfo Method { get; set; }

        public ParameterInfo[] Parameters { get; set; }
    }
}
