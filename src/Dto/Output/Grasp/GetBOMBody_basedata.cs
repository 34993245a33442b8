namespace TelriDor.MiniAppService.Dto.Output.Grasp
{
    /// <summary>
    /// One row of a bill of materials body as returned from the ERP. Every value, including
    /// quantities and levels, is carried as a string, so callers must parse before doing
    /// arithmetic.
    /// </summary>
    public class GetBOMBody_basedata
    {
        /// <summary>
        /// Links the row back to its bill of materials header. It holds the same kind of key as
        /// bomid in the BOM list rows.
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
        /// ERP-side key of the material. It is kept separate from ptypeid, which is the service's
        /// own material ID.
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
        /// 物料分类ID
        /// </summary>        
        public string itemtypeid { get; set; }

        /// <summary>
        /// 计量单位ID
        /// </summary>        
        public string baseunitid { get; set; }

        /// <summary>
        /// 计量单位ID
        /// </summary>        
        public string baseerpuid { get; set; }

        /// <summary>
        /// 基本单位数量
        /// </summary>        
        public string baseqty { get; set; }

        /// <summary>
        /// 基本数量换算率
        /// </summary>        
        public string perbaseqty { get; set; }

        /// <summary>
        /// 备注
        /// </summary>        
        public string comment { get; set; }

        /// <summary>
        /// The constructor sets nothing, so every property starts as null until it is filled.
        /// </summary>
        public GetBOMBody_basedata()
        {

        }
    }
}
