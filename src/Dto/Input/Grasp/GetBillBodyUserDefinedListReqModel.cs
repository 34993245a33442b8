using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Grasp
{
    /// <summary>
    /// 获取业务单据表体自定义列数据列表接口-入参实体
    /// </summary>
    public class GetBillBodyUserDefinedListReqModel : PublicParam
    {
        /// <summary>
        /// 源单类型GRASP统一值
        /// </summary>
        public string billtype { get; set; }

        /// <summary>
        /// 源单ID
        /// </summary>
        public string billid { get; set; }

        /// <summary>
        /// 明细ID
        /// </summary>
        public string detailid { get; set; }
    }
}
