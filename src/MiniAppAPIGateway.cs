/*
 * HTTP handler that wraps each request in an ApiParameter and passes it through the interceptor
 * hooks and the parser. It then invokes the API and writes the reply as JSON. The parser and its
 * ApiManager are static and shared by all requests, and IsReusable lets one handler instance serve
 * many requests. Per-request state therefore lives only in the ApiParameter and the interceptor
 * built for each call.
 */
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Interceptor;
using TelriDor.MiniAppService.Invoker;
using TelriDor.MiniAppService.Management;
using TelriDor.MiniAppService.Parser;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Web;

namespace TelriDor.MiniAppService
{
    /// <summary>
    /// 小程序接口网关（MiniAppAPIGateway.gspx）：验证、解析、调用，写回 JSON
    /// </summary>
    public class MiniAppAPIGateway : IHttpHandler
    {
        private static readonly IApiParser Parser = new ApiParser(new ApiManager());

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            ApiParameter apiParameter = new ApiParameter(context.Request);
            IInterceptor interceptor = new CompositeInterceptor(new List<IInterceptor> { new ValidationInterceptor() });
            object reply = Execute(apiParameter, interceptor);
            context.Response.ContentType = "application/json";
            // StringEnumConverter writes enum values by name, e.g. ApiCode.Error as "Error" rather
            // than 1.
            context.Response.Write(JsonConvert.SerializeObject(reply, new StringEnumConverter()));
        }

        /// <summary>
        /// 任一阶段失败即返回该阶段的验证结果，否则返回调用结果
        /// </summary>
        private static object Execute(ApiParameter apiParameter, IInterceptor interceptor)
        {
            // Stages run in order, each only while no ValidationResult is set. Once one is set,
            // the rest are skipped and its code and message are returned instead of calling the
            // API.
            interceptor.OnParsing(apiParameter);
            if (apiParameter.ValidationResult == null)
            {
                Parser.Parse(apiParameter);
            }
            if (apiParameter.ValidationResult == null)
            {
                interceptor.OnParsed(apiParameter);
            }
            if (apiParameter.ValidationResult == null)
            {
                interceptor.OnInvoking(apiParameter);
            }
            if (apiParameter.ValidationResult != null)
            {
                return new ApiResponse(apiParameter.ValidationResult.Code, apiParameter.ValidationResult.Msg);
            }
            ExecuteResult result = new ApiInvoker().Invoke(apiParameter);
            interceptor.OnInvoked(result);
            return result;
        }
    }
}
