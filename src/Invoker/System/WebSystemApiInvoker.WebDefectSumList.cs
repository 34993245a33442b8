/*
 * Builds one page of a grouped defect summary for a factory quality board from audited report-work
 * bills. The method reads the request parameters, turns each supplied filter into a clause of a
 * WHERE fragment, and picks the dimension columns, the GROUP BY list and the row order from a
 * dimension code. From these it composes one SQL batch of two CTE queries: the first counts the
 * grouped rows and the second returns the requested page through ROW_NUMBER. The batch runs
 * against the database named in the request, and the two result tables become the total and the
 * rows of the response. Any exception is logged and returned as an error result with an empty
 * payload.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using System.Security.Cryptography;
using Carpa;
using Carpa.Dependency;
using Carpa.Web;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Dto.Output.System;
using TelriDor.MiniAppService.Invoker.Basic;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.HPSF;
using NPOI.POIFS.FileSystem;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.Util;
using TelriDor.Web.Core;
using System.IO.Compression;
using TelriDor.MiniAppService.Dto.Output;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// PC工厂看板Api
    /// </summary>
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        #region PC端工厂看板Api
        #region 工厂生产-品质看板

        #region 不良信息看板

        #region 不良信息看板数据列表
        /// <summary>
        /// 不良信息看板数据列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebDefectSumList()
        {
            // Deserialization sits inside the try, so malformed or missing parameters end in the
            // catch block and an error result, not an unhandled exception.
            try
            {
                #region 参数处理
                WebDefectSumListModel inputModel = JsonConvert.DeserializeObject<WebDefectSumListModel>(Param.ToString());
                #endregion
                // These are placeholders; tableArr is replaced by the executed batch, and count
                // stays "0" with an empty table if no result tables come back.
                DataTable[] tableArr = new DataTable[2];
                DataTable table = new DataTable();
                string count = "0";
                string whereSql = string.Empty;
                string sqlCount = string.Empty;
                #region 查询条件构建
                // Each filter only adds a clause that names a parameter, and the values are bound
                // later through param. Text filters match anywhere in the column because the
                // values are wrapped in %, so WorkBillCode "WO12" is sent as "%WO12%".
                if (!String.IsNullOrEmpty(inputModel.WorkBillCode))
                {
                    whereSql += " AND WOI.BillCode Like @WorkBillCode";
                }
                if (!String.IsNullOrEmpty(inputModel.PtypeCode))
                {
                    whereSql += " AND P.PTypeCode Like @PtypeCode";
                }
                if (!String.IsNullOrEmpty(inputModel.PtypeName))
                {
                    whereSql += " AND P.PTypeName Like @PtypeName";
                }
                if (!String.IsNullOrEmpty(inputModel.Standard))
                {
                    whereSql += " AND P.Standard Like @Standard";
                }
                if (!String.IsNullOrEmpty(inputModel.ProcessCode))
                {
                    whereSql += " AND PS.ProcessCode Like @ProcessCode";
                }
                if (!String.IsNullOrEmpty(inputModel.ProcessName))
                {
                    whereSql += " AND PS.ProcessName Like @ProcessName";
                }
                // The three id lists are read with Count and not checked for null, so a request
                // without them throws here and returns the error result; an empty list adds no
                // clause.
                if (inputModel.ProcessIds.Count > 0)
                {
                    whereSql = whereSql + " AND RWBD.TaskProcessID IN @ProcessIds";
                }
                if (inputModel.DefectIds.Count > 0)
                {
                    whereSql = whereSql + " AND RWBD.DefectsID IN @DefectIds";
                }
                if (inputModel.ProductionUserID.Count > 0)
                {
                    whereSql = whereSql + " AND RWBD.ProductionUserID IN @ProductionUserID";
                }
                //上报开始时间范围
                if (!String.IsNullOrEmpty(inputModel.ReportWorkBeginTimeBegin) && !String.IsNullOrEmpty(inputModel.ReportWorkBeginTimeEnd))
                {
                    // A time filter is applied only when both ends are given. The column is
                    // converted to text in style 120 (yyyy-mm-dd hh:mi:ss), so the bounds are
                    // compared as strings and must use the same layout to compare correctly.
                    whereSql = whereSql + " AND CONVERT(NVARCHAR(50),RWB.ReportWorkBeginTime,120)  BETWEEN @ReportWorkBeginTimeBegin AND @ReportWorkBeginTimeEnd";
                }
                //上报结束时间范围
                if (!String.IsNullOrEmpty(inputModel.ReportWorkEndTimeBegin) && !String.IsNullOrEmpty(inputModel.ReportWorkEndTimeEnd))
                {
                    whereSql = whereSql + " AND CONVERT(NVARCHAR(50),RWB.ReportWorkEndTime,120)  BETWEEN @ReportWorkEndTimeBegin AND @ReportWorkEndTimeEnd";
                }
                //上报创建时间范围
                if (!String.IsNullOrEmpty(inputModel.ReportWorkCreateTimeBegin) && !String.IsNullOrEmpty(inputModel.ReportWorkCreateTimeEnd))
                {
                    whereSql = whereSql + " AND CONVERT(NVARCHAR(50),RWB.CreateTime,120)  BETWEEN @ReportWorkCreateTimeBegin AND @ReportWorkCreateTimeEnd";
                }

                #endregion

                #region 数据整理
                string searchSql = string.Empty;
                string groupSql = string.Empty;
                // The default of 8 is overwritten at once by ConfigValue from the second row
                // (index 1) of the system precision table; with fewer than two rows this throws
                // and the error result is returned. The value becomes the scale of the NUMERIC
                // casts below.
                int prePoint = 8;
                //小数点位数
                prePoint = (GetSysPoint(inputModel.ZTDBName).Rows[1]["ConfigValue"]).ParseToInt();
                string orderBySql = string.Empty;
                //页面维度
                if (inputModel.DimSumVal == "1") //按工艺工序维度统计
                {
                    // Every branch sets three fragments. searchSql ends with a comma because the
                    // fixed quantity columns follow it. groupSql also lists RWB.GoodBaseQty and
                    // RWB.DefectsBaseQty, because those are selected without aggregation.
                    // orderBySql feeds ROW_NUMBER.
                    searchSql = string.Format(@" RWBD.TaskProcessID,PS.ProcessCode,PS.ProcessName,DF.DefectsID,DF.DefectsCode,Df.DefectsName, ");
                    // Because the bill quantities are in the grouping, rows split per distinct
                    // good and defect quantity pair, not only per process and defect.
                    groupSql = string.Format(@" GROUP BY  RWBD.TaskProcessID,PS.ProcessCode,PS.ProcessName,DF.DefectsID,DF.DefectsCode,Df.DefectsName,RWB.GoodBaseQty,RWB.DefectsBaseQty ");
                    orderBySql = "PS.ProcessName";
                }
                else if (inputModel.DimSumVal == "2") //按工人维度统计
                {
                    // Dimension 2 groups by production user and defect, ordered by user name.
                    searchSql = string.Format(@" RWBD.ProductionUserID,U.UserName,DF.DefectsID,DF.DefectsCode,Df.DefectsName, ");
                    groupSql = string.Format(@"   GROUP BY  RWBD.ProductionUserID,U.UserName,RWB.GoodBaseQty,RWB.DefectsBaseQty,DF.DefectsID,DF.DefectsCode,Df.DefectsName ");
                    orderBySql = "U.UserName";
                }
                else if (inputModel.DimSumVal == "3") //按不良原因维度统计
                {
                    // Dimension 3 selects and groups the same columns as dimension 1 and differs
                    // only in ordering by defect name within each process.
                    searchSql = string.Format(@" RWBD.TaskProcessID,PS.ProcessCode,PS.ProcessName,DF.DefectsID,DF.DefectsCode,Df.DefectsName,  ");
                    groupSql = string.Format(@"   GROUP BY RWBD.TaskProcessID,PS.ProcessCode,PS.ProcessName,DF.DefectsID,DF.DefectsCode,Df.DefectsName,RWB.GoodBaseQty,RWB.DefectsBaseQty     ");
                    orderBySql = "PS.ProcessName,Df.DefectsName";
                }
                else if (inputModel.DimSumVal == "4") //按工艺工序；工人；维度统计
                {
                    // Dimension 4 adds the production user to the process and defect columns and
                    // orders by process, then user.
                    searchSql = string.Format(@" RWBD.TaskProcessID,PS.ProcessCode,PS.ProcessName,RWBD.ProductionUserID,U.UserName,DF.DefectsID,DF.DefectsCode,Df.DefectsName, ");
                    groupSql = string.Format(@"   GROUP BY RWBD.TaskProcessID,PS.ProcessCode,PS.ProcessName,DF.DefectsID,DF.DefectsCode,Df.DefectsName,RWBD.ProductionUserID,U.UserName,RWB.GoodBaseQty,RWB.DefectsBaseQty ");
                    orderBySql = "PS.ProcessName,U.UserName";
                }
                else if (inputModel.DimSumVal == "5") //按产品维度统计
                {
                    // Dimension 5 groups by product (code, name, standard) and defect, ordered by
                    // product name, then defect name.
                    searchSql = string.Format(@" RWB.ProductPTypeID,P.PTypeCode,P.PTypeName,P.Standard,DF.DefectsID,DF.DefectsCode,Df.DefectsName, ");
                    groupSql = string.Format(@"   GROUP BY RWB.ProductPTypeID,P.PTypeCode,P.PTypeName,P.Standard,DF.DefectsID,DF.DefectsCode,Df.DefectsName,RWB.GoodBaseQty,RWB.DefectsBaseQty ");
                    orderBySql = "P.PTypeName,Df.DefectsName";
                }
                else if (inputModel.DimSumVal == "6") //按工艺工序、不良原因维度统计
                {
                    // Dimension 6 has the same columns and grouping as dimension 4 and only adds
                    // defect name to the ordering.
                    searchSql = string.Format(@" RWBD.TaskProcessID,PS.ProcessCode,PS.ProcessName,RWBD.ProductionUserID,U.UserName,DF.DefectsID,DF.DefectsCode,Df.DefectsName, ");
                    groupSql = string.Format(@"   GROUP BY RWBD.TaskProcessID,PS.ProcessCode,PS.ProcessName,RWBD.ProductionUserID,U.UserName,DF.DefectsID,DF.DefectsCode,Df.DefectsName,RWB.GoodBaseQty,RWB.DefectsBaseQty   ");
                    orderBySql = "PS.ProcessName,U.UserName,Df.DefectsName";
                }
                else if (inputModel.DimSumVal == "7") //按产品维度、订单；工艺工序和不良原因统计
                {
                    // Dimension 7 is the finest grouping: work order, product, process and defect.
                    searchSql = string.Format(@" RWB.WorkOrderBillID,WOI.BillCode,RWB.ProductPTypeID,P.PTypeCode,P.PTypeName,P.Standard,RWBD.TaskProcessID,PS.ProcessCode,PS.ProcessName,DF.DefectsID,DF.DefectsCode,Df.DefectsName,  ");
                    groupSql = string.Format(@"   GROUP BY  RWB.WorkOrderBillID,WOI.BillCode,RWB.ProductPTypeID,P.PTypeCode,P.PTypeName,P.Standard,RWBD.TaskProcessID,PS.ProcessCode,PS.ProcessName,DF.DefectsID,DF.DefectsCode,Df.DefectsName,RWB.GoodBaseQty,RWB.DefectsBaseQty     ");
                    orderBySql = "P.PTypeName,PS.ProcessName,Df.DefectsName";
                }
                // Property names must match the @ placeholders. Every property is bound even when
                // its clause was not added; an empty text filter becomes "%%" but is not
                // referenced.
                var param = new
                {
                  
                    WorkBillCode =  "%" + inputModel.WorkBillCode + "%",
                    PtypeCode = "%" + inputModel.PtypeCode + "%",
                    PtypeName = "%" + inputModel.PtypeName + "%",
                    Standard = "%" + inputModel.Standard + "%",
                    ProcessCode = "%" + inputModel.ProcessCode + "%",
                    ProcessName = "%" + inputModel.ProcessName + "%",
                    ProcessIds = inputModel.ProcessIds,
                    DefectIds = inputModel.DefectIds,
                    ProductionUserID = inputModel.ProductionUserID,
                    ReportWorkBeginTimeBegin = inputModel.ReportWorkBeginTimeBegin,
                    ReportWorkBeginTimeEnd = inputModel.ReportWorkBeginTimeEnd,
                    ReportWorkEndTimeBegin = inputModel.ReportWorkEndTimeBegin,
                    ReportWorkEndTimeEnd = inputModel.ReportWorkEndTimeEnd,
                    ReportWorkCreateTimeBegin = inputModel.ReportWorkCreateTimeBegin,
                    ReportWorkCreateTimeEnd = inputModel.ReportWorkCreateTimeEnd
                };
                

                // The context is opened for the database named by ZTDBName and disposed when the
                // method leaves the block, on success or on exception.
                using (var context = Manger.Resolve<IDbContextFactory>().CreateDbContext(inputModel.ZTDBName))
                {
                    // Placeholders: {0} order, {1} dimension columns, {2}-{4} decimal precision,
                    // {5} filters, {6} grouping. With good 90, defects 10 and defect items 12,
                    // SumReportqty is 100, DefectsitemRatio 12 and DefectsRatio 10. Any DimSumVal
                    // other than "1" to "7" leaves the fragments empty, so ORDER BY has no column,
                    // the query fails and the error result is returned. Only bills with Deleted
                    // '0' and BillAudit 1 are counted.
                    searchSql = string.Format(@"SELECT  ROW_NUMBER() OVER(ORDER BY {0}) AS RowIndex,{1} 
                                                dbo.FN_Aps_NumberClearZero(cast(RWB.GoodBaseQty+RWB.DefectsBaseQty as NUMERIC(28,{2}))) as SumReportqty,dbo.FN_Aps_NumberClearZero(RWB.GoodBaseQty) as SumGoodBaseqty,
                                                SUM(RWBD.DefectsBaseQty) AS SumdefectsItemQty,	
                                                dbo.FN_Aps_NumberClearZero(CAST(( SUM(RWBD.DefectsBaseQty)/(RWB.GoodBaseQty+RWB.DefectsBaseQty)) * 100 AS NUMERIC(26,{3}))) as DefectsitemRatio,  --不良品项数、不良品项比率
                                                dbo.FN_Aps_NumberClearZero(RWB.DefectsBaseQty)   as SumDefectsBaseQty,--不良品数字
                                                dbo.FN_Aps_NumberClearZero(CAST((RWB.DefectsBaseQty/(RWB.GoodBaseQty+RWB.DefectsBaseQty)) * 100 AS NUMERIC(26,{4}))) as DefectsRatio--不良品数、不良品数比率

                                                FROM Aps_Bill_ReportWorkBillData RWB 
                                                INNER JOIN Aps_Bill_ReportWorkBillDefects RWBD   ON RWB.BillID=RWBD.BillID
                                                INNER JOIN Aps_Bill_WorkOrderIndex WOI ON WOI.BillID =RWB.WorkOrderBillID
                                                INNER JOIN Aps_Bas_PType P ON P.PTypeID=RWB.ProductPTypeID
                                                INNER JOIN Aps_Bas_Defects DF ON DF.DefectsID=RWBD.DefectsID
                                                INNER JOIN Aps_Bas_Process PS ON PS.ProcessID=RWBD.TaskProcessID
                                                INNER JOIN Aps_Sys_User U ON U.LoginID=RWBD.ProductionUserID
                                                WHERE 1=1 AND RWB.Deleted='0' AND RWB.BillAudit =1  {5}
                                                {6}", orderBySql, searchSql, prePoint, prePoint, prePoint, whereSql, groupSql);

                    // The same query text is used in both CTEs, so the total always matches the
                    // set being paged. Page bounds are 1-based and inclusive: Page 3 with PageSize
                    // 20 gives RowIndex 41 to 60, and Page 0 gives an empty range.
                    sqlCount = string.Format(@"with WebDefectSum AS
                                            (
                                                {0}
                                            )
                                            SELECT COUNT(1) as total FROM WebDefectSum;
                                            with WebDefectSum AS
                                            (
                                                {1}
                                            )
                                            SELECT * FROM WebDefectSum  WHERE 1=1  AND  RowIndex  BETWEEN {2} AND {3};", searchSql, searchSql, (inputModel.Page - 1) * inputModel.PageSize + 1, inputModel.Page * inputModel.PageSize);

                    // The batch returns its result sets in order: the single-row total first, then
                    // the page rows.
                    tableArr = context.ExecuteProcedureEx(sqlCount, param, null, null, CommandType.Text);
                    if (tableArr.Length > 0)
                    {
                        // The total is passed on as a string, taken from the total column of the
                        // first table.
                        count = tableArr[0].Rows[0]["total"].ToString();
                        table = tableArr[1];
                    }

                    // The payload always has count and table, so callers get the same shape even
                    // when no rows match.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { count = count, table = table});
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The full exception text goes only to the log; the caller gets an error code and
                // an empty object with no details.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { });
            }
        }
        #endregion 不良信息看板数据列表
        #endregion 不良信息看板

        #endregion
        #endregion
    }
}
