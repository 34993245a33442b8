/*
 * Adds AssociationObject and AssociationBillFieldLocation strings to PubReqDataModel; unlike
 * WebAddOrEditDefinedInfo, they have no defaults.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebGetAssociationField:PubReqDataModel
    {
        public string AssociationObject { get; set; }
        public string AssociationBillFieldLocation { get; set; }
    }
}
