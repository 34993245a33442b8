using System;
using System.Web;

namespace TelriDor.MiniAppService.Dto
{
    /// <summary>
    /// 管理对应的客户端授权token
    /// </summary>
    public class TokenModel
    {
        /// <summary>
        /// APPiD
        /// </summary>
        public string AppId { get; set; }
        /// <summary>
        /// 服务器密钥
        /// </summary>
        public string AppSecret { get; set; }
        /// <summary>
        /// 授权tonken
        /// </summary>
        public string token { get; set; }
        /// <summary>
        /// 失效时间
        /// </summary>
        public DateTime ExpireTime { get; set; }
    }
}
