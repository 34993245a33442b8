using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Grasp
{
    /// <summary>
    /// 获取商品生产批号列表数据-入参实体
    /// </summary>
    public class GetPTypeGoodsNumberReqModel : PublicParam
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

        /// <summary>
        /// 当前页显示的数据条数
        /// </summary>
        public string pagesize { get; set; }

        /// <summary>
        /// 查看指定页码的数据
        /// </summary>
        public string pagenum { get; set; }
    }
}
