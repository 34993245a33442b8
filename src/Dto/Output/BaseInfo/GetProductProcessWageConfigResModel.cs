/*
 * Wraps wageconfiglist, a list of WageConfigListResModel rows that stays null until assigned.
 */
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Output.BaseInfo
{
    public class GetProductProcessWageConfigResModel
    {
        public List<WageConfigListResModel> wageconfiglist { get; set; }

    }

    /// <summary>
    /// One wage row: six strings covering type, ptype, process, unit, pricing way and price, with
    /// the price kept as text.
    /// </summary>
    public class WageConfigListResModel
    {
        public string wagestype { get; set; }
        public string ptypeid { get; set; }
        public string processid { get; set; }
        public string unitid { get; set; }
        public string wagepricingway { get; set; }
        public string wagesprice { get; set; }

    }

}
