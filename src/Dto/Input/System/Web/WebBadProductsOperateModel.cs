/*
 * Adds Type, DefectsID, UserCode, BadProductsName and Comment strings to PubReqDataModel: the same
 * name fields as WebBadProductsModel, but without paging.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebBadProductsOperateModel : PubReqDataModel
    {

        public string Type { get; set; }

        public string DefectsID { get; set; }



        public string UserCode { get; set; }

        public string BadProductsName { get; set; }

        public string Comment { get; set; }

        
    }
}
