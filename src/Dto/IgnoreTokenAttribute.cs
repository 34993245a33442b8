using System;

namespace TelriDor.MiniAppService.Dto
{
    /// <summary>
    /// 特性：忽略token验证
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class IgnoreTokenAttribute : Attribute
    {
    }
}
