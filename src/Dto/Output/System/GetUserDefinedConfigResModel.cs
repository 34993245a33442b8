/*
 * Returns the settings of user-defined fields, one UserDefinedConfig per field, covering its type,
 * input rules, formatting, guide and hint text, and links to bill fields or base data.
 */
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.System
{
    public class GetUserDefinedConfigResModel
    {
        public List<UserDefinedConfig> userdefinedconfiglist { get; set; }

    }

    public class UserDefinedConfig
    {
        public string sysid { get; set; }
        /// <summary>
        /// rowno, decimals and the flag fields are strings, so callers must parse them before
        /// comparing them as numbers.
        /// </summary>
        public string rowno { get; set; }
        public string userdefinedid { get; set; }
        public string userdefinedname { get; set; }
        public string userdefinedtype { get; set; }
        public string enable { get; set; }
        public string mustinput { get; set; }
        public string multirow { get; set; }
        public string decimals { get; set; }
        public string defaultcurrenttime { get; set; }
        public string datetimeformat { get; set; }
        public string guidetext { get; set; }
        public string hinttext { get; set; }
        /// <summary>
        /// The four association fields start as empty strings, so they serialise as "" when unset,
        /// while the other fields stay null.
        /// </summary>
        public string associationobject { get; set; } = string.Empty;
        public string associationbillfieldlocation { get; set; } = string.Empty;
        public string associationbillfieldid { get; set; } = string.Empty;
        public string associationbaseInfo { get; set; } = string.Empty;
        public string createloginid { get; set; }
        public string createtime { get; set; }
        public string comment { get; set; }

    }

}
