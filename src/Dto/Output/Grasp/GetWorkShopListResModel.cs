/*
 * Returns workshops as a flat list of GetWorkShopList_WorkWhop rows; the list is null until
 * assigned and the constructor does nothing.
 */
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Grasp
{
    public class GetWorkShopListResModel
    {
        public List<GetWorkShopList_WorkWhop> basedatalist { get; set; }
        public GetWorkShopListResModel()
        {

        }
    }

    /// <summary>
    /// The list is flat: parid and sonnum are plain strings and no row holds other rows, so this
    /// class builds no tree; isstop is a string too, not a bool.
    /// </summary>
    public class GetWorkShopList_WorkWhop
    {
        public string erpwid { get; set; }

        /// <summary>
        /// 类型ID
        /// </summary>        
        public string typeid { get; set; }

        /// <summary>
        /// 父ID
        /// </summary>        
        public string parid { get; set; }

        /// <summary>
        /// 子数量
        /// </summary>        
        public string sonnum { get; set; }

        /// <summary>
        /// 部门代码
        /// </summary>        
        public string workshopcode { get; set; }

        /// <summary>
        /// 部门名称
        /// </summary>        
        public string workshopname { get; set; }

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
        /// Empty constructor, so every field, erpwid included, stays null until set.
        /// </summary>
        public GetWorkShopList_WorkWhop()
        {

        }
    }
}
