/*
 * Pairs Type and State strings with IDList, a list of WebDeletedOrStopBadProductsInfo items, each
 * holding one DefectsID string.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebDeletedOrStopBadProductsModel : PubReqDataModel
    {

        public string Type { get; set; }

        public string State { get; set; }
        

        public List<WebDeletedOrStopBadProductsInfo> IDList { get; set; }
    }

    /// <summary>
    /// Item type for IDList; the list itself stays null until assigned.
    /// </summary>
    public class WebDeletedOrStopBadProductsInfo { 
        public string DefectsID { get; set; }
    }
}
