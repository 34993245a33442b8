/*
 * Serves four dashboard queries. Each method turns the JSON in Param into a
 * WebGetProcessTaskListModel, builds a SQL batch, and opens a context on the database named by
 * ZTDBName through the factory resolved from Manger. It reads the rows into a DataTable and
 * returns it in a SUCCESS ExecuteResult. Date filters cut each datetime to its first 10 characters
 * under style 120 (yyyy-mm-dd) and compare that text with BeginDate and EndDate, which are bound
 * as named parameters. The methods share no state apart from the inherited Param, Manger and
 * Logger.
 */
using Carpa;
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using NPOI.POIFS.Crypt.Dsig;
using System;
using System.CodeDom;
using System.Data;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// 系统Web端 API
    /// </summary>
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 看板1基础数据
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetTaskTarget()
        {
            // Deserialization, SQL building and the query all sit inside this try, so a failure at
            // any of these steps returns ERROR instead of throwing.
            try
            {
                WebGetProcessTaskListModel model = Newtonsoft.Json.JsonConvert.DeserializeObject<WebGetProcessTaskListModel>(Param.ToString());
 
                DataTable dt = new DataTable();
                // The batch fills variables and then returns one row. A work order counts when its
                // planned start day is on or before EndDate or BeginDate and its planned end day
                // is on or after BeginDate. CqNum counts orders whose planned end day is before
                // BeginDate and whose BillState is not '9'. SUM over no rows yields NULL while
                // COUNT yields 0. NULLIF turns a zero divisor into NULL, so the ratio becomes NULL
                // instead of raising a divide-by-zero error. For example, 3 defects against 200
                // planned gives a DefectsRate of 1.50, and 96 hours over 2 finished orders gives a
                // WorkCycle of 2.00 days.
                var str = string.Format($@"DECLARE @WorkNum BIGINT,@PlanNum NUMERIC(28,6),@GoodNum NUMERIC(28,6),@CqNum INT,@DefectsNum NUMERIC(28,6),@hourNum NUMERIC(28,6),@GoodsWorkNum BIGINT
                                            -- 工单数量WorkNum 计划数PlanNum  完成数GoodNum
                                            SELECT @WorkNum = COUNT(1) ,@PlanNum = SUM(PlanBaseQty),@GoodNum = SUM(GoodBaseQty) FROM Aps_Bill_WorkOrderIndex WHERE 1=1 AND ( (CONVERT(NVARCHAR(10),PlanBeginTime,120) <= @BeginDate OR  CONVERT(NVARCHAR(10),PlanBeginTime,120) <= @EndDate) AND CONVERT(NVARCHAR(10),PlanEndTime,120) >= @BeginDate)  AND Deleted ='0'
                                            -- 超期未完成工单
                                            SELECT @CqNum = COUNT(1) FROM Aps_Bill_WorkOrderIndex WHERE 1=1 AND CONVERT(NVARCHAR(10),PlanEndTime,120) < @BeginDate   AND Deleted ='0' AND BillState !='9'
                                            --不良品数
                                            SELECT @DefectsNum = SUM(DefectsBaseQty)  FROM Aps_Bill_ReportWorkBillData  WHERE 1=1 AND BillAudit='1' AND ((CONVERT(NVARCHAR(10),ReportWorkBeginTime,120) <= @BeginDate OR  CONVERT(NVARCHAR(10),ReportWorkBeginTime,120) <= @EndDate ) AND CONVERT(NVARCHAR(10),ReportWorkEndTime,120) >= @BeginDate)  AND Deleted ='0'
                                            --工单已完成的 小时差
                                            SELECT @hourNum = SUM(DATEDIFF(HOUR,RealityBeginTime,RealityEndTime))  FROM dbo.Aps_Bill_WorkOrderIndex WHERE  RealityBeginTime  IS NOT NULL AND RealityEndTime IS NOT NULL AND Deleted='0' AND BillState ='9' AND( ( CONVERT(NVARCHAR(10), RealityBeginTime, 120) <= @BeginDate OR  CONVERT(NVARCHAR(10), RealityBeginTime, 120) <= @EndDate )  AND CONVERT(NVARCHAR(10), RealityEndTime, 120) >= @BeginDate)
                                            --工单已完成的总条数
                                            SELECT @GoodsWorkNum = COUNT(1)  FROM Aps_Bill_WorkOrderIndex WHERE Deleted='0'  AND BillState ='9' AND( ( CONVERT(NVARCHAR(10), RealityBeginTime, 120) <= @BeginDate OR  CONVERT(NVARCHAR(10), RealityBeginTime, 120) <= @EndDate )  AND CONVERT(NVARCHAR(10), RealityEndTime, 120) >= @BeginDate)
 
                                            SELECT  @WorkNum AS WorkNum,@CqNum AS CqNum,dbo.FN_Aps_NumberClearZero(@PlanNum) AS PlanNum,dbo.FN_Aps_NumberClearZero(@GoodNum) AS GoodNum,
                                            dbo.FN_Aps_NumberClearZero(@DefectsNum) AS DefectsNum, dbo.FN_Aps_NumberClearZero( CAST((@DefectsNum / NULLIF(@PlanNum,0)) * 100 AS NUMERIC(28,2)) )  AS  DefectsRate,CAST((@hourNum/24)/ NULLIF(@GoodsWorkNum,0) AS NUMERIC(28,2))  AS WorkCycle
                                            ");

                // The property names match the @BeginDate and @EndDate placeholders, so the values
                // reach the batch as parameters rather than as text in it.
                var dicParameters = new { model.BeginDate, model.EndDate };

                // The using block disposes the context as soon as the table is filled, before the
                // result is built, so each call opens and releases its own context.
                using (var conn = this.Manger.Resolve<IDbContextFactory>().CreateDbContext(model.ZTDBName))
                {
                    dt = conn.QueryDataTable(str, dicParameters);
                }
                // On success the data field holds the single summary row built by the final
                // SELECT.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dt);
            }
            catch (Exception ex)
            {
                // The full exception text goes only to the log; the caller gets a bare ERROR code
                // with no message or data.
                this.Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
 

        /// <summary>
        /// 看板1生产动态
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetProduceAir()
        {
            try
            {
                WebGetProcessTaskListModel model = Newtonsoft.Json.JsonConvert.DeserializeObject<WebGetProcessTaskListModel>(Param.ToString());

                DataTable dt = new DataTable();
                // The batch first copies defect names into #WebBadGroup, using only active defect
                // lines whose defect definitions are active and not deleted. STUFF over FOR XML
                // PATH then joins the names per BillID, so rows A and B become ",A,B" and then
                // "A,B" once the leading comma is removed. The query then takes the 20 most recent
                // audited, undeleted report records by ReportWorkEndTime. DateStr shows '今天 ' plus
                // HH:mm for records finished on the server's current day, and yyyy-mm-dd hh:mi for
                // all others. The model's dates play no part here.
                var str = string.Format($@"SELECT ABRW.BillID,ABRW.DefectsID,Abd.DefectsName  INTO #WebBadGroup FROM Aps_Bill_ReportWorkBillDefects ABRW INNER JOIN Aps_Bas_Defects ABD ON ABRW.DefectsID = ABD.DefectsID WHERE ABRW.IsStop='0' AND Abd.Deleted='0' AND Abd.IsStop='0';
                                            SELECT TOP 20 Us.UserName,p.ProcessName,ABWI.BillCode AS WorkBillCode,Pt.PTypeCode,Pt.PTypeName,SUM(ABR.GoodBaseQty) GoodBaseQty,SUM(ABR.DefectsBaseQty) DefectsBaseQty,ISNULL(BadList.BadStr ,'') DefectsStr, CASE WHEN CONVERT(NVARCHAR(10),ReportWorkEndTime,120) = CONVERT(NVARCHAR(10),GETDATE(),120) THEN '今天 ' + SUBSTRING(CONVERT(NVARCHAR(10),ReportWorkEndTime,108),1,5)  
                                            ELSE CONVERT(NVARCHAR(16),ReportWorkEndTime,120) END AS DateStr
                                            FROM Aps_Bill_ReportWorkBillData ABR
                                            INNER JOIN dbo.Aps_Sys_User Us ON ABR.ProductionUserID = Us.LoginID
                                            INNER JOIN dbo.Aps_Bas_Process P ON P.ProcessID = ABR.TaskProcessID
                                            INNER JOIN dbo.Aps_Bill_WorkOrderIndex ABWI ON ABWI.BillID = ABR.WorkOrderBillID
                                            INNER JOIN dbo.Aps_Bas_PType Pt ON Pt.PTypeID = ABWI.ProductPTypeID
                                            LEFT JOIN (
                                            SELECT BillID, STUFF(
                                            (SELECT ',' + t2.DefectsName FROM #WebBadGroup t2 WHERE t2.BillID = t1.BillID FOR XML PATH('')), 
                                            1, 1, '') AS BadStr  FROM #WebBadGroup t1 GROUP BY t1.BillID
                                            ) BadList ON BadList.BillID = ABR.BillID
                                            WHERE ABR.Deleted='0'   AND ABR.BillAudit='1'
                                            GROUP BY  Us.UserName,p.ProcessName,ABWI.BillCode,Pt.PTypeCode,Pt.PTypeName,BadList.BadStr,ABR.ReportWorkEndTime
                                            ORDER BY ABR.ReportWorkEndTime DESC;
                                            DROP TABLE #WebBadGroup;");

                 
                // ZTDBName is the only model value used by this method.
                using (var conn = this.Manger.Resolve<IDbContextFactory>().CreateDbContext(model.ZTDBName))
                {
                    // No parameters are passed because this batch has no placeholders.
                    dt = conn.QueryDataTable(str);
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dt);
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }


        /// <summary>
        /// 看板1生产排行榜
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetProductRank()
        {
            try
            {
                WebGetProcessTaskListModel model = Newtonsoft.Json.JsonConvert.DeserializeObject<WebGetProcessTaskListModel>(Param.ToString());

                DataTable dt = new DataTable();

                // A date filter is added only when both dates are present; if either is empty, the
                // ranking covers every audited, undeleted report.
                var SearchDate = string.Empty;
                if (!string.IsNullOrEmpty(model.BeginDate) && !string.IsNullOrEmpty(model.EndDate))
                {
                    // The clause holds only fixed text and parameter names, and the values are
                    // bound at the query. It filters report records by their creation day, not the
                    // work orders.
                    SearchDate = $@" AND CONVERT(NVARCHAR(10),CreateTime,120) BETWEEN @BeginDate AND @EndDate";
                }

                // The grouped subquery yields each qualifying work order once, so an order with
                // several reports is not counted twice in the sums. Only orders with GoodBaseQty
                // above 0 take part. The query ranks the top 5 products by their summed good
                // quantity. Pace is good over planned times 100, so 150 of 200 gives 75.00, and it
                // is NULL when the planned sum is 0.
                var str = string.Format($@"SELECT TOP 5 P.PTypeName,P.PTypeCode,dbo.FN_Aps_NumberClearZero(SUM(ABWI.GoodBaseQty)) GoodBaseQty,CAST((SUM(ABWI.GoodBaseQty) / NULLIF(SUM(ABWI.PlanBaseQty),0))* 100 AS NUMERIC(28,2)) pace FROM dbo.Aps_Bill_WorkOrderIndex ABWI 
                                             INNER JOIN dbo.Aps_Bas_PType P ON ABWI.ProductPTypeID = P.PTypeID
                                             INNER JOIN (SELECT WorkOrderBillID FROM Aps_Bill_ReportWorkBillData WHERE 1=1 AND Deleted='0'  AND BillAudit='1' {SearchDate} GROUP BY WorkOrderBillID  ) RI ON RI.WorkOrderBillID = ABWI.BillID
                                             WHERE 1=1 AND ABWI.GoodBaseQty > 0
                                             GROUP BY P.PTypeName,P.PTypeCode
                                             ORDER BY SUM(ABWI.GoodBaseQty) DESC");

                // Both values are passed even when no date filter was added; the batch then simply
                // does not refer to them.
                var dicParameters = new { model.BeginDate, model.EndDate };

                using (var conn = this.Manger.Resolve<IDbContextFactory>().CreateDbContext(model.ZTDBName))
                {
                    dt = conn.QueryDataTable(str, dicParameters);
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dt);
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// 看板1报工排行榜
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetReportPh()
        {
            try
            {
                WebGetProcessTaskListModel model = Newtonsoft.Json.JsonConvert.DeserializeObject<WebGetProcessTaskListModel>(Param.ToString());

                DataTable dt = new DataTable();

                var SearchDate = string.Empty;
                if (!string.IsNullOrEmpty(model.BeginDate) && !string.IsNullOrEmpty(model.EndDate))
                {
                    // The creation day is taken from the report records through the ABRW alias.
                    SearchDate = $@" AND CONVERT(NVARCHAR(10),ABRW.CreateTime,120)  BETWEEN @BeginDate AND @EndDate";
                }

                // The query ranks the top 5 users by their summed good quantity over audited,
                // undeleted reports. The inner join drops reports whose user is deleted, stopped
                // or missing from Aps_Sys_User. Grouping by ID together with both names yields one
                // row per user.
                var str = string.Format($@"SELECT TOP 5 ABRW.ProductionUserID,US.UserName,US.RealName,SUM(ABRW.GoodBaseQty) GoodBaseQty FROM Aps_Bill_ReportWorkBillData ABRW 
                                            INNER JOIN dbo.Aps_Sys_User US ON ABRW.ProductionUserID = US.LoginID
                                            WHERE  US.Deleted='0' AND US.IsStop='0' AND ABRW.BillAudit ='1' AND ABRW.Deleted = '0' {SearchDate}
                                            GROUP BY ABRW.ProductionUserID,US.UserName,US.RealName
                                            ORDER BY  SUM(ABRW.GoodBaseQty) DESC");

                var dicParameters = new { model.BeginDate, model.EndDate };

                using (var conn = this.Manger.Resolve<IDbContextFactory>().CreateDbContext(model.ZTDBName))
                {
                    // The bound dates take effect only when the filter text was added above.
                    dt = conn.QueryDataTable(str,dicParameters);
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dt);
            }
            catch (Exception ex)
            {
                // Errors are logged and flattened to ERROR in the same way as in the other
                // dashboard methods.
                this.Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
    }
}
