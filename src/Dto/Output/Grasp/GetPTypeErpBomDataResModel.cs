using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Grasp
{
    /// <summary>
    /// A product's ERP bill of materials: one product header plus its detail lines.
    /// </summary>
    public class GetPTypeErpBomDataResModel
    {
        /// <summary>
        /// Unlike most models here, the constructor creates this object. A fresh instance therefore
        /// never has a null header.
        /// </summary>
        public GetPTypeErpBomData_bomproductdata bomproductdata { get; set; }
        /// <summary>
        /// Also created by the constructor, so a fresh instance starts with an empty list rather
        /// than null.
        /// </summary>
        public List<GetPTypeErpBomData_bomdetail> bomdetaillist { get; set; }
        /// <summary>
        /// Both parts are created here so that callers can fill them without null checks. Removing
        /// this lets null reach any code that indexes into the header or the list.
        /// </summary>
        public GetPTypeErpBomDataResModel()
        {
            // The header starts as an empty object whose fields are still all null.
            bomproductdata = new GetPTypeErpBomData_bomproductdata();
            bomdetaillist = new List<GetPTypeErpBomData_bomdetail>();
        }
    }

    /// <summary>
    /// Product header of the BOM. qty is the product quantity as a string.
    /// </summary>
    public class GetPTypeErpBomData_bomproductdata
    {
        /// <summary>
        /// BOM来源
        /// </summary>        
        public string bomsource { get; set; }

        /// <summary>
        /// BOM_ID
        /// </summary>        
        public string bomid { get; set; }

        /// <summary>
        /// BOM编号
        /// </summary>        
        public string bomcode { get; set; }

        /// <summary>
        /// BOM名称
        /// </summary>        
        public string bomname { get; set; }

        /// <summary>
        /// 产品erppid
        /// </summary>        
        public string producterppid { get; set; }

        /// <summary>
        /// 产品物料类型Id
        /// </summary>        
        public string productptypeid { get; set; }

        /// <summary>
        /// 产品
        /// </summary>        
        public string productptypename { get; set; }

        /// <summary>
        /// BOM版本
        /// </summary>        
        public string bomversion { get; set; }

        /// <summary>
        /// 产品数量
        /// </summary>        
        public string qty { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>        
        public string createtime { get; set; }

        /// <summary>
        /// 备注
        /// </summary>        
        public string comment { get; set; }

        /// <summary>
        /// The constructor sets nothing, so every property starts as null.
        /// </summary>
        public GetPTypeErpBomData_bomproductdata()
        {

        }
    }
    /// <summary>
    /// One BOM detail line. usebatch, useserial and strictserial hold "0" or "1" as strings and are
    /// not bools.
    /// </summary>
    public class GetPTypeErpBomData_bomdetail
    {
        /// <summary>
        /// Starts as an empty string, not null, unlike the other fields of this class.
        /// </summary>
        public string baseUnit { get; set; } = string.Empty;
        /// <summary>
        /// Also starts as an empty string rather than null.
        /// </summary>
        public string sqty { get; set; } = string.Empty;

        /// <summary>
        /// Key of the BOM this line belongs to.
        /// </summary>
        public string bomid { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>        
        public string sortnum { get; set; }

        /// <summary>
        /// BOM层级
        /// </summary>        
        public string bomlevel { get; set; }

        /// <summary>
        /// ERP key of the component material.
        /// </summary>
        public string erppid { get; set; }

        /// <summary>
        /// 物料类型ID
        /// </summary>        
        public string ptypeid { get; set; }

        /// <summary>
        /// erpid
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
        /// 物料名称
        /// </summary>        
        public string name { get; set; }

        /// <summary>
        /// 名称拼音码
        /// </summary>        
        public string namepy { get; set; }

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
        /// 计价方法
        /// </summary>        
        public string costmode { get; set; }

        /// <summary>
        /// 启用批次管理，0：关闭，1：启用
        /// </summary>        
        public string usebatch { get; set; }

        /// <summary>
        /// 启用序列号管理，0：关闭，1：启用
        /// </summary>        
        public string useserial { get; set; }

        /// <summary>
        /// 严格序列号管理，0：非严格序列号管理，1：严格序列号管理（每出入一件产品，记录唯一的序列号，出入需对应同一序列号）
        /// </summary>        
        public string strictserial { get; set; }

        /// <summary>
        /// 基本单位ID
        /// </summary>        
        public string baseunitid { get; set; }

        /// <summary>
        /// ERP key of the base unit, paired with baseunitid.
        /// </summary>
        public string baseerpuid { get; set; }

        /// <summary>
        /// 数量
        /// </summary>        
        public string baseqty { get; set; }

        /// <summary>
        /// 数量(当量)
        /// </summary>        
        public string perbaseqty { get; set; }

        /// <summary>
        /// 备注
        /// </summary>        
        public string comment { get; set; }

    }
}
