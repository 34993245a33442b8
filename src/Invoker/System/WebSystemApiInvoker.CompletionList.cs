/*
 * Lists completion records for work orders and generates a bill from one of them, both against the
 * database named by ZTDBName in the request. WebCompletionList turns the JSON in Param into
 * filters, runs one SQL batch that fills a temporary table, and returns the total row count and
 * one page of rows. WebCompletionBillItem reads the stored quantities of one completion record and
 * passes them to PR_Aps_SubmitCompletionBill. It then writes the outcome back to that record and,
 * on success, submits an operation log. Each method catches any exception, logs it and returns an
 * ERROR result.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using Newtonsoft.Json;
using System.Dynamic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Carpa.Dependency;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Invoker.Basic;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Returns an object holding total (a string) and rows (a DataTable); total stays "0" and
        /// rows stays empty unless the batch returns result sets.
        /// </summary>
        public ExecuteResult WebCompletionList()
        {
            try
            {
                WebCompletionListModel Result = JsonConvert.DeserializeObject<WebCompletionListModel>(Param.ToString());
                DataTable[] DataTables = new DataTable[2];
                string total = "0";
                DataTable datatable = new DataTable();
                string sqltext = string.Empty;
                string where = string.Empty;
                // Code and comment filters go through SQL parameters; the product filter below is
                // written into the SQL text as a quoted list.
                if (!string.IsNullOrEmpty(Result.WorkBillCode))
                {
                    where += " AND WI.BillCode LIKE @WorkBillCode";
                }
                // Each id has its single quotes doubled and a null id becomes empty before the ids
                // are joined with commas.
                if (Result.PtypeIds.Count > 0)
                {
                    //转换为查询字符串
                    string BillIds = string.Join(",", Result.PtypeIds.Select(id => (id ?? string.Empty).Replace("'", "''")));
                    // Replacing each comma with "','" and wrapping the result in quotes gives the
                    // IN list; for example ["A1","B'2"] becomes "A1,B''2", then IN('A1','B''2').
                    BillIds = BillIds.Replace(",", "','");
                    where += @" AND P.PTypeID IN('" + BillIds + @"')";
                }
                if (!string.IsNullOrEmpty(Result.WorkBillComment))
                {
                    where += " AND WI.Comment LIKE @WorkBillComment";
                }
                // Both patterns are built even when a filter is absent, so an empty code becomes
                // "%%"; they only take effect when the matching LIKE clause was appended above.
                var parameter = new
                {
                    WorkBillCode = $"%{Result.WorkBillCode}%",
                    WorkBillComment = $"%{Result.WorkBillComment}%"
                };
                using (var connection = Manger.Resolve<IDbContextFactory>().CreateDbContext(Result.ZTDBName))
                {
                    // RowIndex numbers the filtered rows by SysID descending, and the page bounds
                    // are computed here; Page 2 with PageSize 20 selects RowIndex 21 to 40. The
                    // batch returns the count first and the page second, then drops
                    // #WebCompletionTab.
                    sqltext = $@"SELECT ROW_NUMBER() OVER( ORDER BY ErpC.SysID DESC ) AS RowIndex,ErpC.SysID,WI.BillID,P.PTypeID,WI.BillCode,P.PTypeCode,P.PTypeName,P.Standard,P.Type,REPLACE(PItem.FullName,'я','/') as Item,ErpC.ProduceDate,ErpC.ValidDate,ErpC.GoodsNumber,
                                        dbo.FN_Aps_NumberClearZero(WI.PlanBaseQty) PlanBaseQty,dbo.FN_Aps_NumberClearZero(ISNULL(WI.GoodBaseQty,0)) LastGoodBaseQty,dbo.FN_Aps_NumberClearZero(ISNULL(ErpC.GoodBaseQty,0)) AS CompletionGoodBaseQty ,dbo.FN_Aps_NumberClearZero(ISNULL(Task.TaskGoodBaseQty,0)) TaskGoodBaseQty,dbo.FN_Aps_NumberClearZero(ISNULL(ErpC.DefectsBaseQty,0)) AS CompletionDefectsBaseQty,dbo.FN_Aps_NumberClearZero(ISNULL(ErpC.BaseQty,0)) CompletionNum,ErpC.BillStatus,
                                        CONVERT(NVARCHAR(50),ErpC.CreateTime,121) CreateTime,U.UserName INTO #WebCompletionTab FROM Aps_Bill_ErpGenerateCompletionBill ErpC 
                                        INNER JOIN Aps_Bill_WorkOrderIndex WI ON WI.BillID = ErpC.BillID
                                        INNER JOIN dbo.Aps_Bas_PType P ON P.PTypeID = ErpC.ProductPTypeID
                                        LEFT JOIN Bas_PType_Item PItem ON PItem.ItemID = ErpC.ErpItemID
                                        LEFT JOIN (SELECT WorkOrderBillID,SUM(GoodBaseQty) TaskGoodBaseQty FROM dbo.Aps_Bill_TaskIndex  WHERE 1=1 AND Deleted = '0' GROUP BY WorkOrderBillID) Task ON Task.WorkOrderBillID = WI.BillID
                                        --INNER JOIN Bill_SelfMadeIndex BI ON BI.BillNumberId = ErpC.ErpBillID AND BI.BillCode= ErpC.ErpBillCode
                                        INNER JOIN dbo.Aps_Sys_User U ON U.LoginID = ErpC.CreateLoginID
                                        WHERE ErpC.Deleted = '0' {where}
                                        SELECT COUNT(*) total FROM #WebCompletionTab;
                                        SELECT * FROM #WebCompletionTab WHERE RowIndex  BETWEEN {((Result.Page - 1) * Result.PageSize) + 1} AND {(Result.Page * Result.PageSize)};
                                        DROP TABLE #WebCompletionTab";
                    // The code expects the count table at index 0 and the page table at index 1,
                    // matching the order of the SELECTs in the batch.
                    DataTables = connection.ExecuteProcedureEx(sqltext, parameter);

                    // If the batch returns no result sets, the method returns ERROR with total "0"
                    // and an empty table.
                    if (DataTables.Count() > 0)
                    {
                        total = DataTables[0].Rows[0]["total"].ToString();
                        datatable = DataTables[1];
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { total = total, rows = datatable });
                    }
                    else
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { total = total, rows = datatable });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a bad JSON Param, is logged and returns ERROR with an
                // empty object.
                Logger.Error(ex.ToString()); return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }


        }

        /// <summary>
        /// Generates a bill from one completion record (SysID) for one work order (WorkBillID) and
        /// records the result on that record.
        /// </summary>
        public ExecuteResult WebCompletionBillItem()
        {
            try
            {
                WebCompletionBillItemModel Result = JsonConvert.DeserializeObject<WebCompletionBillItemModel>(Param.ToString());
                using (var connection = Manger.Resolve<IDbContextFactory>().CreateDbContext(Result.ZTDBName))
                {
                    string goodbaseqty = string.Empty;
                    string defectsbaseqty = string.Empty;
                    string wagestotal = string.Empty;
                    var CompletionReturnTab = connection.QueryDataTable($"SELECT GoodBaseQty,DefectsBaseQty,WagesTotal FROM Aps_Bill_ErpGenerateCompletionBill WHERE SysID=@sysid", new { sysid = Result.SysID });
                    // If no record matches the SysID, the method returns an error before the
                    // procedure is called, so nothing is updated.
                    if (CompletionReturnTab.Rows.Count > 0)
                    {
                        goodbaseqty = CompletionReturnTab.Rows[0]["GoodBaseQty"].ToString();
                        defectsbaseqty = CompletionReturnTab.Rows[0]["DefectsBaseQty"].ToString();
                        wagestotal = CompletionReturnTab.Rows[0]["WagesTotal"].ToString();
                    }
                    else
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "生单失败", "", @"未找到对应完工入库数据");
                    }
                    SqlDbParameters Parameters = new SqlDbParameters();
                    //执行生单
                    Parameters.Add("@billid", Result.WorkBillID);
                    // A DBNull column gives an empty string from ToString, so a missing quantity
                    // is sent as 0; any other value must parse as a decimal.
                    Parameters.Add("@goodbaseqty", string.IsNullOrEmpty(goodbaseqty) ? 0 : decimal.Parse(goodbaseqty));
                    Parameters.Add("@defectsbaseqty", string.IsNullOrEmpty(defectsbaseqty) ? 0 : decimal.Parse(defectsbaseqty));
                    Parameters.Add("@wagestotal", string.IsNullOrEmpty(wagestotal) ? 0 : decimal.Parse(wagestotal));
                    Parameters.Add("@loginid", Result.LoginID);
                    string strProcName = $"EXEC PR_Aps_SubmitCompletionBill @billid=@billid,@goodbaseqty = @goodbaseqty,@defectsbaseqty=@defectsbaseqty,@wagestotal=@wagestotal,@loginid=@loginid";
                    // The procedure is expected to return a row with returnvalue, erpbillid and
                    // errormsg columns.
                    DataTable erpTab = connection.QueryDataTable(strProcName, Parameters);
                    if (erpTab.Rows.Count > 0)
                    {
                        // Only a returnvalue of "1" counts as success; any other value takes the
                        // failure branch.
                        if (erpTab.Rows[0]["returnvalue"].ToString() == "1")
                        {
                            string erpbillid = erpTab.Rows[0]["erpbillid"].ToString();
                            // The bill code is looked up only to fill DataCode and Content in the
                            // log entry.
                            string erpbillcode = connection.ExecuteScalar<string>($@"select BillCode from Bill_SelfMadeIndex where BillNumberId=@erpbillid", new { erpbillid = erpbillid });
                            // On success the record gets BillStatus 1 and the new ErpBillID, and
                            // any earlier error message is cleared.
                            connection.Execute("Update Aps_Bill_ErpGenerateCompletionBill set BillStatus=1,ErpBillID=@ErpBillID,GenerateBillErrorMsg='' where SysID=@SysID", new { ErpBillID = erpbillid, SysID = Result.SysID });
                            //记录日志
                            SubmitLogReqModel SubmitLogReqModel = new SubmitLogReqModel();
                            // OperateTime is local time formatted with milliseconds.
                            SubmitLogReqModel.loginid = Result.LoginID; SubmitLogReqModel.OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            SubmitLogReqModel.Platform = ("PC"); SubmitLogReqModel.IP = (""); SubmitLogReqModel.LogType = ("0"); SubmitLogReqModel.OperateType = ("6");
                            SubmitLogReqModel.ModuleType = ("WorkOrder"); SubmitLogReqModel.DataID = (Result.WorkBillID);
                            SubmitLogReqModel.DataCode = (erpbillcode); SubmitLogReqModel.Content = (@"工单【" + erpbillcode + @"】中产品完工入库");
                            SubmitLogReqModel.Comment = "";
                            // The log is written on the same open connection before the success
                            // result is returned.
                            SystemApiInvoker.SubmitLog(connection, SubmitLogReqModel);
                            return new ExecuteResult(ResCodeEnum.SUCCESS, "生单成功", "", "success");
                        }
                        else
                        {
                            string Errormsg = erpTab.Rows[0]["errormsg"].ToString();
                            // On failure the record gets BillStatus 0, GenerateBillTime is set to
                            // an empty string, and the procedure's message is stored and also
                            // returned to the caller.
                            connection.Execute("Update Aps_Bill_ErpGenerateCompletionBill set BillStatus=0,GenerateBillTime='',GenerateBillErrorMsg=@ErrorMsg where SysID=@SysID", new { ErrorMsg = Errormsg, SysID = Result.SysID });
                            return new ExecuteResult(ResCodeEnum.ERROR, @"生单失败:" + Errormsg, "", "error");
                        }
                    }
                    else
                    {
                        // If the procedure returns no row, the method reports failure without a
                        // reason and leaves the record unchanged.
                        return new ExecuteResult(ResCodeEnum.ERROR, @"生单失败:", "", "error");
                    }
                }
            }
            catch (Exception ex)
            { Logger.Error(ex.ToString()); return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error"); }
        }
    }
}
