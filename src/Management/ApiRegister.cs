/*
 * Static lookup tables from a service name to the invoker class that serves it and to its
 * ServiceCode. The static constructor fills both once, on first use of the class, with twelve
 * entries whose keys all carry the prefix "fxminiappservice.". Callers must therefore look up the
 * prefixed name, e.g. "fxminiappservice.webbill" gives WebBillApiInvoker and
 * ServiceCode.WebBillApi.
 */
using TelriDor.MiniAppService.Invoker.BaseInfo;
using TelriDor.MiniAppService.Invoker.Grasp;
using TelriDor.MiniAppService.Invoker.Report;
using TelriDor.MiniAppService.Invoker.Selector;
using TelriDor.MiniAppService.Invoker.System;
using TelriDor.MiniAppService.Invoker.WeChat;
using System;
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Management
{
    /// <summary>
    /// 服务注册表：小写服务名 → 调用器类型、服务编码
    /// </summary>
    public static class ApiRegister
    {
        /// <summary>
        /// Keys use the default comparer, so lookups are case-sensitive.
        /// </summary>
        public static readonly Dictionary<string, Type> _storeServiceType = new Dictionary<string, Type>();

        public static readonly Dictionary<string, ServiceCode> _storeServiceCode = new Dictionary<string, ServiceCode>();

        static ApiRegister()
        {
            Register("system", typeof(SystemApiInvoker), ServiceCode.SystemApi);
            Register("websystem", typeof(WebSystemApiInvoker), ServiceCode.WebSystemApi);
            Register("selector", typeof(SelectorApiInvoker), ServiceCode.SelectorApi);
            Register("webselector", typeof(WebSelectorApiInvoker), ServiceCode.WebSelectorApi);
            Register("bill", typeof(BillApiInvoker), ServiceCode.BillApi);
            Register("webbill", typeof(WebBillApiInvoker), ServiceCode.WebBillApi);
            Register("report", typeof(ReportApiInvoker), ServiceCode.ReportApi);
            Register("wechat", typeof(WeChatApiInvoker), ServiceCode.WeChatApi);
            Register("baseinfo", typeof(BaseInfoApiInvoker), ServiceCode.BaseInfoApi);
            Register("webbaseinfo", typeof(WebBaseInfoApiInvoker), ServiceCode.WebBaseInfoApi);
            Register("grasp", typeof(GraspApiInvoker), ServiceCode.GraspApi);
            Register("webgrasp", typeof(WebGraspApiInvoker), ServiceCode.WebGraspApi);
        }

        private static void Register(string name, Type serviceType, ServiceCode serviceCode)
        {
            // Both tables get the same key for each name. A repeated name makes Add throw inside
            // the static constructor, which leaves the class unusable.
            _storeServiceType.Add("fxminiappservice." + name, serviceType);
            _storeServiceCode.Add("fxminiappservice." + name, serviceCode);
        }
    }
}
