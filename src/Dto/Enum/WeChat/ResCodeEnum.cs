namespace TelriDor.MiniAppService.Dto.Enum.WeChat
{
    /// <summary>
    /// 返回码；ExecuteResult.Code 保存的是枚举名称
    /// </summary>
    public enum ResCodeEnum
    {
        SUCCESS,
        ERROR,
        NoToken
    }

    /// <summary>
    /// 微信接口错误码
    /// </summary>
    public enum ErrorCodeEnum
    {
    }
}
