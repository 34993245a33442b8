namespace TelriDor.MiniAppService.Dto.Input.BaseInfo
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Linq.Expressions;

    /// <summary>
    /// Reads a BOM; bomleveltype picks head only or one level down with routing and processes.
    /// </summary>
    public class GetBOMBodyReqModel : PublicParam
    {
        /// <summary>
        /// bom清单单据ID
        /// </summary>
        public string bomid { set; get; }

        /// <summary>
        /// BOM的单据 HeadOnly 查询单头 AllLevel 查询下一级工艺流程+工序
        /// </summary>
        public string bomleveltype { set; get; }
    }
}
