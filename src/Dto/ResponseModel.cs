/*
 * Response envelope like ExecuteResult, except that Content is always JSON text because the
 * constructor serialises whatever content is passed.
 */
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using Newtonsoft.Json;
using System.Web;
using System.Xml.Serialization;

namespace TelriDor.MiniAppService.Dto
{
    public class ResponseModel
    {
        /// <summary>
        /// 返回码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 返回信息
        /// </summary>
        public string Msg { get; set; } = string.Empty;
        /// <summary>
        /// 签名
        /// </summary>
        public string Sign { get; set; }
        /// <summary>
        /// 返回内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 带类型构造函数
        /// </summary>
        public ResponseModel(ResCodeEnum code, string msg, string sign, object content)
        {
            // Code holds the enum member's name.
            Code = code.ToString();
            Msg = msg;
            Sign = sign;
            // A null content becomes the text null, and a string content gains JSON quotes, e.g.
            // abc becomes "abc".
            Content = JsonConvert.SerializeObject(content);
        }
    }
}
