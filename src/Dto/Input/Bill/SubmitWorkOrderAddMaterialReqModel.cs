namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Linq.Expressions;

    /// <summary>
    /// Adds one material line to a work order; dates go as yyyy-MM-dd text and quantities as
    /// strings.
    /// </summary>
    public class SubmitWorkOrderAddMaterialReqModel : PublicParam
    {
        /// <summary>
        /// 物料领用单ID
        /// </summary>
        public string workorderbillid { set; get; }

        /// <summary>
        /// 产品ID
        /// </summary>
        public string ptypeid { set; get; }

        /// <summary>
        /// 投料工序ID
        /// </summary>
        public string feedprocessid { set; get; }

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
        /// ERP物料主单ID
        /// </summary>
        public string erpitemid { set; get; }

        /// <summary>
        /// 单件投入数量
        /// </summary>
        public string perbaseqty { set; get; }

        /// <summary>
        /// 备注
        /// </summary>
        public string comment { set; get; }
    }
}
