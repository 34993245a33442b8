/*
 * Carries coursebilllist, a list of entries. Each entry holds a creation time, a user name, a
 * productioncoursetype string, the related bill and process, good and defective quantities, work
 * time and a comment.
 */
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetWorkOrderProductionCourseResModel
    { 
        public List<ReturnWorkOrderProductionCourse> coursebilllist { get; set; }
    }

    public class ReturnWorkOrderProductionCourse
    {
        public string createtime { get; set; }
        public string username { get; set; }
        public string productioncoursetype { get; set; }
        public string billid { get; set; }
        public string billdate { get; set; }
        public string taskprocessid { get; set; }
        public string taskprocesscode { get; set; }
        public string taskprocessname { get; set; }
        public string goodbaseqty { get; set; }
        public string defectsbaseqty { get; set; }
        /// <summary>
        /// Work time is kept as two separate strings, workhour and workminute, with no combined
        /// total in this type.
        /// </summary>
        public string workhour { get; set; }
        public string workminute { get; set; }
        public string comment { get; set; }
    }

}
