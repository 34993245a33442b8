/*
 * Adds process ID, code and name strings, two login ID lists, create and update bounds, IsStop and
 * int paging to PubReqDataModel.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebGetProcessesModel : PubReqDataModel
    {


        public string ProcessID { get; set; }

        public string ProcessCode { get; set; }

        public string ProcessName { get; set; }
        /// <summary>
        /// CreateLoginID and UpdateLoginID are lists that are null unless assigned, while the
        /// bounds beside them are plain strings.
        /// </summary>
        public List<string> CreateLoginID { get; set; }

        public string CreateBegin { get; set; }

        public string CreateEnd { get; set; }
        public List<string> UpdateLoginID { get; set; }

        public string UpdateBegin { get; set; }

        public string UpdateEnd { get; set; }



        public string IsStop { get; set; }

        /// <summary>
        /// Page and PageSize read 0 when unset, because they are value-type ints.
        /// </summary>
        public int Page { get; set; }

        public int PageSize { get; set; }

    }
}
