/*
 * Paged search request for work orders on top of PubReqDataModel: a search text, a list of search
 * types that set the search scope, and paging values.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill.Web
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq.Expressions;

    public class WebGetWorkOrderSelectorReqModel : PubReqDataModel
    {
        /// <summary>
        /// 查询内容
        /// </summary>
        public string searchvalue { get; set; }
        /// <summary>
        /// 查询范围
        /// </summary>
        public List<String> searchtypelist { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        public string pagesize { get; set; }
        /// <summary>
        /// 当前页数量
        /// </summary>
        public string pagenum { get; set; }
    }
}
