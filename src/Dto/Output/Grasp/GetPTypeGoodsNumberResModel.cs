/*
 * Returns stock per goods number: each GetPTypeGoodsNumber_goodsnumber row pairs a goods number
 * with its dates, item and stock quantity; the list is null until assigned.
 */
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Grasp
{
    public class GetPTypeGoodsNumberResModel
    {
        public List<GetPTypeGoodsNumber_goodsnumber> goodsnumberlist { get; set; }
        public GetPTypeGoodsNumberResModel()
        {

        }
    }

    /// <summary>
    /// Dates and quantity are strings, so their format is whatever the producer writes, and
    /// stockbaseqty must be parsed before rows can be summed.
    /// </summary>
    public class GetPTypeGoodsNumber_goodsnumber
    {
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
        /// 物料名称
        /// </summary>        
        public string erpitemname { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>        
        public string stockbaseqty { get; set; }

        public GetPTypeGoodsNumber_goodsnumber()
        {

        }
    }
}
