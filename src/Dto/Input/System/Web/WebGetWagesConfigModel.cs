/*
 * Adds five string lists, create and update bounds as strings, IsStop and int paging to
 * PubReqDataModel.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebGetWagesConfigModel : PubReqDataModel
    {

        /// <summary>
        /// Unlike WebAddOrEditWagesConfig, PtypeID, ProcessID and WagePricingWay here are lists, so
        /// one request may carry several values of each; they are null when unset.
        /// </summary>
        public List<string> PtypeID { get; set; }

        public List<string> ProcessID { get; set; }

        public List<string> WagePricingWay { get; set; }

        public List<string> CreateLoginID { get; set; }

        public List<string> UpdateLoginID { get; set; }

        public string CreateBegin { get; set; }

        public string CreateEnd { get; set; }

        public string UpdateBegin { get; set; }

        public string UpdateEnd { get; set; }

        public int Page { get; set; }

        public int PageSize { get; set; }

        public string IsStop { get; set; }


    }
}
