using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    /// <summary>
    /// One material requisition bill: a header plus its lines.
    /// </summary>
    public class GetMaterialBillDataResModel
    {
        /// <summary>
        /// Null until it is assigned, because the constructor sets nothing.
        /// </summary>
        public GetMaterialBillDataResModel_billheaddata billheaddata { get; set; }
        /// <summary>
        /// Null until it is assigned, so an empty bill may come back with no list at all.
        /// </summary>
        public List<GetMaterialBillDataResModel_billbodylist> billbodylist { get; set; }
        public GetMaterialBillDataResModel()
        {

        }
    }
    /// <summary>
    /// Requisition bill header. The erp fields record the ERP bill that was generated from it and
    /// that bill's status.
    /// </summary>
    public class GetMaterialBillDataResModel_billheaddata
    {
        /// <summary>
        /// Key of the requisition bill.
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
        /// 动作时间
        /// </summary>        
        public string createtime { get; set; }

        /// <summary>
        /// 动作用户ID
        /// </summary>        
        public string createloginid { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>        
        public string createloginname { get; set; }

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
        /// ptypeitems
        /// </summary>        
        public string ptypeitems { get; set; }

        /// <summary>
        /// billbaseqty
        /// </summary>        
        public string billbaseqty { get; set; }

        /// <summary>
        /// erpbillstatus
        /// </summary>        
        public string erpbillstatus { get; set; }

        /// <summary>
        /// erpbillid
        /// </summary>        
        public string erpbillid { get; set; }

        /// <summary>
        /// generateerptime
        /// </summary>        
        public string generateerptime { get; set; }

        /// <summary>
        /// 备注
        /// </summary>        
        public string comment { get; set; }

        /// <summary>
        /// The constructor sets nothing, so every property starts as null.
        /// </summary>
        public GetMaterialBillDataResModel_billheaddata()
        {

        }
    }
    /// <summary>
    /// One requisition line. detailid refers to the production use detail and calldetailid to the
    /// requisition detail, so they are separate keys.
    /// </summary>
    public class GetMaterialBillDataResModel_billbodylist
    {
        /// <summary>
        /// 生产领料生产用途明细ID
        /// </summary>        
        public string detailid { get; set; }

        /// <summary>
        /// 领料明细ID
        /// </summary>        
        public string calldetailid { get; set; }

        /// <summary>
        /// 物料来源
        /// </summary>        
        public string materialsource { get; set; }

        /// <summary>
        /// 序号
        /// </summary>        
        public string sortnum { get; set; }

        /// <summary>
        /// 物料ID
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
        /// 规格
        /// </summary>        
        public string standard { get; set; }

        /// <summary>
        /// 材质
        /// </summary>        
        public string type { get; set; }

        /// <summary>
        /// 区位
        /// </summary>        
        public string area { get; set; }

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
