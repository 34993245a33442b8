// Stand-in for the FendeLin SDK, through which the ERP's light API is called; that API can't be had
// here, so every call reports that it is not reachable.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;

namespace FendeLin.SDK.Configs
{
    public static class AppSetting
    {
        /// <summary>Action ids of the light API, from web.config settings of the same name.</summary>
        public static NameValueCollection Options
        {
            get { return ConfigurationManager.AppSettings; }
        }
    }

    public class LogHelper
    {
        public static LogHelper Instance { get; } = new LogHelper();

        public LogHelper Default
        {
            get { return this; }
        }

        public void Error(string message, Exception exception)
        {
            Trace.TraceError(message + Environment.NewLine + exception);
        }
    }
}

namespace FendeLin.SDK.Models.CarpaApi
{
    public class CarpaMiniAppApiModel
    {
        public CarpaMiniAppApiModel()
        {
        }

        public CarpaMiniAppApiModel(bool isSuccess, string msg)
        {
            IsSuccess = isSuccess;
            Msg = msg;
        }

        public bool IsSuccess { get; set; }

        public string Msg { get; set; }
    }
}

namespace FendeLin.SDK.Helpers.WxHelper
{
    using FendeLin.SDK.Models.CarpaApi;

    public static class WxHelper
    {
        public static CarpaMiniAppApiModel ExecApi(string actionId, object req)
        {
            return new CarpaMiniAppApiModel(false, "ERP light API is not reachable: " + actionId);
        }

        public static CarpaMiniAppApiModel ExecApi(string actionId, object req, out dynamic json)
        {
            json = null;
            return ExecApi(actionId, req);
        }
    }
}
