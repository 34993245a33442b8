/*
 * Answers three web lookups: a product with its default unit and stock, one process's progress
 * within a work order, and a work order's header with quantities and defect ratio. Each method
 * deserializes the inherited Param into a request model and opens a database context for the
 * model's ZTDBName. It then runs parameterized SQL and wraps the resulting DataTable in an
 * ExecuteResult. The two work order methods first read a decimal-place setting through GetSysPoint
 * and format it into the SQL text as the NUMERIC scale. Any exception is logged and turned into an
 * ERROR result instead of propagating.
 */
using System;
using System.CodeDom;
using System.Data;
using System.Net.Mail;
using Carpa;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using NPOI.HSSF.Record.AutoFilter;
using NPOI.SS.Formula.Functions;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// 系统相关API调用类
    /// </summary>
    public partial class WebSystemApiInvoker:BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Returns the product PTypeID joined to its default, non-stopped unit, with a stock
        /// quantity. The "-1" ItemID check below chooses whether that stock is limited to one
        /// ItemID or summed over all of them.
        /// </summary>
        public ExecuteResult GetPTypeInfo()
        {
            try
            {
                // A null Param, or JSON that does not fit the model, throws here and ends in the
                // ERROR result from the catch block.
                WebGetPTypeInfoReqModel reqModel = JsonConvert.DeserializeObject<WebGetPTypeInfoReqModel>(Param.ToString());
                DataTable dataTable = new DataTable();
                var sqlStr = "";
                #region  sqlStr
                // With a real ItemID, stock is a correlated subquery summing Main_GoodsStocks_Qty
                // for that PID and ItemID. With "-1", the else branch left-joins per-PID totals
                // across every ItemID. In both branches a product with no stock rows is still
                // returned, with a NULL passed to FN_Aps_NumberClearZero.
                if (reqModel.ItemID != "-1")
                {
                    sqlStr = @"SELECT p.PTypeName,p.Standard,p.Type,p.Area,p.ErpPID,dbo.FN_Aps_NumberClearZero((SELECT SUM(Qty) Qty FROM Main_GoodsStocks_Qty WHERE PID = p.ErpPID AND ItemID = @ItemID GROUP BY PID,ItemID)) StockQty,Au.UnitName,p.UseBatch,p.ItemTypeID,p.UseLifeDay,p.RoutingID FROM dbo.Aps_Bas_PType p
                                INNER JOIN Aps_Bas_PTypeUnit pu ON pu.PTypeID = p.PTypeID AND pu.IsDefault = '1'
                                INNER JOIN Aps_Bas_Unit Au ON Au.ErpUID = pu.ErpUID AND au.UnitID = pu.UnitID AND pu.IsDefault = '1' AND pu.IsStop = '0'
								WHERE p.PTypeID = @PTypeID";
                }
                else
                {
                    sqlStr = @"SELECT p.PTypeName,p.Standard,p.Type,p.Area,p.ErpPID,dbo.FN_Aps_NumberClearZero(Stockqty.Qty) StockQty,Au.UnitName,p.UseBatch,p.ItemTypeID,p.UseLifeDay,p.RoutingID FROM dbo.Aps_Bas_PType p
                                LEFT JOIN (SELECT PID,SUM(Qty) Qty FROM Main_GoodsStocks_Qty WHERE 1=1 GROUP BY PID) Stockqty ON Stockqty.PID = P.ErpPID
                                INNER JOIN Aps_Bas_PTypeUnit pu ON pu.PTypeID = p.PTypeID AND pu.IsDefault = '1'
                                INNER JOIN Aps_Bas_Unit Au ON Au.ErpUID = pu.ErpUID AND au.UnitID = pu.UnitID AND pu.IsDefault = '1' AND pu.IsStop = '0'
                                WHERE p.PTypeID = @PTypeID";
                }
                #endregion
                // The context is bound to the database named by ZTDBName and is disposed when the
                // block ends, including when an exception is thrown.
                using (var dbCon = Manger.Resolve<IDbContextFactory>().CreateDbContext(reqModel.ZTDBName))
                {
                    SqlDbParameters sqlDbParameters = new SqlDbParameters();
                    // The procedure runs before the select on the same context, so the select
                    // reads whatever state the procedure leaves. @FullDataDo is passed as the
                    // string "0".
                    sqlDbParameters.Add("@FullDataDo", "0");
                    var sqlPR = "EXEC dbo.PR_Aps_PTypeInfoSync @FullDataDo;";
                    dbCon.Execute(sqlPR, sqlDbParameters);
                    // Both parameters are always supplied. In the "-1" branch the query text has
                    // no @ItemID, so that value goes unused.
                    dataTable = dbCon.QueryDataTable(sqlStr,new
                    {
                        PTypeID = reqModel.PTypeID,
                        ItemID  = reqModel.ItemID
                    });
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", dataTable);
            }
            catch (Exception ex)
            {
                // The full exception text goes to the log. The caller gets only an ERROR code with
                // no data table, unlike the other two methods, which return an empty one.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// Returns the progress of one process (ProcessID) in one work order line, identified by
        /// WorkOrderBillID together with WorkOrderDetailID.
        /// </summary>
        public ExecuteResult WebGetWorkProcessDetail()
        {

            try
            {
                GetWorkProcessDetailModel reqModel = JsonConvert.DeserializeObject<GetWorkProcessDetailModel>(Param.ToString());
                DataTable dataTable = new DataTable();
                var sqlStr = string.Empty;
                #region sqlStr
                using (var dbCon = Manger.Resolve<IDbContextFactory>().CreateDbContext(reqModel.ZTDBName))
                {
                    DataTable SysParamData = new DataTable();
                    int decimalPlaces = 8;
                    // The scale comes from ConfigValue in the second row (index 1) of the
                    // GetSysPoint table and replaces the default of 8. If that table has fewer
                    // than two rows, this throws and lands in the catch. For a ConfigValue of 2,
                    // every {0} becomes NUMERIC(28,2).
                    decimalPlaces = GetSysPoint(reqModel.ZTDBName).Rows[1]["ConfigValue"].ParseToInt();

                    // Only decimalPlaces is written into the text by string.Format; the IDs go in
                    // as SQL parameters. The body part groups task rows by plan, good, defect and
                    // state values, and takes the latest non-deleted report time in style 120
                    // (yyyy-mm-dd hh:mi:ss). Task totals CompleteBaseQty and PlanBaseQty over the
                    // matching tasks and is inner-joined, so no task rows means an empty table.
                    // AuditTab adds sums from audited and pending reports, defaulted to 0 when no
                    // reports match.
                    sqlStr = string.Format(@"SELECT body.*,dbo.FN_Aps_NumberClearZero(cast(Task.TaskNum as  NUMERIC(28,{0}))) as TaskNum,dbo.FN_Aps_NumberClearZero(cast(Task.TaskTotalNum as NUMERIC(28,{0}))) as TaskTotalNum,dbo.FN_Aps_NumberClearZero(ISNULL(cast(AuditTab.AuditDefectsQty as NUMERIC(28,{0})),0)) AuditDefectsQty,dbo.FN_Aps_NumberClearZero(ISNULL(cast(AuditTab.AuditGoodQty AS NUMERIC(28,{0})),0)) AuditGoodQty FROM (
                                        SELECT ABT.TaskProcessID AS ProcessId,p.ProcessName AS ProcessName,ABT.WorkOrderBillID,ABT.BillState AS BillState,dbo.FN_Aps_NumberClearZero(ABT.PlanBaseQty) as PlanBaseQty,
                                        dbo.FN_Aps_NumberClearZero(ABT.GoodBaseQty) GoodQty,dbo.FN_Aps_NumberClearZero(ABT.DefectsBaseQty) AS DefectsQty,CONVERT(NVARCHAR(50),MAX(ABR.CreateTime),120)  ReportWorkEndTime
                                        FROM dbo.Aps_Bill_TaskIndex ABT 
                                        LEFT JOIN Aps_Bill_ReportWorkBillData ABR ON ABT.BillID = ABR.TaskBillID AND ABR.Deleted='0'
                                        INNER JOIN dbo.Aps_Bas_Process P ON p.ProcessID = ABT.TaskProcessID
                                        WHERE ABT.WorkOrderDetailID=@WorkOrderDetailID  AND ABT.WorkOrderBillID = @WorkOrderBillID AND ABT.TaskProcessID =@TaskProcessID AND ABT.Deleted='0'
                                        GROUP BY  ABT.TaskProcessID ,p.ProcessName ,ABT.WorkOrderBillID,ABT.PlanBaseQty,ABT.GoodBaseQty,ABT.DefectsBaseQty,ABT.BillState
                                        ) body  											
                                        INNER JOIN (
                                        SELECT WorkOrderBillID,TaskProcessID,SUM(CompleteBaseQty) AS TaskNum ,SUM(PlanBaseQty) AS TaskTotalNum FROM Aps_Bill_TaskIndex WHERE  deleted='0' AND WorkOrderDetailID=@WorkOrderDetailID  AND WorkOrderBillID = @WorkOrderBillID AND TaskProcessID = @TaskProcessID GROUP BY WorkOrderBillID,TaskProcessID          
                                        )Task ON Task.TaskProcessID = body.ProcessId AND Task.WorkOrderBillID = body.WorkOrderBillID
                                        LEFT JOIN (
                                        SELECT AU.WorkOrderBillID,SUM(AuditGoodQty) AuditGoodQty ,SUM(AuditDefectsQty) AuditDefectsQty FROM (
										--已审核
										SELECT ABR.WorkOrderBillID,SUM(ABR.GoodBaseQty) AuditGoodQty ,0 AuditDefectsQty FROM Aps_Bill_ReportWorkBillData ABR 
                                        INNER JOIN dbo.Aps_Bill_TaskIndex task ON task.BillID = ABR.TaskBillID
                                        WHERE ABR.BillAudit ='1' AND task.deleted='0' AND ABR.Deleted='0' AND ABR.WorkOrderBillID = @WorkOrderBillID AND ABR.TaskProcessID =@TaskProcessID AND task.WorkOrderDetailID=@WorkOrderDetailID GROUP BY ABR.WorkOrderBillID
										--待审核
										UNION ALL
										SELECT ABR.WorkOrderBillID,0 AuditGoodQty ,SUM(ABR.GoodBaseQty) AuditDefectsQty FROM Aps_Bill_ReportWorkBillData ABR 
                                        INNER JOIN dbo.Aps_Bill_TaskIndex task ON task.BillID = ABR.TaskBillID
                                        WHERE ABR.BillAudit ='0' AND task.deleted='0' AND ABR.Deleted='0' AND ABR.WorkOrderBillID = @WorkOrderBillID AND ABR.TaskProcessID =@TaskProcessID AND task.WorkOrderDetailID=@WorkOrderDetailID GROUP BY ABR.WorkOrderBillID
                                        )AU GROUP BY  AU.WorkOrderBillID
                                        ) AuditTab ON AuditTab.WorkOrderBillID = body.WorkOrderBillID WHERE 1=1 ", decimalPlaces);
                #endregion
                    // Example: two matching tasks planned at 100 and 50, with 30 and 20 completed,
                    // give TaskTotalNum 150 and TaskNum 50. If the two tasks' plan or good
                    // quantities differ, body yields two rows, and each carries those same totals.
                    dataTable = dbCon.QueryDataTable(sqlStr, new
                    {
                        WorkOrderBillID = reqModel.WorkOrderBillID,
                        TaskProcessID = reqModel.ProcessID,
                        WorkOrderDetailID = reqModel.WorkOrderDetailID,
                    });
                }
                // A query that finds no rows still comes back as SUCCESS, with an empty table.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dataTable);
            }
            catch (Exception ex)
            {
                // A fresh empty table is passed, so the ERROR result still carries a DataTable
                // object.
                DataTable dataTable = new DataTable();
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", dataTable);
            }
        }

        /// <summary>
        /// Returns the header of one work order: product, default unit, stock, plan and good
        /// quantities, defect total and ratio, plus the code and type name of the bill it came
        /// from.
        /// </summary>
        public ExecuteResult WebGetWorkBaseInfo()
        {
            try
            {
                GetWorkCustomInfoModel reqModel = JsonConvert.DeserializeObject<GetWorkCustomInfoModel>(Param.ToString());
                DataTable dataTable = new DataTable();
                var sqlStr = string.Empty;
                
                #region sqlStr
                using (var dbCon = Manger.Resolve<IDbContextFactory>().CreateDbContext(reqModel.ZTDBName))
                {
                    DataTable SysParamData = new DataTable();
                    int decimalPlaces = 8;
                    // Same scale lookup as in WebGetWorkProcessDetail. Here it scales the plan,
                    // good, defect and ratio columns, while StockQty stays at NUMERIC(28,8).
                    decimalPlaces = GetSysPoint(reqModel.ZTDBName).Rows[1]["ConfigValue"].ParseToInt();

                    // The batch first resolves the source bill. Only a work order with BillSource
                    // '5' sets @BillType and @BillID, and only the three listed types fill
                    // @SourceBillCode and a type name from their own index table. In every other
                    // case both stay NULL, so BillTypeName returns '' and SourceBillCode returns
                    // NULL. DefectsBaseRatio is defects / (defects + good) * 100, and is 0 when
                    // that sum is 0; for example, 2 defective and 8 good give 20.
                    sqlStr = String.Format(@"DECLARE @SourceBillCode NVARCHAR(50),@BillType NVARCHAR(50),@BillID NVARCHAR(50),@BillTypeName  NVARCHAR(100)
                                        SELECT @BillType =  SourceBillType,@BillID = SourceBillID FROM dbo.Aps_Bill_WorkOrderIndex WHERE BillID = @WorkOrderBillID AND BillSource ='5'
                                        IF @BillType = 'SaleOrder'
                                        BEGIN
	                                        SELECT @SourceBillCode = BillCode FROM dbo.Bill_OrderIndex WHERE BillNumberId=@BillID
	                                        SET @BillTypeName = '销售订单'
                                        END
                                        ELSE IF @BillType='ManufactureTaskBill'
                                        BEGIN
                                            SELECT @SourceBillCode = BillCode FROM dbo.Bill_SelfMadeOrderIndex WHERE BillNumberId=@BillID
	                                        SET @BillTypeName = '生产任务单'
                                        END
                                        ELSE IF @BillType='SaleBill'
                                        BEGIN
                                            SELECT @SourceBillCode = BillCode FROM dbo.Bill_SaleIndex WHERE BillNumberId=@BillID
	                                        SET @BillTypeName = '销售出库单'
                                        END
                                        SELECT ABWOI.BillID,ABWOI.BillCode,ABWOI.BillSource,ABWOI.SourceBillType,ABWOI.SourceBillID,ABWOI.SourceDetailID,ABWOI.CreateTime,P.ErpPID,CONVERT(NVARCHAR(16),ABWOI.PlanBeginTime,120) PlanBeginTime ,CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120) PlanEndTime,p.TypeID,p.PTypeID,p.PTypeName,p.PTypeCode,p.Standard,p.Type,p.Area,CAST(p.usebatch AS VARCHAR(1)) as usebatch,
                                            REPLACE(PItem.FullName,'я','/') AS ptypeitem,PItem.ItemID AS ptypeitemid,ABWOI.GoodsNumber,ABWOI.ProduceDate,ABWOI.ValidDate, dbo.FN_Aps_NumberClearZero(ISNULL(cast(SUM(Stockqty.Qty) as NUMERIC(28,8)),0)) StockQty,Au.UnitName,CAST(ABWOI.erpgeneratestatus as VARCHAR(1)) as erpgeneratestatus,
                                            dbo.FN_Aps_NumberClearZero(cast(SUM(ABWOI.PlanBaseQty) as NUMERIC(28,{0}))) AS PlanBaseQty,
                                            dbo.FN_Aps_NumberClearZero(cast(SUM(ABWOI.GoodBaseQty) as NUMERIC(28,{0}))) AS GoodBaseQty,
										    dbo.FN_Aps_NumberClearZero(cast(SUM(DefectsQty.DefectsBaseQty) as NUMERIC(28,{0}))) AS DefectsBaseQty,
                                            dbo.FN_Aps_NumberClearZero(cast(CASE WHEN  (SUM(DefectsQty.DefectsBaseQty) + SUM(ABWOI.GoodBaseQty)) = 0 THEN '0' ELSE dbo.FN_Aps_NumberClearZero((SUM(DefectsQty.DefectsBaseQty) / (SUM(DefectsQty.DefectsBaseQty) + SUM(ABWOI.GoodBaseQty) ))*100) END as NUMERIC(28,{0})))     AS DefectsBaseRatio,ABWOI.Comment,
                                            ISNULL(@BillTypeName,'') as BillTypeName ,@SourceBillCode as SourceBillCode   
                                        FROM Aps_Bill_WorkOrderIndex ABWOI
                                        LEFT JOIN Bas_PType_Item PItem ON PItem.ItemID = ABWOI.ErpItemID
                                        INNER JOIN Aps_Bas_PType P ON p.PTypeID = ABWOI.ProductPTypeID
                                        INNER JOIN Aps_Bas_PTypeUnit pu ON pu.PTypeID = P.PTypeID AND pu.IsDefault = '1'
                                        INNER JOIN Aps_Bas_Unit Au ON Au.ErpUID = pu.ErpUID AND au.UnitID = pu.UnitID AND pu.IsDefault = '1' AND pu.IsStop = '0'
                                         LEFT JOIN (SELECT PID,SUM(Qty) Qty FROM Main_GoodsStocks_Qty WHERE 1=1 GROUP BY PID) Stockqty ON Stockqty.PID = P.ErpPID
                                        LEFT JOIN (SELECT WorkOrderBillID,SUM(DefectsBaseQty) DefectsBaseQty FROM dbo.Aps_Bill_TaskIndex WHERE Deleted='0' AND WorkOrderBillID=@WorkOrderBillID GROUP BY WorkOrderBillID) DefectsQty  ON  DefectsQty.WorkOrderBillID = ABWOI.BillID
                                        WHERE 1=1 AND ABWOI.BillID=@WorkOrderBillID
                                        GROUP BY ABWOI.BillID,ABWOI.BillCode,ABWOI.BillSource,ABWOI.SourceBillType,ABWOI.SourceBillID,ABWOI.SourceDetailID,ABWOI.CreateTime,P.ErpPID,ABWOI.PlanBeginTime,ABWOI.PlanEndTime,p.TypeID,p.PTypeID,p.PTypeName,p.PTypeCode,p.Standard,p.Type,p.Area,p.usebatch,PItem.FullName,PItem.ItemID,ABWOI.GoodsNumber,ABWOI.ProduceDate,ABWOI.ValidDate,Au.UnitName,ABWOI.erpgeneratestatus,ABWOI.Comment", decimalPlaces);
                #endregion
                    // WorkOrderBillID feeds both the DECLARE/IF prelude and the main select. An
                    // unknown ID yields an empty table with SUCCESS, not an error.
                    dataTable = dbCon.QueryDataTable(sqlStr,new
                    {
                        WorkOrderBillID = reqModel.WorkOrderBillID
                    });
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dataTable);
            }
            catch (Exception ex)
            {
                // As in WebGetWorkProcessDetail, a failure returns the ERROR code with an empty
                // table after logging the exception.
                DataTable dataTable = new DataTable();
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", dataTable);
            }

        }
    }
}
