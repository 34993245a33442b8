/*
 * Result codes the gateway returns; Success is the zero, default value.
 */
namespace TelriDor.MiniAppService.Dto
{
    /// <summary>
    /// 接口返回码
    /// </summary>
    public enum ApiCode
    {
        Success,
        Error,
        NoToken
    }
}
