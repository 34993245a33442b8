/*
 * Request model adding one PTypeID to PubReqDataModel's shared fields.
 */
using System.Web;

namespace TelriDor.MiniAppService.Dto.Input.Selector.Web
{
    public class WebGetSalaryUnitList : PubReqDataModel
    {
        public string PTypeID { get; set; }
    }
}
