/*
 * Lists the material lines of a work order, one ReturnWorkOrderBomMaterials per line. Each line
 * holds product, batch and serial switches, feed process data and quantity columns. Fields use the
 * System.String alias, which is the same type as string.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetWorkOrderBomMaterialsResModel
    { 
        public List<ReturnWorkOrderBomMaterials> materiallist { get; set; }
    }

    public class ReturnWorkOrderBomMaterials
    {
        public String billid { get; set; }
        public String detailid { get; set; }
        public String sortnum { get; set; }
        public String erppid { get; set; }
        /// <summary>
        /// Both erppid and ptypeid are carried, so a line can be matched on either id.
        /// </summary>
        public String ptypeid { get; set; }
        public String ptypecode { get; set; }
        public String ptypename { get; set; }
        public String costmode { get; set; }
        public String usebatch { get; set; }
        public String useserial { get; set; }
        public String strictserial { get; set; }
        public String itemtypeid { get; set; }
        public String feedprocessid { get; set; }
        public String feedprocesscode { get; set; }
        public String feedprocessname { get; set; }
        public String goodsnumber { get; set; }
        public String producedate { get; set; }
        public String validdate { get; set; }
        public String erpitemid { get; set; }
        public String erpitemname { get; set; }
        /// <summary>
        /// The per, need, stock, unfinished, material and material-back quantities are independent
        /// strings; none is computed from another in this type.
        /// </summary>
        public String perbaseqty { get; set; }
        public String needbaseqty { get; set; }
        public String stockbaseqty { get; set; }
        public String unfinishedbaseqty { get; set; }
        public String materialbaseqty { get; set; }
        public String materialbackbaseqty { get; set; }
        public String comment { get; set; }
    }
}
