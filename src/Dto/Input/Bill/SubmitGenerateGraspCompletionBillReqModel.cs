namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    /// <summary>
    /// Generates a completion bill for one work order. It carries good and defect base quantities
    /// and the wage total, all as strings.
    /// </summary>
    public class SubmitGenerateGraspCompletionBillReqModel : TelriDor.MiniAppService.Dto.Input.Basic.PublicParam
    {
        /// <summary>
        /// 工单Id
        /// </summary>
        public string billid { get; set; }
        /// <summary>
        /// 生产货品
        /// </summary>
        public string productptypeid { get; set; }

        /// <summary>
        /// 良品数量
        /// </summary>
        public string goodbaseqty { get; set; }

        /// <summary>
        /// 不良品数量
        /// </summary>
        public string defectsbaseqty { get; set; }
        /// <summary>
        /// 工资总额
        /// </summary>
        public string wagestotal { get; set; }
    }
}
