using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    /// <summary>
    /// Wrapper for a list of work report bills.
    /// </summary>
    public class GetReportWorkBillListResModel
    {
        /// <summary>
        /// Null until it is assigned. The constructor does not create the list.
        /// </summary>
        public List<GetReportWorkBillListBillDataList> billdatalist { get; set; }
        public GetReportWorkBillListResModel()
        {

        }
    }

    /// <summary>
    /// Work report list row. It matches billmaindata without the auditor fields and without defect
    /// details.
    /// </summary>
    public class GetReportWorkBillListBillDataList
    {
        /// <summary>
        /// Key of the report bill.
        /// </summary>
        public string billid { get; set; }

        public string billcode { get; set; }

        /// <summary>
        /// Business date held as a string.
        /// </summary>
        public string billdate { get; set; }

        /// <summary>
        /// workorderbillid, taskbillid and taskprocessid link the report to its work order, task
        /// bill and process.
        /// </summary>
        public string workorderbillid { get; set; }

        /// <summary>
        /// 工单代号
        /// </summary>        
        public string workorderbillcode { get; set; }

        public string taskbillid { get; set; }

        /// <summary>
        /// 任务单代码
        /// </summary>        
        public string taskbillcode { get; set; }

        public string taskprocessid { get; set; }

        /// <summary>
        /// 工艺流程代码
        /// </summary>        
        public string taskprocesscode { get; set; }

        /// <summary>
        /// 工艺流程名称
        /// </summary>        
        public string taskprocessname { get; set; }

        /// <summary>
        /// The production user who did the reported work.
        /// </summary>
        public string productionuserid { get; set; }

        public string productionusername { get; set; }

        public string productptypeid { get; set; }

        /// <summary>
        /// 物料代码
        /// </summary>        
        public string productptypecode { get; set; }

        /// <summary>
        /// 名称
        /// </summary>        
        public string productptypename { get; set; }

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
        /// ERP material item key.
        /// </summary>
        public string erpitemid { get; set; }

        /// <summary>
        /// 物料名称
        /// </summary>        
        public string erpitemname { get; set; }

        /// <summary>
        /// The begin and end times are strings, and there is no check that the end comes after the
        /// begin.
        /// </summary>
        public string reportworkbegintime { get; set; }

        public string reportworkendtime { get; set; }

        /// <summary>
        /// 报工工时
        /// </summary>        
        public string workhour { get; set; }

        /// <summary>
        /// 报工分钟数
        /// </summary>        
        public string workminute { get; set; }

        /// <summary>
        /// Key of the unit used by goodunitqty and defectsunitqty.
        /// </summary>
        public string ptypeunitid { get; set; }

        /// <summary>
        /// 计量单位名称
        /// </summary>        
        public string ptypeunitname { get; set; }

        /// <summary>
        /// Good quantity in that unit, while goodbaseqty is in the base unit.
        /// </summary>
        public string goodunitqty { get; set; }

        public string goodbaseqty { get; set; }

        /// <summary>
        /// 不良品数量（计量单位）
        /// </summary>        
        public string defectsunitqty { get; set; }

        /// <summary>
        /// 不良品数量（基本单位）
        /// </summary>        
        public string defectsbaseqty { get; set; }

        /// <summary>
        /// 计价方式
        /// </summary>        
        public string wagepricingway { get; set; }

        /// <summary>
        /// 计件工资
        /// </summary>        
        public string wagesprice { get; set; }

        /// <summary>
        /// 工资总额
        /// </summary>        
        public string wagestotal { get; set; }

        /// <summary>
        /// 审核状态，0：未审核，1：已审核
        /// </summary>        
        public string billaudit { get; set; }

        /// <summary>
        /// ID of the user who created the bill.
        /// </summary>
        public string createloginid { get; set; }

        /// <summary>
        /// 创建人名称
        /// </summary>        
        public string createloginname { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>        
        public string createtime { get; set; }

        /// <summary>
        /// ID of the user who last changed the bill.
        /// </summary>
        public string updateloginid { get; set; }

        /// <summary>
        /// 修改人名称
        /// </summary>        
        public string updateloginname { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>        
        public string updatetime { get; set; }

        /// <summary>
        /// 备注
        /// </summary>        
        public string comment { get; set; }
    }
}
