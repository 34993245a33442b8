using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Grasp
{
    /// <summary>
    /// 获取商品部门库存数量列表接口-入参实体
    /// </summary>
    public class GetPTypeWorkShopQtyReqModel : PublicParam
    {
        /// <summary>
        /// ERP部门ID
        /// </summary>
        public string erpwid { get; set; }

        /// <summary>
        /// 生产批号模式-------0：按整单对应生产批号设置                                1：按商品逐行设置生产批号
        /// </summary>
        public string goodsnumbermode { get; set; }

        /// <summary>
        /// 请求的商品的基本信息
        /// </summary>
        public List<GetPTypeWorkShopQty_ReqPType> ptypelist { get; set; }
    }

    /// <summary>
    /// Same shape as ptypelist but without a warehouse ID, because the department comes from erpwid
    /// on the parent request.
    /// </summary>
    public class GetPTypeWorkShopQty_ReqPType
    {
        /// <summary>
        /// ERP商品ID
        /// </summary>
        public string erppid { get; set; }

        /// <summary>
        /// 商品ID
        /// </summary>
        public string ptypeid { get; set; }

        /// <summary>
        /// ERP商品子表ID
        /// </summary>
        public string erpitemid { get; set; }

        /// <summary>
        /// 生产批号（可能会存在相同商品、同仓库、相同规格、不同批号的情况）
        /// </summary>
        public string goodsnumber { get; set; }

        /// <summary>
        /// 生产批号对应的生产日期
        /// </summary>
        public string producedate { get; set; }

        /// <summary>
        /// 生产批号对应的有效日期
        /// </summary>
        public string validdate { get; set; }
    }
}
