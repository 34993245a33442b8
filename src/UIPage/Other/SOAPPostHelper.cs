/*
 * Calls one operation of a SOAP 1.1 web service directly: builds the envelope, posts it and reads
 * the operation's result text from the reply. The method element and the SOAPAction header both
 * use the fixed ns namespace, so the service must declare its operations there.
 */
using System.Collections;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace TelriDor.MiniAppService.UIPage.Other
{
    /// <summary>
    /// SOAP 1.1 调用 WebService
    /// </summary>
    public static class SOAPPostHelper
    {
        /// <summary>
        /// 调用 WebService 方法，返回 {methodName}Result 的文本
        /// </summary>
        public static string QuerySoapWebService(string url, string methodName, Hashtable args)
        {
            const string ns = "http://tempuri.org/";
            var body = new StringBuilder();
            body.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>");
            body.AppendFormat("<{0} xmlns=\"{1}\">", methodName, ns);
            // One element per argument, in the Hashtable's unspecified order; values are
            // XML-escaped, and a null value gives an empty element.
            foreach (DictionaryEntry arg in args)
            {
                body.AppendFormat("<{0}>{1}</{0}>", arg.Key, SecurityElement.Escape(arg.Value?.ToString()));
            }
            body.AppendFormat("</{0}></soap:Body></soap:Envelope>", methodName);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml;charset=utf-8";
            request.Headers.Add("SOAPAction", "\"" + ns + methodName + "\"");
            byte[] data = Encoding.UTF8.GetBytes(body.ToString());
            // ContentLength is the UTF-8 byte count, larger than the character count for non-ASCII
            // text.
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            var doc = new XmlDocument();
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                doc.Load(stream);
            }
            var manager = new XmlNamespaceManager(doc.NameTable);
            // The result element is in the ns namespace, so the XPath needs a bound prefix. For
            // method Foo it finds the first FooResult anywhere, or returns null.
            manager.AddNamespace("r", ns);
            return doc.SelectSingleNode("//r:" + methodName + "Result", manager)?.InnerText;
        }
    }
}
