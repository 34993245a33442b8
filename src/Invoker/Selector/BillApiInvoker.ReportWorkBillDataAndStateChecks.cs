/*
 * Reads a production report bill with its defect lines, and reports the lifecycle state of a work
 * order or a task bill. Each public method deserializes the inherited Param as JSON into its
 * request model, opens a database context with the connection string chosen by the request's
 * dbname, runs its queries and wraps the outcome in an ExecuteResult. Both state checks follow the
 * same order: missing row, then the deleted flag, then a numeric BillState mapped to a text code,
 * with any unmapped value returned as an error. Exceptions are caught inside each method and
 * returned as error results instead of being thrown.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    /// <summary>
    /// 单据类接口
    /// </summary>
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 读取报工单数据信息
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetReportWorkBillData()
        {
            // Param is converted with ToString before deserializing, so it must hold the JSON text
            // of the request; dbname picks the database and reportworkbillid the bill.
            GetReportWorkBillDataReqModel param = JsonConvert.DeserializeObject<GetReportWorkBillDataReqModel>(Param.ToString());

            // The response is created before the try block so that the catch can return it with
            // whatever was filled in before the failure.
            GetReportWorkBillDataResModel res = new GetReportWorkBillDataResModel();
            try
            {
                // Both queries share this one context, and it is disposed when the using block
                // ends, before the success result is built.
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(param.dbname)))
                {
                    // The Deleted flag is cast to text so that it can be compared with "1"; any
                    // other value, including a null from the query, lets the read go on to the
                    // main query.
                    string strBillState = dbContext.QuerySingle<string>("select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_ReportWorkBillData where BillID=@billid", new { billid = param.reportworkbillid });
                    //判断报工单是否已经删除
                    if (strBillState == "1")
                        return new ExecuteResult(ResCodeEnum.ERROR, "报工数据已不存在；", "", res);

                    //查询报工单的主信息
                    string strSql = @"SELECT ABRW.BillID,ABRW.BillCode,ABRW.BillDate,ABW.BillID AS workorderbillid,ABW.BillCode AS workorderbillcode,
                                            ABT.BillID AS taskbillid, ABT.BillCode AS taskbillcode,abt.TaskProcessID AS taskprocessid,abp.ProcessCode AS taskprocesscode,
                                            abp.ProcessName AS taskprocessname,dbo.FN_Aps_NumberClearZero(CAST(ABT.PlanBaseQty AS VARCHAR(100))) as taskplanbaseqty,dbo.FN_Aps_NumberClearZero(CAST(ABT.GoodBaseQty AS VARCHAR(100))) as taskgoodbaseqty,dbo.FN_Aps_NumberClearZero(CAST(ABT.DefectsBaseQty AS VARCHAR(100))) as taskdefectsbaseqty,ABRW.ProductionUserID AS productionuserid,ASU.UserName AS productionusername,
                                            p.PTypeID AS productptypeid,p.PTypeCode AS productptypecode,p.PTypeName AS productptypename,p.Standard,p.type,p.area,p.ItemTypeID,ABRW.GoodsNumber,ABRW.ProduceDate,abrw.ValidDate,
                                            abrw.ErpItemID AS erpitemid,ISNULL(replace(itme.FullName,'я','  '), '') AS erpitemname,
                                            CONVERT(VARCHAR(20), ABrw.ReportWorkBeginTime, 120) AS ReportWorkBeginTime, CONVERT(VARCHAR(20), abrw.ReportWorkEndTime, 120) AS ReportWorkEndTime,
                                            ABRW.WorkHour,abrw.WorkMinute,ABRW.PTypeUnitID AS ptypeunitid,unit.UnitName AS ptypeunitname,
                                            dbo.FN_Aps_NumberClearZero(abrw.GoodUnitQty)AS GoodUnitQty,
                                            dbo.FN_Aps_NumberClearZero(abrw.GoodBaseQty)AS GoodBaseQty,
                                            dbo.FN_Aps_NumberClearZero(abrw.DefectsUnitQty)AS DefectsUnitQty,
                                            dbo.FN_Aps_NumberClearZero(abrw.DefectsBaseQty)AS DefectsBaseQty,
                                            dbo.FN_Aps_NumberClearZero(abrw.wagepricingway)AS wagepricingway,
                                            dbo.FN_Aps_NumberClearZero(abrw.WagesPrice)AS WagesPrice,
                                            dbo.FN_Aps_NumberClearZero(abrw.WagesTotal)AS WagesTotal,
                                            CAST(ABRW.BillAudit AS VARCHAR(10)) AS BillAudit,abrw.AuditLoginID AS auditloginid,ISNULL(audituser.UserName, '') AS auditloginname,abrw.AuditTime AS audittime,CONVERT(VARCHAR(20), abrw.CreateTime, 120) AS CreateTime,
                                            createuser.UserName AS createloginname,abrw.CreateLoginID,CONVERT(VARCHAR(20), abrw.UpdateTime, 120) AS UpdateTime,
                                            ISNULL(updateuser.UserName, '') AS updateloginname, abrw.UpdateLoginID,abrw.Comment
                                            FROM dbo.Aps_Bill_ReportWorkBillData ABRW
                                            INNER JOIN dbo.Aps_Bill_WorkOrderIndex ABW ON ABW.BillID = ABRW.WorkOrderBillID
                                            INNER JOIN dbo.Aps_Bill_TaskIndex ABT ON ABT.BillID = ABRW.TaskBillID
                                            INNER JOIN dbo.Aps_Bas_Process ABP ON ABT.TaskProcessID = ABP.ProcessID
                                            INNER JOIN dbo.Aps_Sys_User ASU ON asu.LoginID = ABRW.ProductionUserID
                                            INNER JOIN dbo.Aps_Bas_PType p ON abw.ProductPTypeID = p.PTypeID
                                            LEFT JOIN dbo.Bas_PType_Item itme ON abrw.ErpItemID = itme.ItemID
                                            LEFT JOIN dbo.Aps_Bas_Unit unit ON ABRW.PTypeUnitID = unit.UnitID
                                            LEFT JOIN Aps_Sys_User audituser ON audituser.LoginID = abrw.AuditLoginID
                                            LEFT JOIN Aps_Sys_User createuser ON createuser.LoginID = abrw.CreateLoginID
                                            LEFT JOIN Aps_Sys_User updateuser ON updateuser.LoginID = abrw.UpdateLoginID
                                            WHERE ABRW.BillID = @BillID AND ABRW.Deleted = '0' ";


                    // The main query repeats the Deleted = '0' filter and uses inner joins, so a
                    // row comes back only when its work order, task, process, production user and
                    // the work order's product type all exist. Item, unit and audit, create and
                    // update users are left joins, so missing ones give nulls or empty names.
                    // Style 120 in CONVERT formats times as yyyy-mm-dd hh:mi:ss, which is 19
                    // characters and fits VARCHAR(20).
                    res.billmaindata = dbContext.QueryFirstOrDefault<billmaindata>(strSql, new { BillID = param.reportworkbillid });

                    // The defect lines are filtered only by BillID, with no Deleted check. Their
                    // inner joins to the user and defect tables leave out lines whose production
                    // user or defect definition cannot be found.
                    strSql = @"SELECT ABR.BillID,ABR.ProductionUserID AS productionuserid,asu.UserName AS productionusername,
                                abr.DefectsID,abd.DefectsCode AS defectscode,abd.DefectsName AS defectsname,
                                dbo.FN_Aps_NumberClearZero(abr.DefectsUnitQty) AS DefectsUnitQty,
                                dbo.FN_Aps_NumberClearZero(abr.DefectsBaseQty) AS DefectsBaseQty,
                                abr.Comment
                                FROM Aps_Bill_ReportWorkBillDefects ABR 
                                INNER JOIN dbo.Aps_Sys_User asu ON ABR.ProductionUserID=asu.LoginID
                                INNER JOIN dbo.Aps_Bas_Defects abd ON abr.DefectsID=abd.DefectsID
                                WHERE BillID=@BillID";
                    // The defect list is stored inside the main data object, so this line needs
                    // the main query to have returned a row.
                    res.billmaindata.reportworkdefectslist = dbContext.Query<reportworkdefectslist>(strSql, new { BillID = param.reportworkbillid }, null, true).ToList();


                }


                // Success carries the main bill data with its defect list attached.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", res);
            }
            catch (Exception ex)
            {
                // The exception message becomes the error text, and res is returned in whatever
                // state it was in when the exception occurred.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", res);
            }



        }


        /// <summary>
        /// 检查当前单据的状态
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WorkOrderCheckBillState()
        {
            // billid picks the work order row, and dbname picks the database it is read from.
            WorkOrderCheckBillStateReqModel param = JsonConvert.DeserializeObject<WorkOrderCheckBillStateReqModel>(Param.ToString());


            WorkOrderCheckBillStateResModel res = new WorkOrderCheckBillStateResModel();

            try
            {
                DataTable dt;
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(param.dbname)))
                {


                    // Only the first returned row is checked. Deleted is cast to text so that the
                    // string comparison below works.
                    dt = dbContext.QueryDataTable("select  CAST(Deleted as VARCHAR(1)) as Deleted,BillState from Aps_Bill_WorkOrderIndex where BillID=@billid", new { billid = param.billid });

                    // A missing bill is reported as SUCCESS with checkstate "InExistence" and not
                    // as an error, so callers must read checkstate to tell the cases apart.
                    if (dt.Rows.Count == 0)
                    {
                        res.checkstate = "InExistence";
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", res);
                    }
                    // The lookup uses "deleted" in lowercase while the query alias is "Deleted";
                    // DataTable column lookup falls back to a case-insensitive match, so the
                    // column is still found.
                    if (dt.Rows[0]["deleted"].ToString() == "1")
                    {
                        res.checkstate = "Deleted";
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", res);
                    }
                    // BillState is compared as text. For example, a stored 10 becomes "10" and
                    // maps to "Canceled" below, while a value such as 5 matches no branch and ends
                    // in the error result.
                    string strBillState = dt.Rows[0]["billstate"].ToString();
                    if (strBillState == "0")
                    {
                        res.checkstate = "NotStarted";
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", res);
                    }
                    if (strBillState == "1")
                    {
                        res.checkstate = "Running";
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", res);
                    }
                    // A work order accepts four state values: 0, 1, 9 and 10.
                    if (strBillState == "9")
                    {
                        res.checkstate = "Finished";
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", res);
                    }
                    if (strBillState == "10")
                    {
                        res.checkstate = "Canceled";
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", res);
                    }

                    // This error is reached only for a row that exists, is not deleted, and has a
                    // state outside the four mapped values.
                    return new ExecuteResult(ResCodeEnum.ERROR, "单据类型异常，不是系统值", "", res);

                }

            }
            catch (Exception ex)
            {
                // The failure is logged with the method name and message before it is returned.
                Logger.Error("指尖工厂接口：WorkOrderCheckBillState " + "," + "错误内容:" + ex.Message);
                // Unlike the other returns, the failure result carries an empty string and not the
                // response model.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", "");
            }


        }


        /// <summary>
        /// 检查当前单据的状态-即检查当前任务单是否是未删除状态，已完成状态。
        /// </summary>
        /// <returns></returns>
        public ExecuteResult TaskBillCheckBillState()
        {
            // taskbillid picks the task row, and dbname picks the database it is read from.
            TaskBillCheckBillStateReqModel param = JsonConvert.DeserializeObject<TaskBillCheckBillStateReqModel>(Param.ToString());


            TaskBillCheckBillStateResModel res = new TaskBillCheckBillStateResModel();

            try
            {
                DataTable dt;
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(param.dbname)))
                {


                    // The task table is read the same way as the work order table: deleted flag as
                    // text plus BillState, using only the first row.
                    dt = dbContext.QueryDataTable("select  CAST(Deleted as VARCHAR(1)) as Deleted,BillState from Aps_Bill_TaskIndex where BillID=@billid", new { billid = param.taskbillid });

                    // A missing task is a SUCCESS result with "InExistence", as for work orders.
                    if (dt.Rows.Count == 0)
                    {
                        res.checkstate = "InExistence";
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", res);
                    }
                    if (dt.Rows[0]["deleted"].ToString() == "1")
                    {
                        res.checkstate = "Deleted";
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", res);
                    }
                    // Task states map only 0, 1 and 9. A task whose BillState is 10 has no branch
                    // here, so it falls through to the error result.
                    string strBillState = dt.Rows[0]["billstate"].ToString();
                    if (strBillState == "0")
                    {
                        res.checkstate = "NotStarted";
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", res);
                    }
                    if (strBillState == "1")
                    {
                        res.checkstate = "Running";
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", res);
                    }
                    if (strBillState == "9")
                    {
                        res.checkstate = "Finished";
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", res);
                    }


                    // This error covers any non-deleted task whose state is not 0, 1 or 9.
                    return new ExecuteResult(ResCodeEnum.ERROR, "单据类型异常，不是系统值", "", res);

                }

            }
            catch (Exception ex)
            {
                // The log text names this method so that it can be told apart from the work order
                // check.
                Logger.Error("指尖工厂接口：TaskBillCheckBillState " + "," + "错误内容:" + ex.Message);
                // As in the work order check, the data returned with the error is an empty string
                // rather than the response model.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", "");
            }


        }



    }
}
