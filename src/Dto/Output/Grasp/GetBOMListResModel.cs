using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Output.Grasp
{
    /// <summary>
    /// Wrapper for a list of bill of materials headers.
    /// </summary>
    public class GetBOMListResModel
    {
        /// <summary>
        /// Stays null until it is assigned, because the constructor does not create the list. An
        /// empty result may therefore come back as null rather than as an empty list.
        /// </summary>
        public List<GetBOMList_basedata> basedatalist { get; set; }
        public GetBOMListResModel()
        {

        }
    }

    /// <summary>
    /// One bill of materials header row. All values are strings, createtime included, so it is not
    /// a typed date.
    /// </summary>
    public class GetBOMList_basedata
    {
        /// <summary>
        /// Key used by the BOM body rows in their bomid field.
        /// </summary>
        public string bomid { get; set; }

        /// <summary>
        /// BOM名称
        /// </summary>        
        public string bomcode { get; set; }

        /// <summary>
        /// The summary above bomcode reads "BOM name", but bomcode and bomname are separate fields.
        /// Do not swap the two when mapping.
        /// </summary>
        public string bomname { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>        
        public string bomversion { get; set; }

        /// <summary>
        /// BOM分类ID
        /// </summary>        
        public string bomtypeid { get; set; }

        /// <summary>
        /// BOM分类名称
        /// </summary>        
        public string bomtypename { get; set; }

        /// <summary>
        /// ERP key of the material the BOM produces. ptypeid below is the service's own ID for the
        /// same material.
        /// </summary>
        public string erppid { get; set; }

        public string ptypeid { get; set; }

        /// <summary>
        /// erpitemid and erpitemname identify the ERP material item. They are separate from the
        /// ptype fields.
        /// </summary>
        public string erpitemid { get; set; }

        public string erpitemname { get; set; }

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
        /// 创建时间
        /// </summary>        
        public string createtime { get; set; }

        /// <summary>
        /// 备注
        /// </summary>        
        public string comment { get; set; }

        public GetBOMList_basedata()
        {

        }
    }
}
