/*
 * Serves three web endpoints for material bills on the shared invoker: a filtered, paged list, a
 * delete, and a per-bill detail query. Each handler deserializes the JSON in Param into its own
 * input model, opens a database context from the resolved IDbContextFactory, runs SQL, and wraps
 * the outcome in an ExecuteResult. The list and detail handlers open the database named in the
 * request directly. Delete first resolves a connection string, runs a stored procedure, then, on
 * success, writes an operation log through SystemApiInvoker.SubmitLog on the same connection.
 */
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Dto.Output;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Data;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 物料单据列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebMateriallList()
        {
            try
            {
                // If deserialization fails, or any of the four filter lists is null and its Count
                // throws, the catch below returns ERROR with an empty object.
                WebMateriallListModel InputParam = JsonConvert.DeserializeObject<WebMateriallListModel>(Param.ToString());

                var dts = new DataTable[2];
                // totalNum and data keep these defaults when no result sets come back, so even the
                // ERROR reply has a total of "0" and an empty table.
                string totalNum = "0";
                var data = new DataTable();
                string SqlCommon = string.Empty;

                // Each multi-select filter is flattened into a comma list, e.g. BillTypes [11, 12]
                // becomes "11,12". An empty list stays "", which the SQL reads as no filter on
                // that column.
                string BillTypes = "";
                string KTypeIDs = "";
                string WorkShopIDs = "";
                string LoginIDs = "";
                if (InputParam.BillTypes.Count > 0)
                {
                    BillTypes = string.Join(",", InputParam.BillTypes);
                }
                if (InputParam.KTypeIDs.Count > 0)
                {
                    KTypeIDs = string.Join(",", InputParam.KTypeIDs);
                }
                if (InputParam.WorkShopIDs.Count > 0)
                {
                    WorkShopIDs = string.Join(",", InputParam.WorkShopIDs);
                }
                if (InputParam.LoginIDs.Count > 0)
                {
                    LoginIDs = string.Join(",", InputParam.LoginIDs);
                }
                // The property names bind to the @-parameters of the batch below. Page and
                // PageSize pick the RowIndex window.
                var param = new
                {
                    PTypeCode = InputParam.PTypeCode,
                    PTypeName = InputParam.PTypeName,
                    BillCode = InputParam.BillCode,
                    BillTypes = BillTypes,
                    KTypeIDs = KTypeIDs,
                    WorkShopIDs = WorkShopIDs,
                    LoginIDs = LoginIDs,
                    BeginDate = InputParam.BeginDate,
                    EndDate = InputParam.EndDate,
                    Page = InputParam.Page,
                    PageSize = InputParam.PageSize,
                };
                // The context is created per call on the database named by ZTDBName and disposed
                // when the using block ends.
                using (var conn = Manger.Resolve<IDbContextFactory>().CreateDbContext(InputParam.ZTDBName))
                {
                    // Every matching row goes into a temp table, numbered newest-first by
                    // CreateTime, and the batch then returns two result sets: the total count and
                    // one page. Each comma list is wrapped as '<X>11</X><X>12</X>', cast to XML
                    // and split with nodes('X') to form the IN set. An empty BeginDate or EndDate
                    // widens the range to 1900-01-01 or 9999-12-31. For Page 3 and PageSize 20,
                    // rows with RowIndex 41 to 60 are returned. The temp table is dropped at the
                    // end of the batch.
                    SqlCommon = $@"SELECT 
                            ROW_NUMBER() OVER (ORDER BY bi.CreateTime DESC) AS RowIndex,
                            CASE WHEN bb.MaterialDetailID = '0' THEN '' ELSE wi.BillCode END AS WorkCode,
                            bi.BillID AS BillID,   
                            p.PTypeCode AS PTypeCode,
                            p.PTypeName AS PTypeName,
                            p.[Standard] AS PStandard,
                            p.[Type] AS PType,
                            u.UnitName AS PUnitName,
                            REPLACE(ISNULL(pm.FullName, ''), 'я', ' ') AS ItemName,
                            bi.BillCode AS BillCode,
                            bn.BillName AS BillName,
                            sk.StockName AS StockName,
                            ws.WorkShopName AS WorkShopName,
                            bb.BaseQty AS BaseQty,
                            [dbo].[FN_Aps_SwapperAuxUnitQty](CAST(bb.BaseQty AS VARCHAR(30)), bb.PTypeID) BigUnit,
                            ur.UserName AS UserName,
                            bi.ApplyDateTime AS ApplyDateTime,
                            bi.Comment AS Comment,
                            bi.ErpBillStatus AS ErpBillStatus
                        INTO #WebMaterialBillTab
                        FROM Aps_Bill_MaterialBillBody bb 
                        INNER JOIN Aps_Bas_PType p ON bb.PTypeID = p.PTypeID
                        INNER JOIN Aps_Bas_PTypeUnit pu ON bb.PTypeID = pu.PTypeID AND pu.IsDefault = 1 AND pu.IsStop = 0
                        INNER JOIN Aps_Bas_Unit u ON pu.UnitID = u.UnitID
                        INNER JOIN Aps_Bill_MaterialBillIndex bi ON bb.BillID = bi.BillID AND bi.Deleted = 0
                        INNER JOIN Aps_Sys_BillName bn ON bi.BillType = bn.BillType
                        INNER JOIN Aps_Bas_Stock sk ON bi.KTypeID = sk.KTypeID
                        INNER JOIN Aps_Bas_WorkShop ws ON bi.WorkShopID = ws.WorkShopID
                        INNER JOIN Aps_Sys_User ur ON bi.ApplyUserID = ur.LoginID
                        LEFT JOIN Aps_Bill_WorkOrderIndex wi ON bi.WorkOrderBillID = wi.BillID
                        LEFT JOIN Bas_PType_Item pm ON bb.ErpItemID = pm.ItemID 
                        WHERE 
                            (p.PTypeCode LIKE '%' + @PTypeCode + '%' OR @PTypeCode = '')
                            AND (p.PTypeName LIKE '%' + @PTypeName + '%' OR @PTypeName = '')
                            AND (bi.BillCode LIKE '%' + @BillCode + '%' OR @BillCode = '')
                            AND (
                                bn.BillType IN (
                                    SELECT Split.a.value('.', 'NVARCHAR(100)') 
                                    FROM (
                                        SELECT CAST('<X>'+REPLACE(@BillTypes,',','</X><X>')+'</X>' AS XML) AS Val
                                    ) t 
                                    CROSS APPLY t.Val.nodes('X') AS Split(a)
                                )
                                OR @BillTypes = ''
                            )
                            AND (
                                sk.KTypeID IN (
                                    SELECT Split.a.value('.', 'NVARCHAR(100)') 
                                    FROM (
                                        SELECT CAST('<X>'+REPLACE(@KTypeIDs,',','</X><X>')+'</X>' AS XML) AS Val
                                    ) t 
                                    CROSS APPLY t.Val.nodes('X') AS Split(a)
                                )
                                OR @KTypeIDs = ''
                            )
                            AND (
                                ws.WorkShopID IN (
                                    SELECT Split.a.value('.', 'NVARCHAR(100)') 
                                    FROM (
                                        SELECT CAST('<X>'+REPLACE(@WorkShopIDs,',','</X><X>')+'</X>' AS XML) AS Val
                                    ) t 
                                    CROSS APPLY t.Val.nodes('X') AS Split(a)
                                )
                                OR @WorkShopIDs = ''
                            )
                            AND (
                                ur.LoginID IN (
                                    SELECT Split.a.value('.', 'NVARCHAR(100)') 
                                    FROM (
                                        SELECT CAST('<X>'+REPLACE(@LoginIDs,',','</X><X>')+'</X>' AS XML) AS Val
                                    ) t 
                                    CROSS APPLY t.Val.nodes('X') AS Split(a)
                                )
                                OR @LoginIDs = ''
                            )
                            AND (bi.ApplyDateTime BETWEEN 
                                CASE WHEN @BeginDate = '' THEN '1900-01-01' ELSE @BeginDate END
                                AND 
                                CASE WHEN @EndDate = '' THEN '9999-12-31' ELSE @EndDate END
                            )
                        ORDER BY bi.CreateTime DESC;
                        SELECT COUNT(*) total FROM #WebMaterialBillTab;
                        SELECT * 
                        FROM #WebMaterialBillTab 
                        WHERE RowIndex BETWEEN ((@Page - 1) * @PageSize + 1) AND (@Page * @PageSize);
                        DROP TABLE #WebMaterialBillTab;";

                    // One DataTable comes back per result set: index 0 holds the single count row
                    // and index 1 the page rows, in the order the batch selects them.
                    dts = conn.ExecuteProcedureEx(SqlCommon, param);
                    if (dts.Length > 0)
                    {
                        // Reads the one row of the COUNT query, so this relies on the count set
                        // coming first.
                        totalNum = dts[0].Rows[0]["total"].ToString();
                        data = dts[1];
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { total = totalNum, data = data });
                    }
                    else
                    {
                        // Reached only when no result sets come back. The reply is ERROR with
                        // total "0" and an empty table.
                        return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { total = totalNum, data = data });
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text is logged. The caller gets ERROR with an empty payload
                // and no total.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }
        /// <summary>
        /// 删除原料单数据
        /// </summary>
        /// <returns></returns>
        public ExecuteResult DeleteMaterialBill()
        {
            // Deserialization sits outside the try, so malformed input throws to the caller
            // instead of producing a CommonError result.
            DeleteMaterialBillReqModel InputParam = JsonConvert.DeserializeObject<DeleteMaterialBillReqModel>(Param.ToString());
            // resultdata is created up front so the success, failure and catch paths can all set
            // resultcode and resultmsg on it.
            var res = new DeleteMaterialBillResModel()
            {
                resultdata = new Dto.Input.Basic.Resultdata()
            };
            try
            {
                // Unlike the other two handlers, dbname is first turned into a connection string
                // by ConnectionUtils before the context is created.
                var dbName = ConnectionUtils.GetConnectionString(InputParam.dbname);
                using (var conn = Manger.Resolve<IDbContextFactory>().CreateDbContext(dbName))
                {
                    // The procedure's first row is read for ReturnValue, BillStatus, AppBillStatus
                    // and ErrorMsg.
                    var sql = $"EXEC PR_Aps_DeletedMaterialBackBillData @billid,@loginid";
                    var dtRes = conn.QueryDataTable(sql, new { billid = InputParam.billid, loginid = InputParam.loginid });
                    // If the procedure returns no rows, nothing is set and the method still
                    // returns SUCCESS, with resultcode left empty.
                    if (dtRes.Rows.Count > 0)
                    {
                        // "1" is treated as a complete deletion. Any other value is a failure.
                        if (dtRes.Rows[0]["ReturnValue"].ToString() == "1")
                        {
                            res.resultdata.resultcode = "SUCCESS";
                            res.resultdata.resultmsg = "删除成功";
                        }
                        else
                        {
                            // BillStatus is the ERP-side flag and AppBillStatus the app-side flag,
                            // "0" failed and "1" succeeded, as the messages below spell out. A
                            // "1"/"1" pair with a non-"1" ReturnValue matches no branch, so
                            // resultmsg stays empty but ERROR is still returned.
                            var dtResStatus1 = dtRes.Rows[0]["BillStatus"].ToString();
                            var dtResStatus2 = dtRes.Rows[0]["AppBillStatus"].ToString();
                            if (dtResStatus1 == "0" && dtResStatus2 == "0")
                            {
                                res.resultdata.resultmsg = $"单据删除失败：erp数据和指尖工厂数据都删除失败。" + dtRes.Rows[0]["ErrorMsg"].ToString();
                            }
                            if (dtResStatus1 == "0" && dtResStatus2 == "1")
                            {
                                res.resultdata.resultmsg = $"单据删除失败：erp数据删除失败，指尖工厂数据删除成功。" + dtRes.Rows[0]["ErrorMsg"].ToString();
                            }
                            if (dtResStatus1 == "1" && dtResStatus2 == "0")
                            {
                                res.resultdata.resultmsg = $"单据删除失败：erp数据删除成功，指尖工厂数据删除失败。" + dtRes.Rows[0]["ErrorMsg"].ToString();
                            }
                            return new ExecuteResult(ResCodeEnum.ERROR, $"失败", "", res);
                        }
                        // Only true when ReturnValue was "1", since the failure branch has already
                        // returned. The log is written on the same open connection.
                        if (res.resultdata.resultcode == "SUCCESS")
                        {
                            #region 记录日志
                            // The INNER JOIN to the work order means a material bill with no
                            // linked work order yields no row, so no log entry is written.
                            var subSql = $@"SELECT mi.BillCode,mi.WorkOrderBillID,wi.BillCode AS WorkOrderBillCode FROM dbo.Aps_Bill_MaterialBillIndex mi INNER JOIN dbo.Aps_Bill_WorkOrderIndex wi ON mi.WorkOrderBillID = wi.BillID WHERE mi.BillID = @billid";
                            var docInfo = conn.QueryDataTable(subSql, new { billid = InputParam.billid });
                            if (docInfo.Rows.Count > 0)
                            {
                                // The entry is filed under the work order: ModuleType WorkOrder,
                                // with the work order's ID and code as DataID and DataCode.
                                // Content names the deleted material bill's code.
                                var ModelLogRes = new SubmitLogReqModel()
                                {
                                    //基础信息
                                    loginid = InputParam.loginid,
                                    OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), //操作时间
                                    Platform = "Server", //操作平台
                                    IP = "",
                                    //日志说明
                                    LogType = "0", //日志类型
                                    OperateType = "5",//操作类型
                                    ModuleType = "WorkOrder", //模块名称
                                    DataID = docInfo.Rows[0]["WorkOrderBillID"].ToString(), //数据标识ID
                                    DataCode = docInfo.Rows[0]["WorkOrderBillCode"].ToString(), //编码
                                    Content = $"单据【{docInfo.Rows[0]["BillCode"]}】已删除", //操作日志详情
                                    Comment = "" //备注
                                };
                                SystemApiInvoker.SubmitLog(conn, ModelLogRes);
                            }
                            #endregion
                        }
                    }
                    // Reached both after a successful deletion and when the procedure returned no
                    // rows.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, $"成功", "", res);
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, without the stack trace. The same text
                // goes back in resultmsg with resultcode "CommonError".
                Logger.Error("指尖工厂接口：DeleteMaterialBill ,错误内容:" + e.Message);
                res.resultdata.resultcode = "CommonError";
                res.resultdata.resultmsg = "指尖工厂接口：DeleteMaterialBill ,错误内容:" + e.Message;
                return new ExecuteResult(ResCodeEnum.ERROR, e.Message, "", res);
            }
        }
        /// <summary>
        /// 物料单据详情
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebMaterialDetails()
        {
            try
            {
                // Only BillID and ZTDBName of this model are used here.
                WebMaterialCreateOrderModel InputParam = JsonConvert.DeserializeObject<WebMaterialCreateOrderModel>(Param.ToString());

                var data = new DataTable();
                using (var conn = Manger.Resolve<IDbContextFactory>().CreateDbContext(InputParam.ZTDBName))
                {
                    // Lists each body line of the bill with its product's default, non-stopped
                    // unit. The join on p.Deleted = 0 drops lines whose product is marked deleted,
                    // a filter the list query does not apply. BigUnit comes from
                    // FN_Aps_SwapperAuxUnitQty applied to the base quantity as text.
                    var sql = $@"SELECT p.PTypeCode,p.PTypeName,REPLACE(ISNULL(pm.FullName, ''), 'я', ' ') AS ItemName,bb.BaseQty,u.UnitName,[dbo].[FN_Aps_SwapperAuxUnitQty](CAST(bb.BaseQty AS VARCHAR(30)), bb.PTypeID) BigUnit
                                                FROM dbo.Aps_Bill_MaterialBillBody bb
                                                INNER JOIN dbo.Aps_Bas_PType p ON bb.PTypeID = p.PTypeID AND p.Deleted = 0
                                                INNER JOIN dbo.Aps_Bas_PTypeUnit pu ON p.PTypeID = pu.PTypeID AND pu.IsDefault = 1 AND pu.IsStop = 0
                                                INNER JOIN Aps_Bas_Unit u ON pu.UnitID = u.UnitID
                                                LEFT JOIN Bas_PType_Item pm ON bb.ErpItemID = pm.ItemID 
                                                WHERE BillID = @billid";
                    data = conn.QueryDataTable(sql, new { billid = InputParam.BillID });
                    // An unknown BillID still returns SUCCESS, with an empty table.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { data = data });
                }
            }
            catch (Exception ex)
            {
                // Deserialization or query failures are logged in full and return ERROR with an
                // empty payload.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }
    }
}
