namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    /// <summary>
    /// BOM materials of one work order, optionally narrowed to one feed process. materialusestatus
    /// takes "1" for not used and "2" for used.
    /// </summary>
    public class GetWorkOrderBomMaterialsReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 工单Id
        /// </summary>
        public string billid { get; set; }

        /// <summary>
        /// 查询模式
        /// </summary>
        public string querymode { get; set; }


        /// <summary>
        ///领料工序id
        /// </summary>
        public string feedprocessid { get; set; }

        /// <summary>
        /// 投料使用状态
        /// 1：未投用
        /// 2：已投用
        /// </summary>
        public string materialusestatus { get; set; }
    }
}
