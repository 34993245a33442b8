/*
 * Carries a status code, a message and an optional result back from an API call, with extension
 * helpers that test for success and turn only the result payload into JSON.
 */
using TelriDor.MiniAppService.Dto.Output;
using Newtonsoft.Json;
using System;
using System.Web;

namespace TelriDor.MiniAppService.Dto
{
    [System.Serializable]
    public class ApiResponse
    {
        /// <summary>
        /// 调用接口后，返回的错误信息
        /// </summary>
        /// <param name="code"></param>
        /// <param name="msg"></param>
        /// <param name="result"></param>
        public ApiResponse(ApiCode code, string msg, string result)
        {
            Code = code;
            Msg = msg;
            Result = result;
        }
        public ApiResponse(ApiCode code, string msg, object result)
        {
            Code = code;
            Msg = msg;
            Result = result;
        }
        /// <summary>
        /// Leaves Result null, so ToResultJsonString on such a response returns an empty string.
        /// </summary>
        public ApiResponse(ApiCode code, string msg)
        {
            Code = code;
            Msg = msg;
        }
        /// <summary>
        /// 返回错误代码
        /// </summary>
        public ApiCode Code { get; set; }

        public string Msg { get; set; } = string.Empty;
        /// <summary>
        /// 结果
        /// </summary>
        public object Result { get; set; }
    }
    public static class ApiResponseExtension
    {
        /// <summary>
        /// A null response counts as a failure instead of throwing.
        /// </summary>
        public static bool IsSuccess(this ApiResponse response)
        {
            return response != null && response.Code == ApiCode.Success;
        }
        public static string ToResultJsonString(this ApiResponse response)
        {
            // Only Result is serialised and Code and Msg are dropped, so a string result comes
            // back in JSON quotes, e.g. abc becomes "abc".
            if (response != null && response.Result != null)
            {
                return JsonConvert.SerializeObject(response.Result);
            }
            return string.Empty;
        }
    }
}
