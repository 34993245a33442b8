// Stand-in for the ERP host's TelriDor.Web (signed-in session, service locator, page and data-provider
// base classes), which can't be had here. The session is read from web.config settings.
using System;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using Carpa.Dependency;

namespace TelriDor.Web
{
    /// <summary>The logged-in ERP session: company, account-set database and employee.</summary>
    public static class SessionManager
    {
        public static long CompanyID
        {
            get { return long.Parse(ConfigurationManager.AppSettings["SessionCompanyID"] ?? "0"); }
        }

        public static string DataBase
        {
            get { return ConfigurationManager.AppSettings["SessionDataBase"]; }
        }

        public static string EID
        {
            get { return ConfigurationManager.AppSettings["SessionEID"]; }
        }
    }
}

namespace TelriDor.Web.FrameWorks
{
    public static class IocInstance
    {
        public static T Resolve<T>()
        {
            return IocManager.Instance.Resolve<T>();
        }

        public static T Resolve<T>(string name)
        {
            return IocManager.Instance.Resolve<T>();
        }
    }

    public static class MyHelper
    {
        /// <summary>The host shows a message box on the client; here the message is traced.</summary>
        public static void MyMessageBox(string msg, string title, string icon = null)
        {
            Trace.TraceWarning(title + ": " + msg);
        }
    }
}

namespace TelriDor.Web.Core.Pages
{
    [Serializable]
    public class PageBaseParams
    {
    }

    /// <summary>A page with its query parameters.</summary>
    public class ParamsPagerController<TParams> : Carpa.Web.Script.Page where TParams : PageBaseParams, new()
    {
        protected TParams pageParams = new TParams();
    }
}

namespace TelriDor.Web.Core.DataProviderQuery
{
    /// <summary>A grid's data: all rows of Query, held in memory.</summary>
    [Serializable]
    public abstract class MemoryDataProviderBase<TParams>
    {
        protected TParams queryParams;

        /// <summary>The connection-string getter is the host's; Query opens its own connection here.</summary>
        protected MemoryDataProviderBase(Func<string> connectionString, TParams queryParams, bool autoLoad)
        {
            this.queryParams = queryParams;
        }

        protected abstract DataTable Query();

        public virtual void SetQueryParams(TParams queryParams)
        {
            this.queryParams = queryParams;
        }

        /// <summary>The rows the grid shows.</summary>
        public DataTable Rows
        {
            get { return Query(); }
        }
    }
}
