using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    /// <summary>
    /// Paged lookup for choices in the slip view conditions. baseinfo is a fuzzy match on code,
    /// number or name. searchtype says which kind of value searchvalue holds, so the two are sent
    /// together.
    /// </summary>
    public class GetMaterialBillViewQueryConditionInfoReqModel : PublicParam
    {
        /// <summary>
        /// 物料自定义单编码或编号或名称--关键信息 模糊查询值
        /// </summary>
        public string baseinfo { get; set; }

        /// <summary>
        /// 当前页返回多少了记录
        /// </summary>
        public string pagesize { get; set; }

        /// <summary>
        /// 第几页
        /// </summary>
        public string pagenum { get; set; }

        /// <summary>
        /// 查询类型
        /// </summary>
        public string searchtype { get; set; }
        /// <summary>
        /// 查询值---具体类型关联到模糊查询具体类型值
        /// </summary>
        public string searchvalue { get; set; }

    }
}
