/*
 * Adds Type, CopyType and CopyUserID strings and a UserListID list to PubReqDataModel.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebUserLimitCopyModel : PubReqDataModel
    {


        public string Type { get; set; }

        public string CopyType { get; set; }

        /// <summary>
        /// A list of strings, null until assigned; CopyUserID beside it is a single string.
        /// </summary>
        public List<string> UserListID { get; set; }

        public string CopyUserID { get; set; }

    }
}
