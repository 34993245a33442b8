using TelriDor.MiniAppService.Descriptor;
using TelriDor.MiniAppService.Validation;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;

namespace TelriDor.MiniAppService.Dto
{
    /// <summary>
    /// Built from one HTTP request: it keeps the headers and HTTP verb and parses the JSON body
    /// into S3PostParm.
    /// </summary>
    public class ApiParameter
    {
        /// <summary>
        /// 请求方式
        /// </summary>
        public string MethodType { get; set; }
        /// <summary>
        /// 请求json对象
        /// </summary>
        public S3PostParm s3PostParm;
        /// <summary>
        /// 请求头
        /// </summary>
        public NameValueCollection header;

        /// <summary>
        /// 接口请求方法描述
        /// </summary>
        public ApiMethodDescriptor MethodDescriptor { get; set; }

        /// <summary>
        /// 参数验证
        /// </summary>
        public ValidationResult ValidationResult { get; set; }

        /// <summary>
        /// The body stream is read to its end here, so later code in the same request cannot read
        /// it again without rewinding it.
        /// </summary>
        public ApiParameter(HttpRequest request)
        {
            header = request.Headers;

            // This reads HttpContext.Current rather than the request argument, so a request passed
            // in from another context is not where the body comes from.
            using (var writer = new StreamReader(HttpContext.Current.Request.InputStream, Encoding.UTF8))
            {
                // Blocks on the async read; under a synchronization context this can deadlock if
                // the continuation needs the request thread.
                string param = writer.ReadToEndAsync().Result;
                // An empty or blank body deserialises to null.
                s3PostParm = JsonConvert.DeserializeObject<S3PostParm>(param);
            }
            MethodType = request.HttpMethod;
            if (s3PostParm != null && s3PostParm.method != null)
            {
                // Lower-cased so that method names match whatever case the client sends; lookups
                // must use lower-case keys.
                s3PostParm.method = s3PostParm.method.ToLower();
            }
        }

        /// <summary>
        /// Signed request envelope. Content stays an untyped object until the called method binds
        /// it, and version defaults to "1.0" when the client omits it.
        /// </summary>
        public class S3PostParm
        {
            /// <summary>
            /// 请求方法
            /// </summary>
            public string method { get; set; }
            /// <summary>
            /// 服务入口标识
            /// </summary>
            public string appid { get; set; }
            /// <summary>
            /// 字符集
            /// </summary>
            public string charset { get; set; }
            /// <summary>
            /// 签名
            /// </summary>
            public string sign { get; set; }
            /// <summary>
            /// 库标识
            /// </summary>
            public string protag { get; set; }
            /// <summary>
            /// 服务器标识
            /// </summary>
            public string prover { get; set; }
            /// <summary>
            /// 参数
            /// </summary>
            public dynamic content { get; set; }
            /// <summary>
            /// 当前时间戳
            /// </summary>
            public string timestamp { get; set; }
            /// <summary>
            /// 随机码
            /// </summary>
            public string random { get; set; }
            /// <summary>
            /// 版本号
            /// </summary>
            public string version { get; set; } = "1.0";
        }
    }
}
