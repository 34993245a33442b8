namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Collections.Generic;
    using global::System.Linq.Expressions;

    /// <summary>
    /// Replaces or edits the BOM lines of one bill in a single request.
    /// </summary>
    public class SubmitWorkOrderBomMaterialsReqModel : PublicParam
    {
        /// <summary>
        /// 单据ID
        /// </summary>
        public string billid { get; set; }

        /// <summary>
        /// BOM清单明细
        /// </summary>
        public List<MateriaLlistReqModel> materiallist { get; set; }
    }

    /// <summary>
    /// One BOM line; perbaseqty is counted in the material's stock unit per single product.
    /// </summary>
    public class MateriaLlistReqModel
    {
        /// <summary>
        /// 单据ID
        /// </summary>
        public string billid { get; set; }

        /// <summary>
        /// BOM清单单据行唯一ID
        /// </summary>
        public string sortnum { get; set; }

        /// <summary>
        /// 指定编辑单据行 NoAction:无操作;Create:可编辑单据,传空表示新建;Edit:编辑单据
        /// </summary>
        public string editdetailid { get; set; }

        /// <summary>
        /// 产品ID
        /// </summary>
        public string ptypeid { get; set; }

        /// <summary>
        /// 投料工序ID
        /// </summary>
        public string feedprocessid { get; set; }

        /// <summary>
        /// 产品批号
        /// </summary>
        public string goodsnumber { set; get; }

        /// <summary>
        /// 产品生成日期 格式要求：2022-09-23
        /// </summary>
        public string producedate { set; get; }

        /// <summary>
        /// 产品有效期 格式要求：2022-09-23
        /// </summary>
        public string validdate { set; get; }

        /// <summary>
        /// BOM物料入库单位投入数量
        /// </summary>
        public string perbaseqty { set; get; }

        /// <summary>
        /// ERP物料主单ID
        /// </summary>
        public string erpitemid { set; get; }

        /// <summary>
        /// 备注
        /// </summary>
        public string comment { set; get; }
    }
}
