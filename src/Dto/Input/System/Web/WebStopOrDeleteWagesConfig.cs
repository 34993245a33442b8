/*
 * Type and State strings plus WageIDList, whose WebStopOrDeleteWagesConfigInfo items each hold one
 * WageID string; the list is null until assigned.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebStopOrDeleteWagesConfig : PubReqDataModel
    {

        public string Type { get; set; }
        public string State { get; set; }

        public List<WebStopOrDeleteWagesConfigInfo> WageIDList { get; set; }

    }

    public class WebStopOrDeleteWagesConfigInfo
    {
        public string WageID { get; set; }
    }
}
