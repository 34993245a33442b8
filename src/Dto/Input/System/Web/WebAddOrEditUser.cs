/*
 * Adds user fields to PubReqDataModel: Type, login, mobile, name strings, a password, a role, a
 * comment and five Erp_ strings.
 */
using System;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebAddOrEditUser : PubReqDataModel
    {


        public string Type { get; set; }

        public string UserLoginID { get; set; }

        /// <summary>
        /// The only non-string member; as a bool it reads false when never set, rather than null.
        /// </summary>
        public bool VirtualUser { get; set; }

        public string Mobile { get; set; }

        public string UserName { get; set; }

        public string PassWord { get; set; }

        public string UserRole { get; set; }

        public string RealName { get; set; }

        public string Comment { get; set; }

        public string Erp_UserID { get; set; }

        public string Erp_EID { get; set; }

        public string Erp_DID { get; set; }

        public string Erp_WID { get; set; }

        public string Erp_KID { get; set; }

    }
}
