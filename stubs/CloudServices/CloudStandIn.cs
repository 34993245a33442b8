// Stand-in for the vendor's cloud services, which can't be had here: the cloud proxy (MiniAppsProxy/<Method>,
// sealed requests), the mini-app backstage (Backstage/<Method>), the registration form service
// (Register/SubmitProductReg) and the registration SOAP service (Registration). Served with the application
// under CloudStandIn/<service>[/<method>] (web.config); the settings MiniAppProxyUrl, WxAppBackstageUrl,
// ProductRegUrl and ProductRegSoapUrl point at it (start.sh writes them to src/standin.config). While it runs
// it keeps every request as read (a GET, e.g. CloudStandIn/Received, replies them as JSON) and the factories
// sent to SubmitServerAccountInfo, by FactoryAppID: an id it has not kept is recorded with the fields sent and
// a FactoryID and FactoryAppKey of its own making (FactoryCode is the AccountCode); an id kept with another
// AccountCode is answered "Inconformity" and left as it is; otherwise the record is updated and answered
// "ExistNormal", with the record as kept in FactoryData. DeleteServerAccountInfo forgets the id. Other proxy
// methods are accepted and echoed. It refuses, always, the registration and activation methods
// (GetServerRegActivate, RegDogNoUnBind, SubmitProductReg, the SOAP service), and on the backstage any method
// but those the pages call (SubmitServerMigration, SubmitServerInfo, SubmitServerZT, SubmitServerZTUser).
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

        /// <summary>
        /// The factories sent, by FactoryAppID. A record is replaced, never changed, so a reply can hold it
        /// after the lock.
        /// </summary>
        static readonly Dictionary<string, JObject> Factories = new Dictionary<string, JObject>();

        static readonly string[] BackstageMethods = { "SubmitServerMigration", "SubmitServerInfo", "SubmitServerZT", "SubmitServerZTUser" };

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
                if (method == "DeleteServerAccountInfo")
                {
                    lock (Factories) Factories.Remove((string)request["FactoryAppID"] ?? "");
                }
                context.Response.Write(JsonConvert.SerializeObject(new
                {
                    ResCode = method == "RegDogNoUnBind" ? 0 : 1,
                    ResData = method switch
                    {
                        "SubmitServerAccountInfo" => SubmitServerAccountInfo(request),
                        "GetServerRegActivate" => new { RegActivateState = "DogNoInexistence" },
                        _ => (object)request
                    }
                }));
            }
            else if (service == "Backstage")
            {
                Keep(service, method, JObject.Parse(body));
                bool known = BackstageMethods.Contains(method);
                context.Response.Write(JsonConvert.SerializeObject(new { ResCode = known ? 1 : 0, ResMessage = known ? "" : "未知的方法: " + method }));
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

        /// <summary>
        /// Records the factory sent, or updates it unless it is kept with another AccountCode.
        /// </summary>
        static object SubmitServerAccountInfo(JObject request)
        {
            string id = (string)request["FactoryAppID"] ?? "";
            lock (Factories)
            {
                Factories.TryGetValue(id, out JObject kept);
                if (kept != null && (string)kept["AccountCode"] != (string)request["AccountCode"])
                {
                    return new { FactoryState = "Inconformity", FactoryData = kept };
                }
                JObject factory = (JObject)request.DeepClone();
                factory["FactoryID"] = kept?["FactoryID"] ?? Guid.NewGuid().ToString();
                factory["FactoryAppKey"] = kept?["FactoryAppKey"] ?? Guid.NewGuid().ToString("N");
                factory["FactoryCode"] = factory["AccountCode"];
                return new { FactoryState = "ExistNormal", FactoryData = Factories[id] = factory };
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
