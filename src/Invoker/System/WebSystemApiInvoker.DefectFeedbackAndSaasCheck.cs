/*
 * Two web actions on the shared invoker. WebGetDefectFb deserializes the JSON request in Param,
 * then queries the company database it names. It returns the five defect types with the largest
 * summed reported quantity on audited, non-deleted report bills, optionally within a date range.
 * CheckIsSAAS reads the IsSaas setting from the master database and returns "1" or "0". Both log
 * any exception and return an error result instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.Dto.Output;
using TelriDor.MiniAppService.Dto.Output.System.Web;
using Newtonsoft.Json.Converters;
using NPOI.SS.Formula.Functions;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        #region  监察投诉
        public ExecuteResult WebGetDefectFb()
        {
            try
            {
                // The model supplies the optional date range and ZTDBName, which picks the
                // database to query.
                WebGetProcessTaskListModel model = JsonConvert.DeserializeObject<WebGetProcessTaskListModel>(Param.ToString());
                DataTable dt = new DataTable();
                string dateSql = string.Empty;
                // The date filter applies only when both dates are given; otherwise every date is
                // counted. It compares yyyy-mm-dd text, so the dates must use that form.
                if (!string.IsNullOrEmpty(model.BeginDate) && !string.IsNullOrEmpty(model.EndDate))
                {
                    dateSql = " AND CONVERT(NVARCHAR(10),ABRD.CreateTime,120)  BETWEEN @BeginDate AND @EndDate";
                }
                string sql = $@"SELECT TOP 5 De.DefectsID,De.DefectsName AS name,SUM(ABRD.DefectsBaseQty) value FROM Aps_Bill_ReportWorkBillDefects ABRD 
                                            INNER JOIN Aps_Bill_ReportWorkBillData ABRW ON ABRW.BillID = ABRD.BillID
                                            INNER JOIN dbo.Aps_Bas_Defects De ON ABRD.DefectsID = De.DefectsID
                                            WHERE ABRW.Deleted='0' AND ABRW.BillAudit ='1' AND De.IsStop ='0' AND De.Deleted='0' {dateSql}
                                            GROUP BY De.DefectsID,De.DefectsName
                                            ORDER BY SUM(ABRD.DefectsBaseQty) DESC";
                // Both values are always bound, even when the SQL has no date placeholders.
                var param = new { model.BeginDate, model.EndDate };
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(model.ZTDBName))
                {
                    dt = dbContext.QueryDataTable(sql, param);
                }

                // The table has DefectsID, name and value columns, with at most five rows. It is
                // empty when nothing matches.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dt);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion

        /// <summary>
        /// 判断是否是saas版本
        /// </summary>
        /// <returns></returns>
        public ExecuteResult CheckIsSAAS()
        {
            try
            {
                bool isSaas = false;
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateFxMaster())
                {
                    // The CASE turns any positive ConfigValue into '1' and everything else into
                    // '0'.
                    string ss = dbContext.SelectFirstRow(@"SELECT CASE WHEN ConfigValue>0 THEN '1' ELSE '0' END AS ConfigValue FROM dbo.FMD_SysConfig WHERE ConfigKey='IsSaas'", null).GetValue<string>("configvalue");
                    // A null value, or any text other than "1" after trimming, leaves the flag
                    // false.
                    if (ss != null && ss.Trim() == "1")
                    {
                        isSaas = true;

                    }
                }
                dw<string> a = new dw<string>(isSaas ? "1" : "0");
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", a);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
    }
}
