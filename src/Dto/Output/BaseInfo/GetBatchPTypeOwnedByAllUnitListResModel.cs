/*
 * Carries a list of unit records, each made of four string fields; basedatalist is null until a
 * caller assigns it, so readers must handle a missing list.
 */
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Web;

namespace TelriDor.MiniAppService.Dto.Output.BaseInfo
{
    public class GetBatchPTypeOwnedByAllUnitListResModel
    { 
        public List<GetBatchPTypeOwnedByAllUnit_basedata> basedatalist { get; set; }
    }

    public class GetBatchPTypeOwnedByAllUnit_basedata
    {
        public string unitid { get; set; }
        public string erpuid { get; set; }
        public string unitcode { get; set; }
        public string unitname { get; set; }
    }
}
