using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Grasp
{
    /// <summary>
    /// Wrapper for a list of business partner categories.
    /// </summary>
    public class GetBTypeListResModel
    {
        /// <summary>
        /// Null until it is assigned, because the constructor leaves it unset.
        /// </summary>
        public List<GetBTypeList_Btype> basedatalist { get; set; }
        public GetBTypeListResModel()
        {

        }

    }
    /// <summary>
    /// One business partner category node. parid and sonnum make it a tree, and both are strings.
    /// </summary>
    public class GetBTypeList_Btype
    {
        /// <summary>
        /// erpbid
        /// </summary>        
        public string erpbid { get; set; }

        /// <summary>
        /// 业务伙伴分类ID
        /// </summary>        
        public string typeid { get; set; }

        /// <summary>
        /// 上级分类ID
        /// </summary>        
        public string parid { get; set; }

        /// <summary>
        /// 下级分类数
        /// </summary>        
        public string sonnum { get; set; }

        /// <summary>
        /// 业务伙伴小类代码
        /// </summary>        
        public string btypecode { get; set; }

        /// <summary>
        /// 业务伙伴小类名称
        /// </summary>        
        public string btypename { get; set; }

        /// <summary>
        /// 名称拼音码
        /// </summary>        
        public string namepy { get; set; }

        /// <summary>
        /// 是否停用
        /// </summary>        
        public string isstop { get; set; }

        /// <summary>
        /// 备注
        /// </summary>        
        public string comment { get; set; }

        /// <summary>
        /// The constructor sets nothing, so every property starts as null.
        /// </summary>
        public GetBTypeList_Btype()
        {

        }
    }
}
