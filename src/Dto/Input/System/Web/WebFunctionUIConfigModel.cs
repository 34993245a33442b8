/*
 * Reads and saves per-user column settings of a UI screen. One request names the FunctionUI to
 * read, and the other carries the list of column settings to save.
 */
using System.Collections.Generic;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebGetFunctionUIColumnUserConfigModel : PubReqDataModel
    {

        public string FunctionUI { get; set; }
    }

    public class WebUpdateFunctionUIColumnUserConfigModel : PubReqDataModel
    {
        /// <summary>
        /// This is a plain bool, so it is false unless the caller sets it.
        /// </summary>
        public bool SaveConfigToAllUser { get; set; }

        public List<FunctionUIColumnUserConfigData> FunctionUIColumnUserConfigList { get; set; }
    }

    /// <summary>
    /// Each entry carries its own FunctionUI, so a single save request can hold columns of more
    /// than one screen.
    /// </summary>
    public class FunctionUIColumnUserConfigData
    {
        public string FunctionUI { get; set; }

        public string ColumnID { get; set; }

        public string ColumnName { get; set; }

        public bool Display { get; set; }
    }
}
