namespace TelriDor.MiniAppService.Dto.Input.Grasp.Web
{
    /// <summary>
    /// 获取商品生产批号列表数据-入参实体
    /// </summary>
    public class WebGetPTypeGoodsNumberReqModel : PubReqDataModel
    {
        /// <summary>
        /// ERP商品ID
        /// </summary>
        public string erppid { get; set; }

        /// <summary>
        /// 仓库主栏ID
        /// </summary>
        public string erpkid { get; set; }

        /// <summary>
        /// ERP商品子表ID
        /// </summary>
        public string erpitemid { get; set; }
    }
}
