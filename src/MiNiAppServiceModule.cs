/*
 * Declares the plug-in module started under the name TelriDor.MiniAppServiceModule; its
 * initialization does nothing and its Menu override points the host at MiNiAppPlugInMenus.
 */
using Carpa.Dependency;
using Carpa.TTGraspS.Extensioins.PlugIn;
using Carpa.Web;
using System;

namespace TelriDor.MiniAppService
{
    [PlugInStartup("TelriDor.MiniAppServiceModule")]
    public class MiNiAppServiceModule : PlugInModule
    {
        public MiNiAppServiceModule()
        {
        }

        protected override void Initialize(IPlugInModuleConfiguration plugConfiguration)
        {
        }

        protected override Type Menu()
        {
            return typeof(MiNiAppPlugInMenus);
        }
    }
}
