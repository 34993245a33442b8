/*
 * Returns stock quantities as a list of ptypestocklist rows; the property shares its name with its
 * element class, which C# allows because the type argument is looked up only among types.
 */
using System.Collections.Generic;
namespace TelriDor.MiniAppService.Dto.Output.Grasp
{
    public class GetPTypeStockQtyResModel
    {
        public List<ptypestocklist> ptypestocklist { get; set; }

        public GetPTypeStockQtyResModel()
        {

        }

    }
    /// <summary>
    /// Each row holds two pairs of figures, overall stock and the amount in the warehouse, each in
    /// base and auxiliary units, all as strings; nothing here relates the pairs to each other.
    /// </summary>
    public class ptypestocklist
    {
        /// <summary>
        /// 物料类型ID
        /// </summary>        
        public string ptypeid { get; set; }

        public string erppid { get; set; }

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

        public string erpitemid { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>        
        public string stockbaseqty { get; set; }

        /// <summary>
        /// 辅助单位库存数量
        /// </summary>        
        public string stockauxunitqty { get; set; }

        /// <summary>
        /// 物料在仓库数量
        /// </summary>        
        public string ktypebaseqty { get; set; }

        /// <summary>
        /// 辅助单位物料在仓库数量
        /// </summary>        
        public string ktypeauxunitqty { get; set; }
    }
}
