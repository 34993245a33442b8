/*
 * Holds the filters of a paged task bill list request: bill code and state, product, process,
 * scope, distribution and user id lists, quantity ranges, priority, source bill, begin/end pairs
 * for plan, actual, create and update times, and a free search key/value pair.
 */
using System.Collections.Generic;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class GetTaskBillListModel : PubReqDataModel
    {

        /// <summary>
        /// state:提交工单时传工单状态，首页sycstate的值。如果页面上有筛选条件，state不传值或空值
        /// </summary>
        public string DataState { get; set; }
        /// <summary>
        /// State and WorkBillState are separate single strings, while most other filters here are
        /// lists.
        /// </summary>
        public string State { get; set; }

        public string WorkBillCode { get; set; }

        public string WorkBillState { get; set; }

        public List<string> PtypeID { get; set; }
        public string WorkComment { get; set; }
        public string ProcessCode { get; set; }
        public List<string> ProcessID { get; set; }
        public List<string> TaskScope { get; set; }
        public List<string> DistributedID { get; set; }
        /// <summary>
        /// The quantity bounds are ints, so an omitted bound reads as 0.
        /// </summary>
        public int PlanBaseQtyMin { get; set; }
        public int PlanBaseQtyMax { get; set; }
        public int GoodsQtyMin { get; set; }
        public int GoodsQtyMax { get; set; }
        public int DefectsQtyMin { get; set; }
        public int DefectsQtyMax { get; set; }
        public List<string> CreateUserID { get; set; }
        public List<string> UpdateUserID { get; set; }
        public List<string> Priority { get; set; }
        public string SourceBillID { get; set; }
        public string PlanBeginTimeBegin { get; set; }
        public string PlanBeginTimeEnd { get; set; }
        public string PlanEndTimeBegin { get; set; }
        public string PlanEndTimeEnd { get; set; }
        public string RealityBeginTimeBegin { get; set; }
        public string RealityBeginTimeEnd { get; set; }
        public string RealityEndTimeBegin { get; set; }
        public string RealityEndTimeEnd { get; set; }
        public string CreateTimeBegin { get; set; }
        /// <summary>
        /// CreateEndTimeEnd pairs with CreateTimeBegin, and UpdateEndTimeEnd with UpdateTimeBegin.
        /// The names do not mirror each other, so match them by position when mapping.
        /// </summary>
        public string CreateEndTimeEnd { get; set; }
        public string UpdateTimeBegin { get; set; }
        public string UpdateEndTimeEnd { get; set; }
        /// <summary>
        /// SearchKey names the field and SearchValue holds the text to look for, both as strings.
        /// </summary>
        public string SearchKey { get; set; }
        public string SearchValue { get; set; }
        /// <summary>
        /// Page and PageSize have no defaults and read 0 when omitted.
        /// </summary>
        public int Page { get; set; }
        public int PageSize { get; set; }

    }
}
