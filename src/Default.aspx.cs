/*
 * Defines the Default page on the Carpa script page base; its Initialize override only runs the
 * base initialization.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Carpa.Web.Common;
using Carpa.Web.Script;
using Carpa.Dependency;
using Carpa;

namespace TelriDor.MiniAppService
{
    public class Default : Carpa.Web.Script.Page
    {
        public override void Initialize()
        {
            base.Initialize();
        }
    }
}
