/*
 * Web form of a work order submission. It reuses the BillHeadData, BillBodyData,
 * BillHeadUserDefinedData and BillBomMaterials types from the parent Bill namespace, so both
 * request forms share one document layout.
 */
namespace TelriDor.MiniAppService.Dto.Input.Bill.Web
{
    using global::System.Collections.Generic;
    using global::System.Linq.Expressions;

    public class WebSubmitWorkOrderBillDataReqModel : PubReqDataModel
    {
        /// <summary>
        /// 单据数据表头
        /// </summary>
        public BillHeadData billheaddata { get; set; }
        /// <summary>
        /// 单据数据表体
        /// </summary>
        public List<BillBodyData> billbodydata { get; set; }
        /// <summary>
        /// 单据数据表头自定义
        /// </summary>
        public List<BillHeadUserDefinedData> billheaduserdefineddata { get; set; }

        /// <summary>
        /// 生产工单Bom清单数据
        /// </summary>
        public List<BillBomMaterials> billbommaterials { get; set; }
    }
}
