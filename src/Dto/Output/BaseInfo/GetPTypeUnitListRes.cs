/*
 * Pairs a ptypeid with a list of UnitData rows; the list property creates itself on first read.
 */
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Output.BaseInfo
{
    public class GetPTypeUnitListResModel
    {

        public string ptypeid { get; set; }

        /// <summary>
        /// Backing field for unitdatalist, so the getter can replace null with a new list.
        /// </summary>
        private List<UnitData> _unitdatalist;

        public List<UnitData> unitdatalist

        {
            // Lazy creation: reading unitdatalist never yields null. Setting it to null and then
            // reading it returns a fresh empty list, not the old contents.
            get { if (_unitdatalist == null)
                {
                    _unitdatalist = new List<UnitData>();
                }
                return _unitdatalist; }
            set { _unitdatalist = value; }
        }
    }

    /// <summary>
    /// Nine string fields per unit, with unitrate, isdefault and isstop kept as text.
    /// </summary>
    public class UnitData

    {
        public string unitid { get; set; }
        public string erpuid { get; set; }
        public string unitnum { get; set; }
        public string unitname { get; set; }
        public string unitrate { get; set; }
        public string ratetype { get; set; }
        public string isdefault { get; set; }
        public string isstop { get; set; }
        public string comment { get; set; }
    }
}
