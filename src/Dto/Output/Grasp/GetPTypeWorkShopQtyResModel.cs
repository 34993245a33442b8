/*
 * Returns a list of stock rows under the property name ptypestocklist, the same name
 * GetPTypeStockQtyResModel uses for its list.
 */
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Grasp
{
    public class GetPTypeWorkShopQtyResModel
    {
        public List<GetPTypeWorkShopQtyResModel_Backptypestock> ptypestocklist { get; set; }
        public GetPTypeWorkShopQtyResModel()
        {

        }
    }

    /// <summary>
    /// Matches ptypestocklist field for field except that it lacks ktypebaseqty and
    /// ktypeauxunitqty, so only overall stock in base and auxiliary units comes back.
    /// </summary>
    public class GetPTypeWorkShopQtyResModel_Backptypestock
    {
        public string ptypeid { get; set; }

        public string erppid { get; set; }

        public string goodsnumber { get; set; }

        public string producedate { get; set; }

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

        public GetPTypeWorkShopQtyResModel_Backptypestock()
        {

        }
    }
}
