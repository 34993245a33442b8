/*
 * Signs a claim dictionary into an HS256 token and, in reverse, verifies a token and keeps only
 * its exp claim. Callers pass the secret themselves; JWT_SECRET is null when the setting is
 * absent.
 */
using JWT;
using JWT.Algorithms;
using JWT.Serializers;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace TelriDor.MiniAppService.Validation
{
    /// <summary>
    /// JWT 生成与解析（HS256），密钥取 web.config 的 JwtSecret 设置
    /// </summary>
    public static class JwtHelper
    {
        public static string JWT_SECRET
        {
            get { return ConfigurationManager.AppSettings["JwtSecret"]; }
        }

        public static string SetJwtEncode(Dictionary<string, object> payload, string secret)
        {
            IJwtEncoder encoder = new JwtEncoder(new HMACSHA256Algorithm(), new JsonNetSerializer(), new JwtBase64UrlEncoder());
            return encoder.Encode(payload, secret);
        }

        /// <summary>
        /// 验证签名后解析出用户信息
        /// </summary>
        public static UserInfo GetJwtDecode(string token, string secret)
        {
            var serializer = new JsonNetSerializer();
            IJwtDecoder decoder = new JwtDecoder(serializer, new JwtValidator(serializer, new UtcDateTimeProvider()), new JwtBase64UrlEncoder());
            // With verify true, decoding throws when the signature doesn't match or the token has
            // expired, so a UserInfo comes back only for a valid token.
            IDictionary<string, object> claims = decoder.DecodeToObject(token, secret, true);
            object exp;
            // Convert.ToInt64 accepts any JSON number, e.g. 42 gives "42". Without exp the field
            // is null, and all other claims are dropped.
            return new UserInfo { exp = claims.TryGetValue("exp", out exp) ? Convert.ToInt64(exp).ToString() : null };
        }

        public class UserInfo
        {
            /// <summary>
            /// 过期时间（Unix 秒）
            /// </summary>
            public string exp { get; set; }
        }
    }
}
