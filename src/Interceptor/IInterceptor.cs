/*
 * Hooks the gateway calls around one request: before and after parsing, before invoking, after
 * invoking.
 */
using TelriDor.MiniAppService.Dto;

namespace TelriDor.MiniAppService.Interceptor
{
    public interface IInterceptor
    {
        void OnParsing(ApiParameter apiParameter);

        void OnParsed(ApiParameter apiParameter);

        void OnInvoking(ApiParameter apiParameter);

        void OnInvoked(ExecuteResult executeResule);
    }
}
