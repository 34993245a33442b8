/*
 * Contract for an invoker that runs without arguments and returns an ExecuteResult.
 */
using TelriDor.MiniAppService.Dto;

namespace TelriDor.MiniAppService.Invoker.Basic
{
    public interface IBasicInvoker
    {
        ExecuteResult Invoke();
    }
}
