/*
 * Carries UserDefinedData entries, each an id, a type and a value as strings. Reading a value
 * according to its type is left to callers.
 */
using System.Collections.Generic;
using System.Web;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetWorkOrderUserDefinedDataResModel
    { 
        public List<UserDefinedData> userdefineddatalist { get; set; }
    }

    public class UserDefinedData
    {
        public string userdefinedid { get; set; }
        public string userdefinedtype { get; set; }
        public string userdefinedvalue { get; set; }
    }
}
