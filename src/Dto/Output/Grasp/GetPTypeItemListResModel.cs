/*
 * Returns item records as a list of GetPTypeItemList_itemdata, each carrying the item's id and
 * name plus its category id and name; the list is null until assigned.
 */
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Grasp
{
    public class GetPTypeItemListResModel
    {
        public List<GetPTypeItemList_itemdata> itemdatalist { get; set; }
        public GetPTypeItemListResModel()
        {

        }
    }

    /// <summary>
    /// iscombined is a string flag rather than a bool, so its accepted values are set by whoever
    /// fills it.
    /// </summary>
    public class GetPTypeItemList_itemdata
    {
        public string itemid { get; set; }

        /// <summary>
        /// 物料名称
        /// </summary>        
        public string itemname { get; set; }

        /// <summary>
        /// 物料分类ID
        /// </summary>        
        public string itemtypeid { get; set; }

        /// <summary>
        /// 物料分类名称
        /// </summary>        
        public string itemtypename { get; set; }

        /// <summary>
        /// 是否关联物料
        /// </summary>        
        public string iscombined { get; set; }

        public GetPTypeItemList_itemdata()
        {

        }
    }
}
