/*
 * Carries a report bill to insert. It includes ids for the bill, task, process, product and
 * worker, batch data, good and defect quantities in both unit and base amounts, work time, wage
 * pricing, audit data, and lists of per-defect quantities and user-defined field values.
 */
using System.Collections.Generic;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebInsertReportBillInfoModel : PubReqDataModel
    {
        public string ReportID { get; set; }
        public string WorkOrderBillID { get; set; }
        public string ProductionUserID { get; set; }
        public string ProductPTypeID { get; set; }
        public string TaskBillID { get; set; }
        public string GoodsNumber { get; set; }
        public string ProduceDate { get; set; }
        public string ValidDate { get; set; }
        public string ErpItemID { get; set; }
        public string TaskProcessID { get; set; }
        public string PTypeUnitID { get; set; }
        /// <summary>
        /// Every quantity, time and price here is a string. Nothing in this class ties
        /// DefectsUnitQty or DefectsBaseQty to the sums of DefectDataList.
        /// </summary>
        public string GoodUnitQty { get; set; }
        public string GoodBaseQty { get; set; }
        public string DefectsUnitQty { get; set; }
        public string DefectsBaseQty { get; set; }
        public string ReportWorkBeginTime { get; set; }
        public string ReportWorkEndTime { get; set; }
        public string WorkHour { get; set; }
        public string WorkMinute { get; set; }
        public string WagePricingWay { get; set; }
        public string WagesPrice { get; set; }
        public string WagesTotal { get; set; }
        public string BillAudit { get; set; }
        public string AuditLoginID { get; set; }
        public string AuditTime { get; set; }
        public string Explain { get; set; }
        public string Comment { get; set; }
        public List<WebInsertReportBillInfoModel_DefectData> DefectDataList { get; set; }
        public List<WebInsertReportBillInfoModel_DefinedData> DefinedDataList { get; set; }
    }


    /// <summary>
    /// One defect type on the report, with its quantity in unit and base amounts, both as strings.
    /// </summary>
    public class WebInsertReportBillInfoModel_DefectData
    {
        public string DefectsID { get; set; }
        public string DefectsUnitQty { get; set; }
        public string DefectsBaseQty { get; set; }
    }

    /// <summary>
    /// One user-defined field as id, type and value strings. Its member names are lowercase, unlike
    /// the rest of this file.
    /// </summary>
    public class WebInsertReportBillInfoModel_DefinedData
    {
        public string userdefinedid { get; set; }
        public string userdefinedtype { get; set; }
        public string userdefinedvalue { get; set; }
    }
}
