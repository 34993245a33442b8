using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Grasp
{
    /// <summary>
    /// 获取材料项数据列表接口-入参实体
    /// </summary>
    public class GetBOMBodyReqModel : PublicParam
    {
        /// <summary>
        /// 查询模式------1:查询全部信息                2:仅响应指定编号的信息
        /// </summary>
        public string querymode { get; set; }

        /// <summary>
        /// BOMid
        /// </summary>
        public string bomid { get; set; }

        /// <summary>
        /// 商品ERPP_ID
        /// </summary>
        public string erppid { get; set; }

        /// <summary>
        /// 指定查询的BOMLevelType集合
        /// </summary>
        public string bomleveltype { get; set; }
    }
}
