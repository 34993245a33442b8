/*
 * Carries one wage configuration's strings on top of PubReqDataModel, plus WageIDList of
 * AddOrEditWagesConfigInfo items that each hold only a WageID.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebAddOrEditWagesConfig : PubReqDataModel
    {

        public string Type { get; set; }

        public string WageID { get; set; }

        public string PtypeID { get; set; }

        public string UnitID { get; set; }

        public string ProcessID { get; set; }

        public string WagePricingWay { get; set; }

        public string WagesPrice { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Sits beside the single WageID property; nothing in this class ties the two together.
        /// </summary>
        public List<AddOrEditWagesConfigInfo> WageIDList { get; set; }

    }

    public class AddOrEditWagesConfigInfo
    {
        public string WageID { get; set; }
    }
}
