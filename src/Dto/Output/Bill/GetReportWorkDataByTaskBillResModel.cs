using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    /// <summary>
    /// Work reports filed against one task bill.
    /// </summary>
    public class GetReportWorkDataByTaskBillResModel
    {
        /// <summary>
        /// Null until it is assigned, because the constructor leaves it unset.
        /// </summary>
        public List<ReturnReportWorkDataByTaskBill> billdatalist { get; set; }
        public GetReportWorkDataByTaskBillResModel()
        {

        }
    }
    /// <summary>
    /// One work report on the task. Quantities are given in both the unit and the base unit, and
    /// all of them are strings.
    /// </summary>
    public class ReturnReportWorkDataByTaskBill
    {
        /// <summary>
        /// Key of the report bill.
        /// </summary>
        public string billid { get; set; }

        /// <summary>
        /// 报工单
        /// </summary>        
        public string billcode { get; set; }

        /// <summary>
        /// 报工日期
        /// </summary>        
        public string billdate { get; set; }

        /// <summary>
        /// 工单ID
        /// </summary>        
        public string workorderbillid { get; set; }

        /// <summary>
        /// 任务单ID
        /// </summary>        
        public string taskbillid { get; set; }

        /// <summary>
        /// 工艺流程ID
        /// </summary>        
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
        /// 报工人员ID
        /// </summary>        
        public string productionuserid { get; set; }

        /// <summary>
        /// 报工人员名称
        /// </summary>        
        public string productionusername { get; set; }

        /// <summary>
        /// 报工时间
        /// </summary>        
        public string reportworkbegintime { get; set; }

        /// <summary>
        /// 报工结束时间
        /// </summary>        
        public string reportworkendtime { get; set; }

        /// <summary>
        /// 计量单位ID
        /// </summary>        
        public string ptypeunitid { get; set; }

        /// <summary>
        /// 计量单位
        /// </summary>        
        public string ptypeunitname { get; set; }

        /// <summary>
        /// 良品数量——
        /// </summary>        
        public string goodunitqty { get; set; }

        /// <summary>
        /// 良品基本单位数量
        /// </summary>        
        public string goodbaseqty { get; set; }

        /// <summary>
        /// 不良品数量——
        /// </summary>        
        public string defectsunitqty { get; set; }

        /// <summary>
        /// 不良品基本单位数量
        /// </summary>        
        public string defectsbaseqty { get; set; }

        /// <summary>
        /// 审核状态，0：未审核，1：已审核
        /// </summary>        
        public string billaudit { get; set; }

        /// <summary>
        /// 创建人ID
        /// </summary>        
        public string createloginid { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>        
        public string createloginname { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>        
        public string createtime { get; set; }

        /// <summary>
        /// 修改人ID
        /// </summary>        
        public string updateloginid { get; set; }

        /// <summary>
        /// 修改人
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
