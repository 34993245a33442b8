using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Grasp
{
    /// <summary>
    /// Wrapper for production task bill body lines.
    /// </summary>
    public class GetManufactureTaskBillBodyListResModel
    {
        /// <summary>
        /// Null until it is assigned. The constructor does not create the list.
        /// </summary>
        public List<GetManufactureTaskBillBodyList_billdata> billdatalist { get; set; }
        public GetManufactureTaskBillBodyListResModel()
        {

        }
    }

    /// <summary>
    /// One line of a production task bill. billid identifies the bill and detailid the line within
    /// it, so a bill with several lines repeats the same billid.
    /// </summary>
    public class GetManufactureTaskBillBodyList_billdata
    {
        /// <summary>
        /// Shared by every line of the same task bill.
        /// </summary>
        public string billid { get; set; }

        /// <summary>
        /// Identifies this line within the bill.
        /// </summary>
        public string detailid { get; set; }

        /// <summary>
        /// 任务单号
        /// </summary>        
        public string billcode { get; set; }

        /// <summary>
        /// 任务日期
        /// </summary>        
        public string billdate { get; set; }

        /// <summary>
        /// ERP key of the material, kept apart from the service's own ptypeid.
        /// </summary>
        public string erppid { get; set; }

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
        /// ERP material item key. goodsnumber, producedate and validdate next to it describe the
        /// batch.
        /// </summary>
        public string erpitemid { get; set; }

        /// <summary>
        /// 物料名称
        /// </summary>        
        public string erpitemname { get; set; }

        /// <summary>
        /// 基本单位ID
        /// </summary>        
        public string baseunitid { get; set; }

        /// <summary>
        /// 基本单位
        /// </summary>        
        public string baseunitname { get; set; }

        /// <summary>
        /// 基本数量
        /// </summary>        
        public string baseqty { get; set; }

        /// <summary>
        /// 产品图片小图链接
        /// </summary>        
        public string productimgsmallurl { get; set; }

        /// <summary>
        /// The constructor sets nothing, so every property starts as null.
        /// </summary>
        public GetManufactureTaskBillBodyList_billdata()
        {

        }
    }
}
