namespace TelriDor.MiniAppService.Common
{
    /// <summary>
    /// RSA签名类型：RSA 为 SHA1，RSA2 为 SHA256
    /// </summary>
    public enum RSAType
    {
        RSA,
        RSA2
    }
}
