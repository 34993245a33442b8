using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Grasp
{
    /// <summary>
    /// 获取ERPBOM数据接口-入参实体
    /// </summary>
    public class GetPTypeErpBomDataReqModel : PublicParam
    {
        /// <summary>
        /// 单据ERP商品ID
        /// </summary>
        public string erppid { get; set; }

        /// <summary>
        /// 源单类型GRASP统一值
        /// </summary>
        public string sourcebilltype { get; set; }

        /// <summary>
        /// 源单ID
        /// </summary>
        public string sourcebillid { get; set; }

        /// <summary>
        /// 明细ID
        /// </summary>
        public string sourcedetailid { get; set; }

        /// <summary>
        /// 指定查询的BOMLevelType集合
        /// </summary>
        public string bomleveltype { get; set; }
    }
}
