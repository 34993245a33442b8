using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    /// <summary>
    /// Wrapper for task bills used in batch work reporting.
    /// </summary>
    public class GetBatchReportWorkTaskBillListResModel
    {
        
        /// <summary>
        /// Null until it is assigned. The constructor does not create the list.
        /// </summary>
        public List<GetBatchReportWorkTaskBillList_billDataList> billdatalist { get; set; }

        public GetBatchReportWorkTaskBillListResModel()
        {

        }
    }

    /// <summary>
    /// One task bill row. The quantity, ratio and state fields are all strings and must be parsed
    /// before they are compared or summed.
    /// </summary>
    public class GetBatchReportWorkTaskBillList_billDataList
    {
        /// <summary>
        /// Task bill key. billcode is its readable number.
        /// </summary>
        public string billid { get; set; }

        public string billcode { get; set; }

        /// <summary>
        /// 日期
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
        /// 序号
        /// </summary>        
        public string sortnum { get; set; }

        /// <summary>
        /// 生产用途明细
        /// </summary>        
        public string workorderdetailid { get; set; }

        /// <summary>
        /// 任务来源
        /// </summary>        
        public string tasksource { get; set; }

        /// <summary>
        /// 物料ID
        /// </summary>        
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
        /// 报工系数
        /// </summary>        
        public string reportworkqtyratio { get; set; }

        /// <summary>
        /// 报工人员范围
        /// </summary>        
        public string reportworkscope { get; set; }

        /// <summary>
        /// 基本单位
        /// </summary>        
        public string baseunitname { get; set; }

        /// <summary>
        /// 计划基本数量
        /// </summary>        
        public string planbaseqty { get; set; }

        /// <summary>
        /// 完成基本数量
        /// </summary>        
        public string completebaseqty { get; set; }

        /// <summary>
        /// 良品基本数量
        /// </summary>        
        public string goodbaseqty { get; set; }

        /// <summary>
        /// 不良基本数量
        /// </summary>        
        public string defectsbaseqty { get; set; }

        /// <summary>
        /// 报工进度是否完成
        /// </summary>        
        public string complete { get; set; }

        /// <summary>
        /// 报工完成进度
        /// </summary>        
        public string completeratio { get; set; }

        /// <summary>
        /// 任务单分配状态
        /// </summary>        
        public string billdistributedstate { get; set; }

        /// <summary>
        /// 超时状态
        /// </summary>        
        public string billoverdue { get; set; }

        /// <summary>
        /// 任务单优先级
        /// </summary>        
        public string billpriority { get; set; }

        /// <summary>
        /// 任务单状态
        /// </summary>        
        public string billstate { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>        
        public string createtime { get; set; }

        /// <summary>
        /// 备注
        /// </summary>        
        public string comment { get; set; }

    }
}
