/*
 * Contract that runs one API call from its request parameters, returning an ExecuteResult.
 */
using TelriDor.MiniAppService.Dto;

namespace TelriDor.MiniAppService.Invoker
{
    public interface IApiInvoker
    {
        ExecuteResult Invoke(ApiParameter apiParam);
    }
}
