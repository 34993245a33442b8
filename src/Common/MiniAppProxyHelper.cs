/*
 * Sends JSON POST requests and returns the response body as a UTF-8 string. MiniAppProxyPostHelper
 * first calls EncryModel on the request model, serializes it, and posts it to the proxy base URL
 * with the model's Method appended. MiniAppPostHelper posts a ready-made JSON string to any URL,
 * with an optional timeout. Both send the body the same way and read the whole response.
 */
namespace TelriDor.MiniAppService.Common
{
    using TelriDor.MiniAppService.Dto.Input.Proxy;
    using Newtonsoft.Json;
    using System.Configuration;
    using System.IO;
    using System.Net;
    using System.Text;

    public class MiniAppProxyHelper
    {
        /// <summary>
        /// Read once when the type is first used, falling back to the built-in address. Method is
        /// appended by plain concatenation, so a configured value must end with "/".
        /// </summary>
        static string url = ConfigurationManager.AppSettings["MiniAppProxyUrl"] ?? "http://miniapp-proxy.example/api/MiniAppsProxy/";

        /// <summary>
        /// 小程序应用代理接口
        /// </summary>
        /// <param name="miniAppReqModel"></param>
        /// <returns></returns>
        public static string MiniAppProxyPostHelper(MiniAppApiReqModel miniAppReqModel)
        {
            //加密提交数据
            miniAppReqModel.EncryModel();
            string ret = string.Empty;
            // The model is serialized only after EncryModel has run on it.
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url + miniAppReqModel.Method);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json;charset=UTF-8";

            byte[] bt = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(miniAppReqModel));
            // ContentLength is the UTF-8 byte count, not the character count, so multibyte text is
            // sized correctly.
            webRequest.ContentLength = bt.Length;

            using (Stream stream = webRequest.GetRequestStream())
            {
                stream.Write(bt, 0, bt.Length);
                stream.Close();
            }
            // HttpWebRequest throws a WebException when the server answers with an error status,
            // so no body is returned in that case.
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            using (StreamReader sr = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
            {
                ret = sr.ReadToEnd();
            }
            webResponse.Close();
            return ret;
        }


        /// <summary>
        /// 小程序专用post请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        public static string MiniAppPostHelper(string url, string json, int timeOut = 30000)
        {
            string ret = string.Empty;
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json;charset=UTF-8";

            // A timeout of zero or less keeps HttpWebRequest's default timeout of 100 seconds.
            if (timeOut > 0)
            {
                webRequest.Timeout = timeOut;
            }

            byte[] bt = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = bt.Length;

            using (Stream stream = webRequest.GetRequestStream())
            {
                stream.Write(bt, 0, bt.Length);
                stream.Close();
            }

            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            using (StreamReader sr = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
            {
                ret = sr.ReadToEnd();
            }
            webResponse.Close();

            return ret;
        }
    }
}
