// Stand-in for the vendor's cloud services, which can't be had here: the cloud proxy (MiniAppsProxy/<Method>,
// sealed requests), the mini-app backstage (Backstage/<Method>), the registration form service
// (Register/SubmitProductReg) and the registration SOAP service (Registration). Served with the application
// under CloudStandIn/<service>[/<method>] (web.config); the settings MiniAppProxyUrl, WxAppBackstageUrl,
// ProductRegUrl and ProductRegSoapUrl point at it (start.sh writes them to src/standin.config). It keeps every
// request as read while it runs (a GET, e.g. CloudStandIn/Received, replies them as JSON) and accepts
// everything except the registration and activation methods (GetServerRegActivate, RegDogNoUnBind,
// SubmitProductReg), which it always refuses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.CloudServices
{
    public class CloudStandIn : IHttpHandler
    {
        /// <summary>
        /// Every request received: service, method and the request as read.
        /// </summary>
        public static readonly List<object> Received = new List<object>();

        static readonly string Refusal = JsonConvert.SerializeObject(new { ReCode = "0", ReMessage = "注册申请未受理!" });

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            // ~/CloudStandIn/<service>/<method>
            string[] path = context.Request.AppRelativeCurrentExecutionFilePath.Split('/');
            string service = path[2], method = path[path.Length - 1];
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            context.Response.ContentType = service.StartsWith("Regist") ? "text/xml" : "application/json";
            if (context.Request.HttpMethod == "GET")
            {
                lock (Received) context.Response.Write(JsonConvert.SerializeObject(Received));
            }
            else if (service == "MiniAppsProxy")
            {
                // Sealed as MiniAppApiReqModel.EncryModel seals it: EncryptKey = DES(aeskey), ReqData = AES(json, aeskey).
                JObject sealedRequest = JObject.Parse(body);
                string aesKey = Common("DES", "DecryptDES", (string)sealedRequest["EncryptKey"]);
                JObject request = JObject.Parse(Common("AES", "AesDecryptor_Base64", (string)sealedRequest["ReqData"], aesKey, true));
                Keep(service, method, request);
                context.Response.Write(JsonConvert.SerializeObject(new
                {
                    ResCode = method == "RegDogNoUnBind" ? 0 : 1,
                    ResData = method switch
                    {
                        "SubmitServerAccountInfo" => new
                        {
                            FactoryState = "ExistNormal",
                            FactoryData = new { FactoryID = request["FactoryAppID"], FactoryAppKey = request["FactoryAppID"], FactoryCode = request["AccountCode"], FactoryName = request["FactoryName"] }
                        },
                        "GetServerRegActivate" => new { RegActivateState = "DogNoInexistence" },
                        _ => (object)request
                    }
                }));
            }
            else if (service == "Backstage")
            {
                Keep(service, method, JObject.Parse(body));
                context.Response.Write(JsonConvert.SerializeObject(new { ResCode = 1, ResMessage = "" }));
            }
            else if (service == "Register")
            {
                // One form field whose value is the JSON as sent, not URL-encoded; the reply is an .asmx string element.
                Keep(service, method, JObject.Parse(body.Substring(body.IndexOf('=') + 1))["ReqData"]);
                context.Response.Write("<string xmlns=\"http://tempuri.org/\">" + Refusal + "</string>");
            }
            else if (service == "Registration")
            {
                // SOAP 1.1: the body's element names the operation, its children are the arguments.
                XElement call = XDocument.Parse(body).Descendants().First(e => e.Name.LocalName == "Body").Elements().First();
                string operation = call.Name.LocalName;
                Keep(service, operation, call.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value));
                context.Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                    + "<" + operation + "Response xmlns=\"http://tempuri.org/\"><" + operation + "Result>" + Refusal + "</" + operation + "Result></" + operation + "Response>"
                    + "</soap:Body></soap:Envelope>");
            }
        }

        static void Keep(string service, string method, object request)
        {
            lock (Received) Received.Add(new { Service = service, Method = method, Request = request });
        }

        /// <summary>
        /// Calls the application's own crypto (TelriDor.MiniAppService.Common), which this assembly can't
        /// reference.
        /// </summary>
        static string Common(string type, string method, params object[] args)
        {
            Type common = Type.GetType("TelriDor.MiniAppService.Common." + type + ", TelriDor.MiniAppService");
            return (string)common.GetMethod(method).Invoke(null, args);
        }
    }
}
