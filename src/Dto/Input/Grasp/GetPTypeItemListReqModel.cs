using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Grasp
{
    /// <summary>
    /// 获取商品规格列表数据-入参实体
    /// </summary>
    public class GetPTypeItemListReqModel : PublicParam
    {
        /// <summary>
        /// ERP商品ID
        /// </summary>
        public string erppid { get; set; }

        /// <summary>
        /// 当前页显示的数据条数
        /// </summary>
        public string pagesize { get; set; } = "10";

        /// <summary>
        /// 查看指定页码的数据
        /// </summary>
        public string pagenum { get; set; } = "1";
    }
}
