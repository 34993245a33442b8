/*
 * Request models built on PubReqDataModel for selector lookups: a flag for showing valid entries,
 * product list filters, product lookup by IDs and routing, and item lookup by erppid.
 */
namespace TelriDor.MiniAppService.Dto.Input.Selector.Web
{
    public class WebGetSelectModel:PubReqDataModel
    {
        /// <summary>
        /// 是否显示有效的
        /// </summary>
        public string Type { get; set; } = "1";
    }

    /// <summary>
    /// 查询列表
    /// </summary>
    public class WebGetPTypeListModel : PubReqDataModel
    {
        /// <summary>
        /// Each filter defaults to an empty string, so an unset filter is sent as "" rather than
        /// null.
        /// </summary>
        public string ParID { get; set; } = string.Empty;
        public string PTypeCode { get; set; } = string.Empty;
        public string PTypeName { get; set; } = string.Empty;
        public string EntryCode { get; set; } = string.Empty;
        public string Area { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string Standard { get; set; } = string.Empty;
    }

    /// <summary>
    /// 通过PTypeIDs查询列表
    /// </summary>
    public class WebGetPTypeByPTypeIDsModel : PubReqDataModel
    {
        /// <summary>
        /// PTypeIDs is a single string, not a list, and has no default, so it stays null when
        /// unset.
        /// </summary>
        public string PTypeIDs { get; set; }
        public string RoutingID { get; set; }
    }

    /// <summary>
    /// 通过工序获取商品列表
    /// </summary>
    public class WebPTypeListByRoutingIDModel : PubReqDataModel
    {
        public string RoutingID { get; set; }
    }

    /// <summary>
    /// 获取商品子表列表
    /// </summary>
    public class WebGetPTypeItemListReqModel: PubReqDataModel
    {
        /// <summary>
        /// ERP商品ID
        /// </summary>
        public string erppid { get; set; }
    }
}
