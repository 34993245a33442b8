/*
 * Builds the response envelope a handler returns: a code taken from a ResCodeEnum name, a message,
 * a signature and content, through constructors that each fill a different subset of these.
 */
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using System.Web;

namespace TelriDor.MiniAppService.Dto
{
    public class ExecuteResult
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
        public object Content { get; set; }

        /// <summary>
        /// 不带type的构造函数，有code
        /// </summary>
        public ExecuteResult(ResCodeEnum code)
        {
            // Code holds the enum member's name as text, not its number, and Msg keeps its empty
            // default.
            Code = code.ToString();
        }
        /// <summary>
        /// 带返回码和信息的构造函数
        /// </summary>
        public ExecuteResult(ResCodeEnum code, string msg)
        {
            Code = code.ToString();
            Msg = msg;
        }
        /// <summary>
        /// 带类型构造函数
        /// </summary>
        public ExecuteResult(ResCodeEnum code, string msg, string sign, string content)
        {
            Code = code.ToString();
            Msg = msg;
            Sign = sign;
            // A string content is stored as is, unlike ResponseModel, which serialises its content
            // to JSON.
            Content = content;
        }

        /// <summary>
        /// 带类型构造函数 参数也是oject
        /// </summary>
        public ExecuteResult(ResCodeEnum code, string msg, string sign, object content)
        {
            Code = code.ToString();
            Msg = msg;
            Sign = sign;
            Content = content;
        }
        public ExecuteResult(string FailMsg)
        {
            // A lone string is taken as a failure message and sets the ERROR code.
            Code = ResCodeEnum.ERROR.ToString();
            Msg = FailMsg;
        }
        /// <summary>
        /// 获取用户tonken的问题提交返回
        /// </summary>
        public ExecuteResult(string noTokenCode, string FailMsg)
        {
            // Picked by passing two strings, it sets the NoToken code and uses the second string
            // as the message.
            Code = ResCodeEnum.NoToken.ToString();
            Msg = FailMsg;
        }
    }

}
