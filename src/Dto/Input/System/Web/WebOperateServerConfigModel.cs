/*
 * Adds twelve server and account strings to PubReqDataModel, with SysID, StrongBind and SubmitType
 * among them.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebOperateServerConfigModel : PubReqDataModel
    {

        public string SysID { get; set; }

        public string StrongBind { get; set; }

        public string SubmitType { get; set; }

        /// <summary>
        /// Declares FactoryAppID again, which hides the inherited PubReqDataModel.FactoryAppID; the
        /// two are separate storage, and which one is read depends on the static type used to reach
        /// the object.
        /// </summary>
        public string FactoryAppID { get; set; }

        public string FactoryName { get; set; }

        public string Person { get; set; }

        public string Mobile { get; set; }

        public string AccountCode { get; set; }

        public string AccountName { get; set; }

        public string EditionName { get; set; }

        public string ServerUrl { get; set; }

        public string Comment { get; set; }



    }
}
