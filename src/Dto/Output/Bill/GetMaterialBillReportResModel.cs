using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    /// <summary>
    /// Flattened report of requisition bills, with one row for each bill line.
    /// </summary>
    public class GetMaterialBillReportResModel
    {

        /// <summary>
        /// Total count of bill lines held as a string. It is a separate value from the number of
        /// rows in billdatalist.
        /// </summary>
        public string sumbilldetailcount { get; set; }

        /// <summary>
        /// Null until it is assigned. The constructor does not create the list.
        /// </summary>
        public List<GetMaterialBillReportResModel_billdatalist> billdatalist { get; set; }

        /// <summary>
        /// The constructor sets nothing, so both properties start as null.
        /// </summary>
        public GetMaterialBillReportResModel()
        {

        }
    }
    /// <summary>
    /// Report row that repeats the bill header fields on each line. Several rows can share the same
    /// billid.
    /// </summary>
    public class GetMaterialBillReportResModel_billdatalist
    {
        /// <summary>
        /// Shared by every line of the same bill.
        /// </summary>
        public string billid { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>        
        public string billtype { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>        
        public string billcode { get; set; }

        /// <summary>
        /// 业务日期
        /// </summary>        
        public string billdate { get; set; }

        /// <summary>
        /// 工单ID
        /// </summary>        
        public string workorderbillid { get; set; }

        /// <summary>
        /// 工单代码
        /// </summary>        
        public string workorderbillcode { get; set; }

        /// <summary>
        /// 仓库ID
        /// </summary>        
        public string ktypeid { get; set; }

        /// <summary>
        /// 仓库erppid
        /// </summary>        
        public string erpkid { get; set; }

        /// <summary>
        /// 仓库名称
        /// </summary>        
        public string ktypename { get; set; }

        /// <summary>
        /// Service-side workshop ID, paired with erpwid.
        /// </summary>
        public string workshopid { get; set; }

        /// <summary>
        /// ERP key of the workshop.
        /// </summary>
        public string erpwid { get; set; }

        /// <summary>
        /// 部门名称
        /// </summary>        
        public string workshopname { get; set; }

        /// <summary>
        /// 领料人ID
        /// </summary>        
        public string applyuserid { get; set; }

        /// <summary>
        /// 领料人名称
        /// </summary>        
        public string applyusername { get; set; }

        /// <summary>
        /// 领料时间
        /// </summary>        
        public string applydatetime { get; set; }

        /// <summary>
        /// 生产领料生产用途明细ID
        /// </summary>        
        public string detailid { get; set; }

        /// <summary>
        /// 物料来源
        /// </summary>        
        public string materialsource { get; set; }

        /// <summary>
        /// Service-side material ID of the line.
        /// </summary>
        public string ptypeid { get; set; }

        /// <summary>
        /// 物料代码
        /// </summary>        
        public string ptypecode { get; set; }

        /// <summary>
        /// 名称
        /// </summary>        
        public string ptypename { get; set; }

        /// <summary>
        /// 物料分类ID
        /// </summary>        
        public string itemtypeid { get; set; }

        /// <summary>
        /// 货号
        /// </summary>        
        public string goodsnumber { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>        
        public string producedate { get; set; }

        /// <summary>
        /// 有效日期
        /// </summary>        
        public string validdate { get; set; }

        /// <summary>
        /// 物料Erpid
        /// </summary>        
        public string erpitemid { get; set; }

        /// <summary>
        /// 物料名称
        /// </summary>        
        public string erpitemname { get; set; }

        /// <summary>
        /// 投料工序ID
        /// </summary>        
        public string feedprocessid { get; set; }

        /// <summary>
        /// 投料工序代码
        /// </summary>        
        public string feedprocesscode { get; set; }

        /// <summary>
        /// 投料工序名称
        /// </summary>        
        public string feedprocessname { get; set; }

        /// <summary>
        /// 基本单位名称
        /// </summary>        
        public string baseunitname { get; set; }

        /// <summary>
        /// 基本单位数量
        /// </summary>        
        public string baseqty { get; set; }

        /// <summary>
        /// 辅助单位数量
        /// </summary>        
        public string auxunitqty { get; set; }

        /// <summary>
        /// 备注
        /// </summary>        
        public string comment { get; set; }

    }
}
