/*
 * Groups process header strings with three child lists on top of PubReqDataModel: ReportWorkScope
 * of LoginID entries, BadProductsList of DefectsID entries and UserDefinedList of ID/value pairs.
 * Each wrapper class holds one or two strings, and every list is null unless assigned.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebAddOrEditProcessesModel : PubReqDataModel
    {

        
        public string Type { get; set; }
        public string ProcessID { get; set; }

        public string ProcessCode { get; set; }

        public string ProcessName { get; set; }

        public List<WebProcessesReportWorkScopeInfo> ReportWorkScope { get; set; }

        /// <summary>
        /// Kept as text like the wage fields below, so a value such as "1.5" has to be parsed by
        /// whatever reads it.
        /// </summary>
        public string ReportWorkQtyRatio { get; set; }
        public List<WebProcessesBadProductsListInfo> BadProductsList { get; set; }

        public string WagePricingWay { get; set; }

        public string WageByHourly { get; set; }

        public string WageByBaseUnit { get; set; }

        public List<WebProcessesUserDefinedListInfo> UserDefinedList { get; set; }

        public string Comment { get; set; }

    }

    public class WebProcessesReportWorkScopeInfo
    {
        public string LoginID { get; set; }
    }

    public class WebProcessesBadProductsListInfo
    {
        public string DefectsID { get; set; }

    }
    public class WebProcessesUserDefinedListInfo
    {
        public string UserDefinedID { get; set; }
        public string UserDefinedValue { get; set; }
    }
}
