/*
 * Serves web-side lookups and actions for material bills and work reporting. Each method reads its
 * JSON request from Param and opens a database context for the account set named by ZTDBName.
 * Three list methods run fixed queries that return two columns each. One method submits a material
 * bill through a stored procedure and marks the local bill index on success, and another builds a
 * paged per-day summary of work orders. Every method catches any exception, logs it through Logger
 * and returns an ERROR result with an empty object, so callers never see the exception itself.
 */
using System;
using System.Data;
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        public ExecuteResult WebBillTypeList()
        {
            try
            {
                var pubModel = JsonConvert.DeserializeObject<PubReqDataModel>(Param.ToString());

                DataTable billdt = new DataTable();

                using (var xcon = Manger.Resolve<IDbContextFactory>().CreateDbContext(pubModel.ZTDBName))
                {
                    // Only the two material bill types are returned: the issue bill and its return
                    // bill.
                    var sql = "SELECT BillType,BillName FROM Aps_Sys_BillName WHERE BillType = 'MaterialBackBill' OR BillType = 'MaterialBill'";
                    billdt = xcon.QueryDataTable(sql);

                    // The DataTable is wrapped in an anonymous object, so the payload exposes it
                    // under the property name billdt.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { billdt });

                }
            }
            catch (Exception ex)
            {
                // The error result carries no message, so the logged exception text is the only
                // record of the cause.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }

        public ExecuteResult WebStockNameList()
        {
            try
            {
                var pubModel = JsonConvert.DeserializeObject<PubReqDataModel>(Param.ToString());

                DataTable billdt = new DataTable();

                using (var xcon = Manger.Resolve<IDbContextFactory>().CreateDbContext(pubModel.ZTDBName))
                {
                    // Returns only leaf stock rows. Rows under the root parent, deleted or stopped
                    // rows, and rows with any child count are excluded.
                    var sql = "SELECT KTypeID,StockName FROM Aps_Bas_Stock WHERE ParID <> 'root' AND Deleted = 0 AND IsStop = 0  AND  soncount=0 AND sonnum=0";
                    billdt = xcon.QueryDataTable(sql);

                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { billdt });

                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }


        public ExecuteResult WebWorkShopNameList()
        {
            try
            {
                var pubModel = JsonConvert.DeserializeObject<PubReqDataModel>(Param.ToString());

                DataTable billdt = new DataTable();

                using (var xcon = Manger.Resolve<IDbContextFactory>().CreateDbContext(pubModel.ZTDBName))
                {
                    // Applies the same leaf-only filters as the stock list, here to workshops.
                    var sql = "SELECT WorkShopID,WorkShopName FROM Aps_Bas_WorkShop WHERE ParID <> 'root' AND Deleted = 0 AND IsStop = 0  AND  soncount=0 AND sonnum=0";
                    billdt = xcon.QueryDataTable(sql);

                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { billdt });

                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }

        public ExecuteResult WebMaterialCreateOrder()
        {
            try
            {
                var pubModel = JsonConvert.DeserializeObject<WebMaterialCreateOrderModel>(Param.ToString());

                DataTable billdt = new DataTable();
                string sql = string.Empty;
                using (var xcon = Manger.Resolve<IDbContextFactory>().CreateDbContext(pubModel.ZTDBName))
                {
                    // The procedure's first row is expected to carry ReturnValue, BillNumberId and
                    // ErrorMsg, which are read below.
                    var res = xcon.QueryDataTable("EXEC PR_Aps_SubmitErpMaterialBackBillData @billid", new { billid = pubModel.BillID });
                    if(res.Rows.Count > 0)
                    {
                        // Only the exact string "1" counts as success. Any other value, including
                        // an empty one, takes the error branch.
                        if(res.Rows[0]["ReturnValue"].ToString() == "1")
                        {
                            // Runs only after the procedure has reported success. It sets
                            // ErpBillStatus to 1 and stores the returned BillNumberId as
                            // ErpBillID, which links the local bill to the ERP document.
                            xcon.Execute("update Aps_Bill_MaterialBillIndex set ErpBillStatus=1,ErpBillID=@erpbillid where BillID=@billid", new { billid = pubModel.BillID, erpbillid = res.Rows[0]["BillNumberId"].ToString() });
                            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "success");
                        }
                        else
                        {
                            // The message is a fixed prefix followed by the ErrorMsg the procedure
                            // returned.
                            return new ExecuteResult(ResCodeEnum.ERROR, "同步erp失败：" + res.Rows[0]["ErrorMsg"].ToString(), "", "error");
                        }
                    }

                }
                // Reached when the procedure returns no rows, which yields an ERROR result with an
                // empty message.
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }

        /// <summary>
        /// WEB报工统计List
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebWorkQtyList()
        {
            try
            {
                var pubModel = JsonConvert.DeserializeObject<WebScreenModel>(Param.ToString());

                using (var xcon = Manger.Resolve<IDbContextFactory>().CreateDbContext(pubModel.ZTDBName))
                {

                    // The loop writes one row per day from Begin to End inclusive. For example, if
                    // Begin is three days before End, @Ds starts at 3 and the loop inserts End-3,
                    // End-2, End-1 and End, giving four rows. These days are inner-joined to
                    // non-deleted work orders with BillState '9', grouped by the yyyy-mm-dd form
                    // of RealityEndTime, so days with no orders drop out. SUBSTRING from position
                    // 6 keeps only the month-day part. WorkReportNum is the sum of good and defect
                    // base quantities passed through FN_Aps_NumberClearZero. Both temp tables are
                    // dropped at the end of the batch.
                    string sql = @" CREATE TABLE #ScreenWorkQty_Date
                                (Date VARCHAR(50))

                                DECLARE @Ds INT
							    SELECT @Ds = DATEDIFF(DAY,@Begin,@End)


                                WHILE (@Ds>=0)
                                BEGIN
                                    INSERT INTO #ScreenWorkQty_Date(Date)
                                    SELECT CONVERT(VARCHAR(10),DATEADD(d,-@Ds,@End),120);
                                    SET @Ds = @Ds-1
                                END

							            SELECT ROW_NUMBER() OVER(ORDER BY WI.WorkNum DESC) RowIndex,SUBSTRING(D.Date,6,10) AS Date,WI.WorkNum,WI.WorkReportNum INTO  #WebScreenWorkQtyList FROM #ScreenWorkQty_Date D 
							            INNER JOIN (
							            SELECT CONVERT(NVARCHAR(10),RealityEndTime,120) RealityEndTime,COUNT(1) WorkNum,dbo.FN_Aps_NumberClearZero(SUM(GoodBaseQty) + SUM(DefectsBaseQty))  WorkReportNum FROM dbo.Aps_Bill_WorkOrderIndex  WHERE 1=1 AND Deleted='0' AND BillState='9' GROUP BY CONVERT(NVARCHAR(10),RealityEndTime,120)
							            ) WI ON D.Date = WI.RealityEndTime
							            WHERE 1=1 ORDER BY D.Date; SELECT * FROM #WebScreenWorkQtyList WHERE RowIndex BETWEEN (@Page-1)*@PageSize+1 AND @Page*@PageSize  DROP TABLE #ScreenWorkQty_Date,#WebScreenWorkQtyList";
                    // The page bounds are computed from Page and PageSize for BETWEEN on RowIndex, and RowIndex is
                    // numbered by WorkNum descending, so rows are picked by work order count
                    // rather than by date.
                    var dt = xcon.QueryDataTable(sql, new { Begin = pubModel.Begin, End = pubModel.End, Page = pubModel.Page, PageSize = pubModel.PageSize });
                    // SELECT INTO returns no result set, so dt holds only the rows of the paged
                    // SELECT.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dt);

                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }
    }
}
