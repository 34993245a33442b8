/*
 * Carries routing header strings on top of PubReqDataModel, plus two child lists. ProcessList
 * holds WebAddOrEditProcessRoutingInfo rows and CustomizeList holds
 * WebAddOrEditProcessRoutingInfoCustomize rows. Both lists stay null unless assigned.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebAddOrEditProcessRoutingModel : PubReqDataModel
    {
        public string Type { get; set; }
        public string RoutingID { get; set; }

        public string RoutingCode { get; set; }

        public string RoutingName { get; set; }
    
        public string Comment { get; set; }

        public List<  WebAddOrEditProcessRoutingInfo > ProcessList { get; set; }

        public List<WebAddOrEditProcessRoutingInfoCustomize> CustomizeList { get; set; }

    }

    public class WebAddOrEditProcessRoutingInfo
    {
        public string sysid { get; set; }

        public string processtype { get; set; }
        public string processid { get; set; }

        public string reportworkqtyratio { get; set; }

        /// <summary>
        /// Every row value is a string, so ordering by rowindex needs numeric parsing: as text "10"
        /// sorts before "9".
        /// </summary>
        public string rowindex { get; set; }

    }

    /// <summary>
    /// One name/value row for CustomizeList; it repeats RoutingID and has its own SysID and SortNum
    /// strings.
    /// </summary>
    public class WebAddOrEditProcessRoutingInfoCustomize
    {
        public string SysID { get; set; }

        public string RoutingID { get; set; }

        public string SortNum { get; set; }

        public string UserDefinedName { get; set; }

        public string UserDefinedValue { get; set; }
    }
}
