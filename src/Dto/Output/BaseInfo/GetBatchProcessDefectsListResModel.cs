/*
 * Carries a list of defect records in basedatalist, each with six fields. Every field is a plain
 * string, including createtime and isstop, so any date or flag parsing is left to the code that
 * reads them.
 */
using System.Collections.Generic;
using System.Web;

namespace TelriDor.MiniAppService.Dto.Output.BaseInfo
{
    public class GetBatchProcessDefectsListResModel   
    {
        public List<GetBatchProcessDefects> basedatalist { get; set; }
    }

    public class GetBatchProcessDefects
    {
        public string defectsid { get; set; }
        public string defectscode { get; set; }
        public string defectsname { get; set; }
        public string createtime { get; set; }
        public string isstop { get; set; }
        public string comment { get; set; }
    }
}
