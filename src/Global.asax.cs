/*
 * Configures the application once at start: sets the context names for client width and height,
 * stops data-directory monitoring and adds Carpa web services to the shared IoC container. Errors
 * and shutdown are only logged.
 */
using Carpa.Dependency;
using Carpa.Web;
using Carpa.Web.Common;
using Carpa.Web.Script;
using TelriDor.DbConnection;
using System;

namespace TelriDor.MiniAppService
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            //客户端宽度名称
            Settings.ClientWidthContextName = "ClientWidth";
            //客户端高度名称
            Settings.ClientHeightContextName = "ClientHeight";
            WebUtils.StopMonitorDataDirs();
            CarpaWebInstallerExtension.AddCarpaWeb(IocManager.Instance);

            // Bind the database abstractions to their concrete types in the same container, after
            // the Carpa web setup.
            IocManager.Instance.Register<IConnectionStringProvider, ConnectionStringProvider>();
            IocManager.Instance.Register<IDbContextFactory, SqlDbContextFactory>();
        }

        protected void Application_Error(object sender, EventArgs e)
        {
            WebUtils.LogApplicationError();
        }

        protected void Application_End(object sender, EventArgs e)
        {
            WebUtils.LogApplicationEnd();
        }
    }
}
