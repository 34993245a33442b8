/*
 * Four strings plus Page and PageSize on top of PubReqDataModel.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebBadProductsModel : PubReqDataModel
    {

        public string UserCode { get; set; }

        public string BadProductsName { get; set; }

        public string Comment { get; set; }

        public string IsStop { get; set; }

        /// <summary>
        /// Page and PageSize are ints, so when unset they read 0 rather than null.
        /// </summary>
        public int Page { get; set; }

        public int PageSize { get; set; }




    }
}
