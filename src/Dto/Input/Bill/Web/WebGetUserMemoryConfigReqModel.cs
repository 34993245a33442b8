/*
 * Request for a user's memory configuration, keyed by MemoryType and MemoryConfig on top of
 * PubReqDataModel.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill.Web
{
    using global::System.Linq.Expressions;

    public class WebGetUserMemoryConfigReqModel : PubReqDataModel
    {
        /// <summary>
        /// 内存配置参照的类型，如COMM，用于区分参照的类型用于后面做扩展，同一个参照的内存配置必须保证此字段一致
        /// </summary>
        public string MemoryType { get; set; }
        public string MemoryConfig { get; set; }
    }
}
