using TelriDor.MiniAppService.Common;
using System;

namespace TelriDor.MiniAppService.Dto.Input.Proxy
{
    /// <summary>
    /// 天探Api统一请求协议
    /// </summary>
    public class MiniAppApiReqModel
    {
        /// <summary>
        /// 方法
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// 日期 yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// 是否加密 0否 1是
        /// </summary>
        public int ReqEncryption { get; set; }

        /// <summary>
        /// 加密的秘钥值
        /// </summary>
        public string EncryptKey { get; set; }

        /// <summary>
        /// 请求业务数据（加密情况下ReqData为不定数据类型 需要先转成字符串然后再加密），格式:Json字符串
        /// </summary>
        public object ReqData { get; set; }

        /// <summary>
        /// 加密方法
        /// </summary>
        /// <returns></returns>
        public void EncryModel()
        {
            //时间
            Date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            //1.加密
            ReqEncryption = 1;

            //1.1产生随机数(32位)作为AES加密key
            var AESKEY = Guid.NewGuid().ToString("N");

            //1.2DES加密
            EncryptKey = DES.EncryptDES(AESKEY);

            //1.3 对data部分使用AES进行加密
            ReqData = AES.AesEncryptor_Base64(ReqData.ToString(), AESKEY);
        }
    }
}
