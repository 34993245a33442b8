using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    /// <summary>
    /// Full data of one work report bill.
    /// </summary>
    public class GetReportWorkBillDataResModel
    {
        /// <summary>
        /// Null until it is assigned, because the constructor sets nothing.
        /// </summary>
        public billmaindata billmaindata { get; set; }
        public GetReportWorkBillDataResModel()
        {

        }
    }
    /// <summary>
    /// Work report bill. It holds the task quantities for context and this report's own quantities
    /// in both unit and base terms. billaudit is "0" or "1" as a string.
    /// </summary>
    public class billmaindata
    {
        /// <summary>
        /// Key of the report bill. Its defect rows carry the same value in their billid.
        /// </summary>
        public string billid { get; set; }

        /// <summary>
        /// Readable number of the report bill.
        /// </summary>
        public string billcode { get; set; }

        /// <summary>
        /// billdate
        /// </summary>        
        public string billdate { get; set; }

        /// <summary>
        /// workorderbillid
        /// </summary>        
        public string workorderbillid { get; set; }

        /// <summary>
        /// 工单代号
        /// </summary>        
        public string workorderbillcode { get; set; }

        /// <summary>
        /// taskbillid
        /// </summary>        
        public string taskbillid { get; set; }

        /// <summary>
        /// 任务单代码
        /// </summary>        
        public string taskbillcode { get; set; }

        /// <summary>
        /// taskprocessid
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
        /// taskplanbaseqty
        /// </summary>        
        public string taskplanbaseqty { get; set; }

        /// <summary>
        /// taskgoodbaseqty
        /// </summary>        
        public string taskgoodbaseqty { get; set; }

        /// <summary>
        /// taskdefectsbaseqty
        /// </summary>        
        public string taskdefectsbaseqty { get; set; }

        /// <summary>
        /// productionuserid
        /// </summary>        
        public string productionuserid { get; set; }

        /// <summary>
        /// productionusername
        /// </summary>        
        public string productionusername { get; set; }

        /// <summary>
        /// productptypeid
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
        /// itemtypeid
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
        /// ERP material item key of the reported product.
        /// </summary>
        public string erpitemid { get; set; }

        /// <summary>
        /// 物料名称
        /// </summary>        
        public string erpitemname { get; set; }

        /// <summary>
        /// reportworkbegintime
        /// </summary>        
        public string reportworkbegintime { get; set; }

        /// <summary>
        /// reportworkendtime
        /// </summary>        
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
        /// ptypeunitid
        /// </summary>        
        public string ptypeunitid { get; set; }

        /// <summary>
        /// 计量单位名称
        /// </summary>        
        public string ptypeunitname { get; set; }

        /// <summary>
        /// goodunitqty
        /// </summary>        
        public string goodunitqty { get; set; }

        /// <summary>
        /// goodbaseqty
        /// </summary>        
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
        /// 审核员ID
        /// </summary>        
        public string auditloginid { get; set; }

        /// <summary>
        /// 审核员名称
        /// </summary>        
        public string auditloginname { get; set; }

        /// <summary>
        /// 审核时间
        /// </summary>        
        public string audittime { get; set; }

        /// <summary>
        /// createloginid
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
        /// updateloginid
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

        /// <summary>
        /// Never returns null. The first read creates an empty list when none is set.
        /// </summary>
        public List<reportworkdefectslist> reportworkdefectslist
        {
            get
            {
                // After null is assigned, this check replaces it with a new empty list on the next
                // read. Any items added before that are not carried over.
                if (_reportworkdefectslist == null)
                {
                    _reportworkdefectslist = new List<reportworkdefectslist>();
                }
                return _reportworkdefectslist;
            }
            set
            {
                // The assigned list is stored as given, including null.
                _reportworkdefectslist = value;
            }
        }

        /// <summary>
        /// A private auto-property is used as the backing store. It is not a field, but serializers
        /// that only handle public members will skip it.
        /// </summary>
        private List<reportworkdefectslist> _reportworkdefectslist { get; set; }
    }
    /// <summary>
    /// One defect entry of a work report, recorded for each production user.
    /// </summary>
    public class reportworkdefectslist
    {
        /// <summary>
        /// billid
        /// </summary>        
        public string billid { get; set; }

        /// <summary>
        /// 成员ID
        /// </summary>        
        public string productionuserid { get; set; }

        /// <summary>
        /// 成员名称
        /// </summary>        
        public string productionusername { get; set; }

        /// <summary>
        /// defectsid
        /// </summary>        
        public string defectsid { get; set; }

        /// <summary>
        /// 不良品代码
        /// </summary>        
        public string defectscode { get; set; }

        /// <summary>
        /// 不良品名称
        /// </summary>        
        public string defectsname { get; set; }

        /// <summary>
        /// defectsunitqty
        /// </summary>        
        public string defectsunitqty { get; set; }

        /// <summary>
        /// defectsbaseqty
        /// </summary>        
        public string defectsbaseqty { get; set; }

        /// <summary>
        /// comment
        /// </summary>        
        public string comment { get; set; }

        /// <summary>
        /// The constructor sets nothing, so every property starts as null.
        /// </summary>
        public reportworkdefectslist()
        {

        }
    }
}
