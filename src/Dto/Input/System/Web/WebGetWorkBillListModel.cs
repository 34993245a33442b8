/*
 * Adds bill ID, state, sort, order, search and tab strings, int paging, and two lists to
 * PubReqDataModel. SortDataList holds WebGetWorkBillListModel_SortModel pairs and FilterDataList
 * holds WebGetWorkBillListModel_FilterModel entries, both null unless assigned.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebGetWorkBillListModel : PubReqDataModel
    {

        public string WorkOrderBillID { get; set; }

        public string BillState { get; set; }

        public string Sort { get; set; }
        public string Order { get; set; }

        public string SearchKey { get; set; }

        public string SearchValue { get; set; }

        /// <summary>
        /// Starts as an empty string, so an instance that never sets it reads "" rather than null,
        /// unlike the other strings here.
        /// </summary>
        public string TabSearch { get; set; } = "";

        public int Page { get; set; }

        public int PageSize { get; set; }

        public List<WebGetWorkBillListModel_SortModel> SortDataList { get; set; }
        public List<WebGetWorkBillListModel_FilterModel> FilterDataList { get; set; }
    }

    /// <summary>
    /// One sort entry: the ConfigKey it refers to and an OrderValue string.
    /// </summary>
    public class WebGetWorkBillListModel_SortModel
    {
        public string ConfigKey { get; set; }
        public string OrderValue { get; set; }

    }
    /// <summary>
    /// One filter entry. Value, MinValue/MaxValue, AccuracyValue and BeginTime/EndTime all sit here
    /// side by side as strings; this class does not say which of them a given Type uses.
    /// </summary>
    public class WebGetWorkBillListModel_FilterModel
    {
        public string ConfigKey { get; set; }
        public string TypeValue { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string AccuracyValue { get; set; }
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
    }
}
