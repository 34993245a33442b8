/*
 * Validation step that unseals the request body: the decrypted JSON replaces the ciphertext in
 * content and becomes the method's parameter values.
 */
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using Newtonsoft.Json.Linq;
using System;

namespace TelriDor.MiniAppService.Validation
{
    /// <summary>
    /// 签名验证：sign 经 DES 解密得到本次请求的 AES 密钥，再用它解密 content
    /// </summary>
    public class SignCheckValidation : IValidation
    {
        public ValidationResult Validate(ApiParameter parameter)
        {
            // Any failure here, such as bad Base64, a wrong key, invalid JSON or a
            // MethodDescriptor not yet set, gives the same failure message.
            try
            {
                string key = DES.DecryptDES(parameter.s3PostParm.sign);
                string json = AES.AesDecryptor_Base64(Convert.ToString(parameter.s3PostParm.content), key);
                if (string.IsNullOrEmpty(json))
                {
                    return new ValidationResult(ApiCode.Error, "签名验证失败！");
                }
                parameter.s3PostParm.content = JObject.Parse(json);
                parameter.MethodDescriptor.ParameterValues = parameter.s3PostParm.content;
                return ValidationResult.Empty;
            }
            catch (Exception)
            {
                return new ValidationResult(ApiCode.Error, "签名验证失败！");
            }
        }
    }
}
