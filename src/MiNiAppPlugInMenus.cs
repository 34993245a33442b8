/*
 * Supplies the menu plug-in named MiNiAppPlugInMenus; GetData hands back the passed table
 * unchanged and ignores rootID and settings.
 */
using System.Data;
using System.Collections.Generic;
using Carpa.Web;
using Carpa.TTGraspS.Extensioins.Menus;
using Carpa.Dependency;

namespace TelriDor.MiniAppService
{
    public class MiNiAppPlugInMenus : IPlugInMenus
    {
        public DataTable GetData(DataTable dt, int rootID, IDictionary<string, object> settings)
        {
            return dt;
        }


        public string PlugInMenuName()
        {
            return "MiNiAppPlugInMenus";
        }
    }
}
