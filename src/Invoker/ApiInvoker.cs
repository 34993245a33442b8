/*
 * Routes one API call to a handler chosen by the call's service code. Invoke reads the method
 * descriptor inside the parameter, picks the invoker class that matches its ServiceCode, and
 * passes that invoker the descriptor's service type, method name and parameter values. A new
 * invoker is built for every call and this class keeps no state between calls, so the result
 * depends only on the descriptor passed in. A code with no matching case gets an ERROR result
 * instead of an exception.
 */
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;

namespace TelriDor.MiniAppService.Invoker
{
    public class ApiInvoker : IApiInvoker
    {
        /// <summary>
        /// Every case reads apiParam.MethodDescriptor, so a null apiParam or null descriptor throws
        /// NullReferenceException before any invoker runs.
        /// </summary>
        public ExecuteResult Invoke(ApiParameter apiParam)
        {
            // Starts as ERROR so that any ServiceCode value without a case below falls through the
            // switch and returns a failure result rather than null.
            ExecuteResult result = new ExecuteResult(ResCodeEnum.ERROR);
            // Each case hands over the same three descriptor values and differs only in the
            // invoker type, so a new service needs one more case with the same constructor
            // arguments.
            switch (apiParam.MethodDescriptor.ServiceCode)
            {
                // Most services come as a pair of a plain code and a Web code, each mapped to its
                // own invoker class; for example, SystemApi goes to SystemApiInvoker and
                // WebSystemApi goes to WebSystemApiInvoker.
                case ServiceCode.SystemApi:
                    result = new Invoker.System.SystemApiInvoker(apiParam.MethodDescriptor.ServiceType,
                        apiParam.MethodDescriptor.Method.Name,
                        apiParam.MethodDescriptor.ParameterValues).Invoke();
                    break;
                case ServiceCode.WebSystemApi:
                    result = new Invoker.System.WebSystemApiInvoker(apiParam.MethodDescriptor.ServiceType,
                        apiParam.MethodDescriptor.Method.Name,
                        apiParam.MethodDescriptor.ParameterValues).Invoke();
                    break;
                case ServiceCode.SelectorApi:
                    result = new Invoker.Selector.SelectorApiInvoker(apiParam.MethodDescriptor.ServiceType,
                        apiParam.MethodDescriptor.Method.Name,
                        apiParam.MethodDescriptor.ParameterValues).Invoke();
                    break;
                case ServiceCode.WebSelectorApi:
                    result = new Invoker.Selector.WebSelectorApiInvoker(apiParam.MethodDescriptor.ServiceType,
                        apiParam.MethodDescriptor.Method.Name,
                        apiParam.MethodDescriptor.ParameterValues).Invoke();
                    break;
                case ServiceCode.BillApi:
                    result = new Invoker.Selector.BillApiInvoker(apiParam.MethodDescriptor.ServiceType,
                        apiParam.MethodDescriptor.Method.Name,
                        apiParam.MethodDescriptor.ParameterValues).Invoke();
                    break;
                case ServiceCode.WebBillApi:
                    result = new Invoker.Selector.WebBillApiInvoker(apiParam.MethodDescriptor.ServiceType,
                        apiParam.MethodDescriptor.Method.Name,
                        apiParam.MethodDescriptor.ParameterValues).Invoke();
                    break;
                // ReportApi and WeChatApi have no Web counterpart among these cases.
                case ServiceCode.ReportApi:
                    result = new Invoker.Report.ReportApiInvoker(apiParam.MethodDescriptor.ServiceType,
                        apiParam.MethodDescriptor.Method.Name,
                        apiParam.MethodDescriptor.ParameterValues).Invoke();
                    break;
                case ServiceCode.WeChatApi:
                    result = new Invoker.WeChat.WeChatApiInvoker(apiParam.MethodDescriptor.ServiceType,
                        apiParam.MethodDescriptor.Method.Name,
                        apiParam.MethodDescriptor.ParameterValues).Invoke();
                    break;
                case ServiceCode.BaseInfoApi:
                    result = new Invoker.System.BaseInfoApiInvoker(apiParam.MethodDescriptor.ServiceType,
                        apiParam.MethodDescriptor.Method.Name,
                        apiParam.MethodDescriptor.ParameterValues).Invoke();
                    break;
                case ServiceCode.WebBaseInfoApi:
                    result = new Invoker.BaseInfo.WebBaseInfoApiInvoker(apiParam.MethodDescriptor.ServiceType,
                        apiParam.MethodDescriptor.Method.Name,
                        apiParam.MethodDescriptor.ParameterValues).Invoke();
                    break;
                case ServiceCode.GraspApi:
                    result = new Invoker.Grasp.GraspApiInvoker(apiParam.MethodDescriptor.ServiceType,
                        apiParam.MethodDescriptor.Method.Name,
                        apiParam.MethodDescriptor.ParameterValues).Invoke();
                    break;
                case ServiceCode.WebGraspApi:
                    result = new Invoker.Grasp.WebGraspApiInvoker(apiParam.MethodDescriptor.ServiceType,
                        apiParam.MethodDescriptor.Method.Name,
                        apiParam.MethodDescriptor.ParameterValues).Invoke();
                    break;
            }
            // Returns the chosen invoker's result unchanged, or the default ERROR result when no
            // case matched.
            return result;
        }
    }
}
