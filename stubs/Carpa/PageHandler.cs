// Stand-in for the ERP host's page handler for *.gspx pages and its plug-in loader, which can't be had
// here. The path names the page class (UIPage/Register/PhoneRegister.gspx is the class whose full name
// ends with .UIPage.Register.PhoneRegister); GET creates the page, calls Initialize() and replies its
// Context as JSON; POST with ?method=Name calls that [WebMethod] with the JSON body's arguments, matched
// by parameter name, and replies its result as JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using Carpa.TTGraspS.Extensioins.Menus;
using Carpa.Web.Ajax;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Carpa.Web.Script
{
    public class PageHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string path = context.Request.AppRelativeCurrentExecutionFilePath.TrimStart('~', '/');
            string name = "." + path.Substring(0, path.Length - ".gspx".Length).Replace('/', '.');
            Type pageType = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic)
                .SelectMany(assembly => assembly.GetExportedTypes())
                .FirstOrDefault(type => typeof(Page).IsAssignableFrom(type) && !type.IsAbstract && ("." + type.FullName).EndsWith(name));
            if (pageType == null)
            {
                throw new HttpException(404, "No page " + path);
            }
            var page = (Page)Activator.CreateInstance(pageType);
            object reply;
            string methodName = context.Request.QueryString["method"];
            if (context.Request.HttpMethod == "POST" && !string.IsNullOrEmpty(methodName))
            {
                MethodInfo method = pageType.GetMethods().FirstOrDefault(item => item.Name == methodName && item.IsDefined(typeof(WebMethodAttribute), true));
                if (method == null)
                {
                    throw new HttpException(404, "No web method " + methodName);
                }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                JObject arguments = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
                object[] values = method.GetParameters()
                    .Select(parameter => arguments[parameter.Name] == null ? (parameter.HasDefaultValue ? parameter.DefaultValue : null) : arguments[parameter.Name].ToObject(parameter.ParameterType))
                    .ToArray();
                reply = method.Invoke(page, values);
            }
            else
            {
                page.Initialize();
                reply = page.Context;
            }
            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(reply));
        }
    }
}

namespace Carpa.TTGraspS.Extensioins.PlugIn
{
    /// <summary>
    /// Loads the plug-in modules of the application's assemblies once, as the host does at start-up:
    /// each [PlugInStartup] module is created and initialised, and its menu provider is kept.
    /// </summary>
    public class PlugInHost : IHttpModule
    {
        private static readonly object Sync = new object();

        public static Dictionary<string, IPlugInMenus> Menus { get; } = new Dictionary<string, IPlugInMenus>();

        public void Init(HttpApplication application)
        {
            lock (Sync)
            {
                if (Menus.Count == 0)
                {
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(item => !item.IsDynamic))
                    {
                        Load(assembly);
                    }
                }
            }
        }

        public static void Load(Assembly assembly)
        {
            foreach (Type type in assembly.GetExportedTypes().Where(item => item.IsDefined(typeof(PlugInStartupAttribute), false) && typeof(PlugInModule).IsAssignableFrom(item)))
            {
                var menus = ((PlugInModule)Activator.CreateInstance(type)).Start(new PlugInModuleConfiguration());
                if (menus != null)
                {
                    Menus[menus.PlugInMenuName()] = menus;
                }
            }
        }

        public void Dispose()
        {
        }

        private class PlugInModuleConfiguration : IPlugInModuleConfiguration
        {
        }
    }
}
