/*
 * Type, State and DeletedState strings, plus ProcessIDList of WebStopOrDeletedProcessesInfo items
 * that each carry one ProcessID.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebStopOrDeletedProcessesModel : PubReqDataModel
    {

        public string Type { get; set; }
        public string State { get; set; }

        /// <summary>
        /// A third string next to Type and State; this class gives it no fixed values.
        /// </summary>
        public string DeletedState { get; set; }

        public List<WebStopOrDeletedProcessesInfo> ProcessIDList { get; set; }

    }

    public class WebStopOrDeletedProcessesInfo
    {
        public string ProcessID { get; set; }
    }
}
