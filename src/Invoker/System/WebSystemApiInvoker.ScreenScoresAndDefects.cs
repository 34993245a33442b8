/*
 * Serves dashboard data as ExecuteResult objects: the top five producers, daily good and defect
 * totals, defect distribution, and work-order and task counters. Each method reads the JSON in
 * Param into a WebScreenModel, opens a database context named by its ZTDBName, runs SQL and
 * returns the DataTable or DataTarget with ResCodeEnum.SUCCESS. If anything throws, from parsing
 * through the query, the exception text is logged and ERROR is returned with an empty object. The
 * list methods page inside SQL by ROW_NUMBER, with Page and PageSize written into the statement
 * text.
 */
using Carpa;
using System;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using Newtonsoft.Json;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using System.Data;
using TelriDor.DbConnection;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// 网页用WEB调用接口类
    /// </summary>
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 获取良品产量前五名的人员
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebUserScoreTOP()
        {
            try
            {
                // Param carries the JSON body; a missing ZTDBName, Begin or End leaves the
                // property null.
                WebScreenModel _Model = JsonConvert.DeserializeObject<WebScreenModel>(Param.ToString());
                //构造查询条件
                string _Where = string.Empty;                
                // The filter is added only when both bounds are present; with one bound or none,
                // every audited, undeleted report counts.
                if (!string.IsNullOrEmpty(_Model.Begin) && !string.IsNullOrEmpty(_Model.End))
                {
                    // Style 120 renders the end time as 'yyyy-mm-dd hh:mi:ss' text, so BETWEEN
                    // compares strings, and Begin and End must use that form to order correctly.
                    _Where += " AND  CONVERT(NVARCHAR(50),RI.ReportWorkEndTime,120)  BETWEEN @Begin AND @End";
                }                
                using (IDbContext _DB = Manger.Resolve<IDbContextFactory>().CreateDbContext(_Model.ZTDBName))
                {
                    // Rows are grouped by UserName, not by LoginID, so users who share a name are
                    // summed together. TOP 5 after the descending sort keeps the five largest
                    // good-quantity totals.
                    string _Sql = string.Format(@"SELECT TOP 5 U.UserName,dbo.FN_Aps_NumberClearZero(SUM(GoodBaseQty))  GoodQty FROM Aps_Bill_ReportWorkBillData RI 
                                                INNER JOIN dbo.Aps_Sys_User U ON RI.ProductionUserID = U.LoginID
                                                WHERE 1=1 AND RI.BillAudit='1' AND RI.Deleted= '0' {0}
                                                GROUP BY U.UserName ORDER BY  SUM(GoodBaseQty) DESC", _Where);
                    // Both parameters are always bound, even when _Where does not use them.
                    DataTable _DT = _DB.QueryDataTable(_Sql, new { Begin = _Model.Begin, End = _Model.End });
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", _DT);
                }

            }
            catch (Exception ex)
            {
                // The full exception text goes to the log, while the caller only receives ERROR
                // with an empty payload.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }

        /// <summary>
        /// 查询每日良品及不良品累计列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebDefectsFxList()
        {
            try
            {
                // No date filter is built here; Begin and End are required by the SQL itself to
                // produce the day list.
                WebScreenModel _Model = JsonConvert.DeserializeObject<WebScreenModel>(Param.ToString());                              
                using (IDbContext _DB = Manger.Resolve<IDbContextFactory>().CreateDbContext(_Model.ZTDBName))
                {
                    // The loop fills #DefectsFx_Date with one row per day from Begin to End
                    // inclusive, counting @Ds down. If End is three days after Begin, @Ds starts
                    // at 3 and inserts End-3, End-2, End-1 and End, four rows. The INNER JOIN
                    // drops days with no audited report, and SUBSTRING from position 6 turns
                    // 'yyyy-mm-dd' into 'mm-dd'. RowIndex ranks days by defect quantity, so each
                    // page is chosen by that rank, not by date. For example, Page=2 and
                    // PageSize=10 select RowIndex 11 to 20.
                    string _Sql = string.Format(@"CREATE TABLE #DefectsFx_Date
                                (Date VARCHAR(50))
                                DECLARE @Ds INT
							    SELECT @Ds = DATEDIFF(DAY,@Begin,@End)
                                WHILE (@Ds>=0)
                                BEGIN
                                    INSERT INTO #DefectsFx_Date(Date)
                                    SELECT CONVERT(VARCHAR(10),DATEADD(d,-@Ds,@End),120);
                                    SET @Ds = @Ds-1
                                END
							SELECT ROW_NUMBER() OVER(ORDER BY RI.DefectsBaseQty DESC) RowIndex,SUBSTRING(D.Date,6,10) AS Date,RI.GoodBaseQty,RI.DefectsBaseQty INTO  #WebScreenDefectsFxList FROM #DefectsFx_Date D 
							INNER JOIN (SELECT CONVERT(NVARCHAR(10),CreateTime,120) CreateTime,dbo.FN_Aps_NumberClearZero(SUM(GoodBaseQty))   GoodBaseQty,dbo.FN_Aps_NumberClearZero(SUM(DefectsBaseQty))  DefectsBaseQty FROM Aps_Bill_ReportWorkBillData WHERE 1=1 AND Deleted='0' AND BillAudit=1 GROUP BY CONVERT(NVARCHAR(10),CreateTime,120)
							) RI ON D.Date = RI.CreateTime
							WHERE 1=1  ORDER BY D.Date ; SELECT * FROM #WebScreenDefectsFxList WHERE RowIndex BETWEEN ({0}-1)*{1}+1 AND {0}*{1} ; DROP TABLE #DefectsFx_Date,#WebScreenDefectsFxList", _Model.Page.ToString(), _Model.PageSize.ToString());
                    // Null bounds are replaced with empty strings before binding.
                    DataTable _DT = _DB.QueryDataTable(_Sql, new { Begin = _Model.Begin ?? string.Empty, End = _Model.End ?? string.Empty });
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", _DT);
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }

        /// <summary>
        /// 查询不良品分布列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebDefectsFBList()
        {
            try
            {
                // Same model as the other methods; Page and PageSize drive the paging below.
                WebScreenModel _Model = JsonConvert.DeserializeObject<WebScreenModel>(Param.ToString());
                //构造查询条件
                string _Where = string.Empty;
                // As in WebUserScoreTOP, both bounds must be present, here filtering on the
                // report's CreateTime text.
                if (!string.IsNullOrEmpty(_Model.Begin) && !string.IsNullOrEmpty(_Model.End))
                {
                    _Where += " AND  CONVERT(NVARCHAR(50),RI.CreateTime,120)  BETWEEN @Begin AND @End";
                }
                using (IDbContext _DB = Manger.Resolve<IDbContextFactory>().CreateDbContext(_Model.ZTDBName))
                {
                    // Defect quantities come from the report's defect lines, joined to their
                    // defect names. They are summed per DefectsName and ranked, largest first. The
                    // columns are aliased name and value, and the same RowIndex window as
                    // WebDefectsFxList returns one page before the temp table is dropped.
                    string _Sql = string.Format(@"SELECT ROW_NUMBER() OVER(ORDER BY SUM(RWD.DefectsBaseQty) DESC) RowIndex, D.DefectsName AS name,dbo.FN_Aps_NumberClearZero(SUM(RWD.DefectsBaseQty))  value INTO #WebDefectsFBList FROM Aps_Bill_ReportWorkBillData RI 
							INNER JOIN  Aps_Bill_ReportWorkBillDefects RWD ON RWD.BillID = RI.BillID
							INNER JOIN dbo.Aps_Bas_Defects D ON D.DefectsID = RWD.DefectsID
							WHERE 1=1 AND RI.Deleted = '0' AND RI.BillAudit=1  {0}
							GROUP BY D.DefectsName
							ORDER BY SUM(RWD.DefectsBaseQty) DESC;
;                           SELECT * FROM #WebDefectsFBList WHERE RowIndex BETWEEN ({1}-1)*{2}+1 AND {1}*{2} ; DROP TABLE #WebDefectsFBList", _Where, _Model.Page.ToString(), _Model.PageSize.ToString());
                    // Parameters are bound even when _Where is empty.
                    DataTable _DT = _DB.QueryDataTable(_Sql, new { Begin = _Model.Begin, End = _Model.End });
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", _DT);
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }

        /// <summary>
        /// 获取大屏图表，工单任务界面数据
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebDataTargetList()
        {
            try
            {
                // Only ZTDBName is used here; the counters always describe the current day and
                // open bills.
                WebScreenModel _Model = JsonConvert.DeserializeObject<WebScreenModel>(Param.ToString());
                // Created before the query so a success with no result sets still returns an empty
                // DataTarget.
                DataTarget _DataTarget = new DataTarget();
                // The batch holds two statements, one for work orders and one for tasks. In each,
                // every UNION ALL branch fills one column with a count or sum and zeros the rest,
                // so the outer SUM collapses the branches into one row. Overdue means BillState
                // '1' with PlanEndTime not after now. Completed today compares the first ten
                // characters of style 121, the date part, with today's.
                using (IDbContext _DB = Manger.Resolve<IDbContextFactory>().CreateDbContext(_Model.ZTDBName))
                {
                    //获取工单数量等信息
                    string _Sql = string.Format(@"SELECT SUM(Tab.WorkNum) WorkNum,dbo.FN_Aps_NumberClearZero(SUM(Tab.PlanQty)) PlanQty,SUM(Tab.DelayNum) DelayNum,SUM(Tab.CompleteNum) CompleteNum,dbo.FN_Aps_NumberClearZero(SUM(Tab.ProduceNum)) ProduceNum FROM (
                                                SELECT COUNT(*) WorkNum,ISNULL(SUM(PlanBaseQty),0)  PlanQty,0 DelayNum,0 CompleteNum,0 AS ProduceNum FROM dbo.Aps_Bill_WorkOrderIndex WHERE BillState ='1' AND Deleted ='0'
                                                UNION ALL
                                                SELECT 0,0,COUNT(*),0,0 FROM Aps_Bill_WorkOrderIndex WHERE BillState ='1' AND PlanEndTime <= CONVERT(NVARCHAR(50),GETDATE(),121) AND Deleted ='0' --延期工单数
                                                UNION ALL
                                                SELECT 0,0,0,COUNT(*),0 FROM Aps_Bill_WorkOrderIndex WHERE BillState ='9'  AND CONVERT(NVARCHAR(10),RealityEndTime,121) = CONVERT(NVARCHAR(10),GETDATE(),121) AND Deleted ='0'  --今日完成工单数
                                                UNION ALL
                                                SELECT 0,0,0,0,ISNULL(SUM(GoodBaseQty),0) FROM Aps_Bill_WorkOrderIndex WHERE   CONVERT(NVARCHAR(10),CreateTime,121) = CONVERT(NVARCHAR(10),GETDATE(),121) AND Deleted ='0'  --今日工单产出数
                                                ) Tab


                                                SELECT SUM(Tab.TaskNum) TaskNum,dbo.FN_Aps_NumberClearZero(SUM(Tab.PlanQty)) PlanQty,SUM(Tab.DelayNum) DelayNum,SUM(Tab.CompleteNum) CompleteNum,dbo.FN_Aps_NumberClearZero(SUM(Tab.ProduceNum)) ProduceNum FROM (
                                                SELECT ISNULL(SUM(PlanBaseQty),0)  PlanQty,COUNT(*) TaskNum,0 DelayNum,0 CompleteNum,0 AS ProduceNum FROM Aps_Bill_TaskIndex WHERE BillState = '1' AND Deleted ='0'
                                                UNION ALL
                                                SELECT 0,0,COUNT(*),0,0 FROM Aps_Bill_TaskIndex  WHERE BillState ='1' AND PlanEndTime <= CONVERT(NVARCHAR(50),GETDATE(),121) AND Deleted ='0' --延期工单数
                                                UNION ALL
                                                SELECT 0,0,0,COUNT(*),0 FROM Aps_Bill_TaskIndex WHERE BillState ='9'  AND CONVERT(NVARCHAR(10),RealityEndTime,121) = CONVERT(NVARCHAR(10),GETDATE(),121) AND Deleted ='0'  --今日完成任务数
                                                UNION ALL
                                                  SELECT 0,0,0,0,ISNULL(SUM(RI.DefectsBaseQty),0) FROM  Aps_Bill_ReportWorkBillData RI  WHERE Deleted ='0' AND BillAudit='1' AND   CONVERT(NVARCHAR(10),RI.CreateTime,121) = CONVERT(NVARCHAR(10),GETDATE(),121)  AND RI.BillAudit=1  --今日不良品数
                                                ) Tab");

                    // ExecuteProcedureEx returns one DataTable per result set, in statement order:
                    // index 0 is work orders and index 1 is tasks.
                    DataTable[] _DT = _DB.ExecuteProcedureEx(_Sql);
                    if (_DT.Length > 0)
                    {
                        //工单相关数据
                        _DataTarget.WorkNum = _DT[0].Rows[0]["WorkNum"].ToString();
                        // Each value is read from the single row of the first set and stored as
                        // text.
                        _DataTarget.WorkPlanQty = _DT[0].Rows[0]["PlanQty"].ToString();
                        _DataTarget.WorkDelayNum = _DT[0].Rows[0]["DelayNum"].ToString();
                        _DataTarget.WorkCompleteNum = _DT[0].Rows[0]["CompleteNum"].ToString();
                        _DataTarget.WorkProduceNum = _DT[0].Rows[0]["ProduceNum"].ToString();
                        //任务相关数据
                        _DataTarget.TaskNum = _DT[1].Rows[0]["TaskNum"].ToString();
                        // Columns are read by the aliases of the second statement; PlanQty and
                        // ProduceNum share names with the first set but come from _DT[1].
                        _DataTarget.TaskPlanQty = _DT[1].Rows[0]["PlanQty"].ToString();
                        _DataTarget.TaskDelayNum = _DT[1].Rows[0]["DelayNum"].ToString();
                        _DataTarget.TaskCompleteNum = _DT[1].Rows[0]["CompleteNum"].ToString();
                        _DataTarget.TaskProduceNum = _DT[1].Rows[0]["ProduceNum"].ToString();
                    }
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", _DataTarget);
                }

            }
            catch (Exception ex)
            {
                // Same failure path as the other methods: log the exception and return ERROR.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }
    }
}
