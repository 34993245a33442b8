// Stand-in for the ERP host's Carpa web framework (settings, start-up helpers, page base class,
// web-method attribute, plug-in and menu contracts), which can't be had here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Web;
using Carpa.Dependency;

namespace Carpa.Web.Common
{
    public static class Settings
    {
        public static string ClientWidthContextName { get; set; }

        public static string ClientHeightContextName { get; set; }
    }

    public static class WebUtils
    {
        /// <summary>The host watches its data folders for changes; nothing is watched here.</summary>
        public static void StopMonitorDataDirs()
        {
        }

        public static void LogApplicationError()
        {
            Exception error = HttpContext.Current?.Server.GetLastError();
            if (error != null)
            {
                Trace.TraceError(error.ToString());
            }
        }

        public static void LogApplicationEnd()
        {
            Trace.TraceInformation("Application end");
        }
    }
}

namespace Carpa.Web
{
    public static class CarpaWebInstallerExtension
    {
        /// <summary>Registers the web framework's own services; the stand-in has none.</summary>
        public static void AddCarpaWeb(this IIocManager iocManager)
        {
        }
    }
}

namespace Carpa.Web.Script
{
    /// <summary>
    /// Base of the host's pages: Initialize fills Context, which the page handler sends to the client.
    /// </summary>
    public class Page
    {
        public IDictionary<string, object> Context { get; } = new Dictionary<string, object>();

        public virtual void Initialize()
        {
        }
    }
}

namespace Carpa.Web.Ajax
{
    /// <summary>Marks a page method that the client may call.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class WebMethodAttribute : Attribute
    {
    }
}

namespace Carpa.TTGraspS.Extensioins.PlugIn
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PlugInStartupAttribute : Attribute
    {
        public PlugInStartupAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    public interface IPlugInModuleConfiguration
    {
    }

    /// <summary>A plug-in module the host loads: it initialises it and asks it for its menu type.</summary>
    public abstract class PlugInModule
    {
        protected virtual void Initialize(IPlugInModuleConfiguration plugConfiguration)
        {
        }

        protected virtual Type Menu()
        {
            return null;
        }

        /// <summary>What the host does with a module it loads: initialise it and create its menu provider.</summary>
        internal Menus.IPlugInMenus Start(IPlugInModuleConfiguration configuration)
        {
            Initialize(configuration);
            Type menu = Menu();
            return menu == null ? null : (Menus.IPlugInMenus)Activator.CreateInstance(menu);
        }
    }
}

namespace Carpa.TTGraspS.Extensioins.Menus
{
    public interface IPlugInMenus
    {
        DataTable GetData(DataTable dt, int rootID, IDictionary<string, object> settings);

        string PlugInMenuName();
    }
}
