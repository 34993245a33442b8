/*
 * Type and State strings, a password, five Erp_ strings and LoginIDList, all on top of
 * PubReqDataModel.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebStopOrDeletedUserModel : PubReqDataModel
    {

        public string Type { get; set; }
        public string State { get; set; }

        /// <summary>
        /// Held as plain text on the object like every other field here.
        /// </summary>
        public string PassWord { get; set; }

        public string Erp_UserID { get; set; }
        public string Erp_EID { get; set; }
        public string Erp_DID { get; set; }
        public string Erp_WID { get; set; }
        public string Erp_KID { get; set; }

        /// <summary>
        /// Each WebStopOrDeletedUserInfo item carries one LoginID; the list is null until assigned.
        /// </summary>
        public List<WebStopOrDeletedUserInfo> LoginIDList { get; set; }

    }

    public class WebStopOrDeletedUserInfo
    {
        public string LoginID { get; set; }
    }
}
