/*
 * Reads the data of one report-work bill from the database named by ZTDBName in the request. Each
 * method parses Param into the same input type, opens a context from the resolved factory, and
 * runs parameterized SQL with ReportID bound as @BillID. WebGetReportBillInfo can first step to a
 * neighbouring bill of the same work order, then loads the bill header and its defect IDs.
 * WebGetReportCustom merges stored custom-field values with field definitions the bill has not
 * filled, and WebGetReportDefectsData lists defect lines with their names. Exceptions are logged
 * and returned as ERROR results rather than rethrown.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.Web.Core;
using Newtonsoft.Json;
using NPOI.SS.Formula.Functions;
using NPOI.Util;
using System;
using System.Data;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 报工单详情数据
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetReportBillInfo()
        {
            try
            { 

                // Param is serialized back to JSON and parsed, so ReportID, ZTDBName and
                // FirstOrLastIdType come from the request body.
                TelriDor.MiniAppService.Dto.Input.System.Web.WebGetReportBillInfo Model = JsonConvert.DeserializeObject<TelriDor.MiniAppService.Dto.Input.System.Web.WebGetReportBillInfo>(Param.ToString());

                var FirstOrLastReportId = string.Empty;
                var ReportID = string.Empty;

                DataTable dtFirstOrLastReportID = new DataTable();

                DataTable[] dataTables = new DataTable[2];
                DataTable dtReportInfo = new DataTable();
                DataTable dtReportDefectsData= new DataTable();

               
                // The using block disposes the context on every exit, including the early ERROR
                // returns below.
                using (IDbContext ctx = Manger.Resolve<IDbContextFactory>().CreateDbContext(Model.ZTDBName))
                {
                    // Navigation happens only when FirstOrLastIdType is given; otherwise the
                    // requested ReportID is loaded unchanged.
                    if (!string.IsNullOrEmpty(Model.FirstOrLastIdType))
                    {
                        // Bills of the same work order are numbered by SysID descending, so
                        // RowIndex 1 is the highest SysID. FirstID is row CurrID-1 and LastID is
                        // row CurrID+1; e.g. SysIDs 30, 20, 10 get rows 1, 2, 3, and from 20
                        // FirstID is the bill with 30 and LastID the bill with 10. ISNULL turns a
                        // missing neighbour into an empty string in the final single-row SELECT.
                        FirstOrLastReportId = string.Format(
                            @"DECLARE @FirstID NVARCHAR(50),@LastID NVARCHAR(50),@CurrID NVARCHAR(50),@WorkOrderBillID NVARCHAR(50)
                                        SELECT @WorkOrderBillID = WorkOrderBillID FROM Aps_Bill_ReportWorkBillData WHERE BillID =@BillID
                                        SELECT ROW_NUMBER() OVER(ORDER BY SysID DESC) AS RowIndex,BillID INTO #WebReportTmp FROM Aps_Bill_ReportWorkBillData  WHERE WorkOrderBillID=@WorkOrderBillID
                                        SELECT @CurrID = RowIndex FROM #WebReportTmp WHERE BillID =@BillID
                                        --上一道报工ID
                                        SELECT @FirstID = BillID FROM #WebReportTmp WHERE RowIndex =  @CurrID-1
                                        -- 下一到报工ID
                                        SELECT @LastID = BillID FROM #WebReportTmp WHERE RowIndex =  @CurrID+1
                                        SELECT ISNULL(@FirstID,'') AS FirstID,ISNULL(@LastID,'') AS LastID
                                        DROP TABLE #WebReportTmp");
                        dtFirstOrLastReportID = ctx.QueryDataTable(FirstOrLastReportId, new { BillID = Model.ReportID });
                        // Any value other than "First" is handled as the "Last" direction.
                        if(Model.FirstOrLastIdType=="First")
                        {
                            // An empty FirstID means no row sits before the current one, so an
                            // ERROR is returned with a message instead of data.
                            if(string.IsNullOrEmpty(dtFirstOrLastReportID.Rows[0]["FirstID"].ToString()))
                            {
                                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "上一道报工数据为空");
                            }
                            // Overwriting Model.ReportID makes the detail query below load the
                            // neighbour instead of the requested bill.
                            Model.ReportID = dtFirstOrLastReportID.Rows[0]["FirstID"].ToString();

                        }
                        else
                        {
                            if (string.IsNullOrEmpty(dtFirstOrLastReportID.Rows[0]["LastID"].ToString()))
                            {
                                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "下一道报工数据为空");
                            }
                            Model.ReportID = dtFirstOrLastReportID.Rows[0]["LastID"].ToString();
                        }
                    }

                    // Two result sets come back. The first is the bill header joined to work
                    // order, process, task, audit user and product. When config
                    // WorkOrderProcessScheduleIncludeDefects is 'true', the processlength
                    // numerator adds defect base quantity: good 8, defects 2, plan 20 gives
                    // "10/20", otherwise "8/20". The inner joins and Deleted='0' filters yield
                    // zero header rows for a deleted or unmatched bill. The second set holds each
                    // DefectsID of the bill once.
                    ReportID = string.Format(
                        @"DECLARE @WorkOrderProcessScheduleIncludeDefects VARCHAR(100)=''; SELECT @WorkOrderProcessScheduleIncludeDefects=ConfigValue FROM Aps_Sys_ConfigData WHERE ConfigKey='WorkOrderProcessScheduleIncludeDefects';
                                        SELECT ABR.BillID as reportid,WOI.BillCode AS workbillcode,Process.ProcessID,Process.ProcessName,Task.BillState AS processstate,ABR.ProductionUserID AS produceuserid,ABR.PTypeUnitID  AS UnitID,(ABR.GoodUnitQty + ABR.DefectsUnitQty) AS reportqty,dbo.FN_Aps_NumberClearZero(ABR.GoodUnitQty) GoodUnitQty,dbo.FN_Aps_NumberClearZero(ABR.DefectsUnitQty) DefectsUnitQty,
                                           CASE WHEN @WorkOrderProcessScheduleIncludeDefects='true' THEN   dbo.FN_Aps_NumberClearZero(ABR.GoodBaseQty + ABR.DefectsBaseQty)+'/'+dbo.FN_Aps_NumberClearZero(Task.PlanBaseQty)
                                            ELSE dbo.FN_Aps_NumberClearZero(ABR.GoodBaseQty)+'/'+dbo.FN_Aps_NumberClearZero(Task.PlanBaseQty) END AS processlength,
                                            CONVERT(NVARCHAR(16),ABR.ReportWorkBeginTime,120) ReportWorkBeginTime,CONVERT(NVARCHAR(16),ABR.ReportWorkEndTime,120)  ReportWorkEndTime,ABR.WorkOrderBillID,ABR.TaskBillID
                                         ,ABR.WorkHour,ABR.WorkMinute,ABR.WagePricingWay,ABR.WagesPrice,ABR.WagesTotal,ABR.BillAudit,ABR.AuditLoginID,auditUser.UserName AS auditusername,CONVERT(NVARCHAR(50),ABR.AuditTime,120) AuditTime ,CONVERT(NVARCHAR(50),ABR.CreateTime,120) CreateTime ,ABR.GoodsNumber,ABR.ProduceDate,ABR.ValidDate,p.PTypeID,p.PTypeCode,p.PTypeName,p.Standard,p.Type,p.Area FROM  Aps_Bill_ReportWorkBillData ABR
                                         INNER JOIN Aps_Bill_WorkOrderIndex WOI ON WOI.BillID = ABR.WorkOrderBillID
                                         INNER JOIN dbo.Aps_Bas_Process Process ON Process.ProcessID = ABR.TaskProcessID
                                         INNER JOIN Aps_Bill_TaskIndex Task ON Task.BillID = ABR.TaskBillID
                                         LEFT JOIN Aps_Sys_User auditUser ON auditUser.LoginID = ABR.AuditLoginID
                                         INNER JOIN dbo.Aps_Bas_PType p ON p.PTypeID = ABR.ProductPTypeID
                                        WHERE   Task.Deleted ='0' AND ABR.BillID =@BillID AND ABR.Deleted='0';
                                        SELECT DefectsID FROM Aps_Bill_ReportWorkBillDefects WHERE 1=1 AND BillID=@BillID  GROUP BY DefectsID  ");
                  // The returned tables follow the SQL result sets in order.
                  dataTables=  ctx.ExecuteProcedureEx(ReportID, new { BillID = Model.ReportID });
                    if(dataTables.Length>0)
                    {
                        // Index 0 is the header query and index 1 the grouped defect IDs.
                        dtReportInfo = dataTables[0];
                        dtReportDefectsData = dataTables[1];
                    }
                  
                    // The anonymous property names become the keys dtReportInfo and
                    // dtReportDefectsData in the response data.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new {dtReportInfo= dtReportInfo, dtReportDefectsData = dtReportDefectsData });




                }



            }
            catch (Exception ex)
            {
                // On failure the response keeps the same two keys with empty tables, so callers
                // can read the same shape.
                DataTable dtReportInfo = new DataTable();
                DataTable dtReportDefectsData = new DataTable();
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { dtReportInfo = dtReportInfo, dtReportDefectsData = dtReportDefectsData });
            }


        }


        /// <summary>
        /// 报工自定义项数据
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetReportCustom()
        {
            try
            {

               
                // Only ReportID and ZTDBName are used here; the navigation field is ignored.
                TelriDor.MiniAppService.Dto.Input.System.Web.WebGetReportBillInfo Model = JsonConvert.DeserializeObject<TelriDor.MiniAppService.Dto.Input.System.Web.WebGetReportBillInfo>(Param.ToString());
                DataTable dtReportCusotm = new DataTable();
              
                string strCustom=string.Empty;
                using (IDbContext ctx = Manger.Resolve<IDbContextFactory>().CreateDbContext(Model.ZTDBName))
                {
                    // The first branch returns definitions that have a stored value for the bill
                    // (its WHERE on ABPU.BillID drops unmatched definitions). The second returns
                    // every other definition with an empty value and @BillID as ReportID. Sorting
                    // by the definition SysID keeps configured order: definitions A, B, C with
                    // only B stored give B with its value and A, C empty.
                    strCustom = string.Format(@"SELECT * FROM ( 
                                            SELECT ASUD.SysID,ISNULL(ABPU.BillID,'') AS ReportID,ISNULL(ABPU.UserDefinedID,'') AS UserDefinedID,ISNULL(ASUD.UserDefinedName,'') AS UserDefinedName,ISNULL(ABPU.UserDefinedValue,'') AS UserDefinedValue,ASUD.UserDefinedType,ASUD.DefaultCurrentTime,ASUD.DateTimeFormat,ASUD.Decimals,ASUD.MultiRow,ASUD.MustInput,ASUD.GuideText,HintText  
                                            FROM dbo.Aps_Sys_UserDefinedConfig_ReportWork ASUD LEFT JOIN dbo.Aps_Bill_ReportWorkBillUserDefinedData ABPU ON ASUD.UserDefinedID = ABPU.UserDefinedID  WHERE ABPU.BillID=@BillID
                                            UNION ALL
                                            SELECT SysID,@BillID AS ReportID,ISNULL(UserDefinedID,'') AS UserDefinedID,ISNULL(UserDefinedName,'') AS UserDefinedName,'' AS UserDefinedValue,UserDefinedType,DefaultCurrentTime,DateTimeFormat,Decimals,MultiRow,MustInput,GuideText,HintText 
                                            FROM Aps_Sys_UserDefinedConfig_ReportWork   WHERE   UserDefinedID NOT IN (SELECT DISTINCT UserDefinedID FROM Aps_Bill_ReportWorkBillUserDefinedData WHERE BillID=@BillID) 
                                            )  T ORDER BY T.SysID
                                            ");
                    // The result has one row per configured definition under the rules above, each
                    // with its type, format and input flags.
                    dtReportCusotm = ctx.QueryDataTable(strCustom, new { BillID = Model.ReportID });

                        // Unlike WebGetReportBillInfo, the table is returned directly as the
                        // result data.
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dtReportCusotm);
                }


            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());

                // The error result carries the string "error" as data rather than an empty table.
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
            }


        }


        /// <summary>
        /// 报工产生的不良详情
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetReportDefectsData()
        {
            try
            {
               
                string strReport = string.Empty;
                TelriDor.MiniAppService.Dto.Input.System.Web.WebGetReportBillInfo Model = JsonConvert.DeserializeObject<TelriDor.MiniAppService.Dto.Input.System.Web.WebGetReportBillInfo>(Param.ToString());
                DataTable dtDefects = new DataTable();
                using (IDbContext ctx = Manger.Resolve<IDbContextFactory>().CreateDbContext(Model.ZTDBName))
                {
                    // One row per stored defect line with quantities in unit and base terms,
                    // unlike the grouped ID list in WebGetReportBillInfo. The inner join drops
                    // lines whose DefectsID has no entry in Aps_Bas_Defects.
                    strReport = string.Format(
                        @"select BillID,ProductionUserID,TaskProcessID,PTypeUnitID,rebd.DefectsID,df.DefectsName,DefectsUnitQty,DefectsBaseQty from Aps_Bill_ReportWorkBillDefects  rebd
                                            INNER JOIN Aps_Bas_Defects df on rebd.DefectsID=df.DefectsID
                                            WHERE  BillID=@BillID "); 
                    // An unknown ReportID gives an empty table and still a SUCCESS result.
                    dtDefects = ctx.QueryDataTable(strReport, new { BillID = Model.ReportID });
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dtDefects);




                }



            }
            catch (Exception ex)
            {

                Logger.Error(ex.ToString());
              
                // As in WebGetReportCustom, failure returns the string "error" after logging the
                // full exception text.
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
            }
          
        }
    }
}
