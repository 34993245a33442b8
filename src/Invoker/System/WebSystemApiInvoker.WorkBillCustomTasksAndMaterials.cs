/*
 * Loads work order data for a web page: each of the three methods deserializes the request in
 * Param into GetWorkCustomInfoModel, opens a database context named by ZTDBName, runs one SQL
 * batch and wraps the resulting DataTable in an ExecuteResult. The first returns custom field
 * definitions, and for an existing bill their saved values, limited to columns this login has set
 * to display. The second returns the bill's task rows with comma-joined report scope, defect and
 * producer lists. The third returns material lines with stock and unfinished quantities. The
 * methods share no state beyond the Param, Manger and Logger members they read.
 */
using System;   
using System.Data;   
using Newtonsoft.Json;   
using TelriDor.DbConnection;   
using TelriDor.MiniAppService.Dto;   
using TelriDor.MiniAppService.Dto.Enum.WeChat;   
using TelriDor.MiniAppService.Dto.Input.System.Web;   
using TelriDor.MiniAppService.Invoker.Basic;   
using Carpa.Dependency;   

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {

        #region 通用api
        /// <summary>
        /// 点击界面查询工单自定义字段数据
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetWorkCustomInfo()
        {

            // Deserialization sits inside the try, so malformed or missing JSON in Param also ends
            // in the ERROR result rather than an exception.
            try
            {
                GetWorkCustomInfoModel query = JsonConvert.DeserializeObject<GetWorkCustomInfoModel>(Param.ToString());

                string Sql = string.Empty;
                DataTable dataTable = new DataTable();
                // The using block disposes the context even though the method returns from inside
                // it.
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(query.ZTDBName))
                {
                    // The comparison is exact and case-sensitive; any other Type, including null,
                    // takes the existing-bill branch.
                    if (query.Type == "Add")
                    {
                        // A new bill has no saved values, so every enabled field comes back with
                        // an empty bill id and value. The WHERE on ucon.Display turns the LEFT
                        // JOIN into a filter: a field with no column-config row for this login is
                        // dropped, not returned with defaults.
                        Sql = $@"SELECT '' AS WorkOrderBillID,ISNULL(UserDefinedID,'') AS UserDefinedID,ISNULL(UserDefinedName,'') AS UserDefinedName,'' AS UserDefinedValue,UserDefinedType,DefaultCurrentTime,DateTimeFormat,Decimals,MultiRow,MustInput,GuideText,HintText,AssociationBaseInfo,AssociationObject FROM Aps_Sys_UserDefinedConfig_WorkOrder sysdc
                                        LEFT JOIN Aps_Sys_UserFunctionUIColumnConfig  ucon ON ucon.FunctionUI='WorkOrder' AND ucon.LoginID=@LoginID AND sysdc.UserDefinedID =ucon.ColumnID
                                        WHERE sysdc.Enable='1' AND ucon.Display='1' ORDER BY sysdc.SysID";
                    }
                    else
                    {
                        // The first half returns fields that have saved values for the bill; the
                        // ABPU.BillID filter makes its LEFT JOIN act as an inner join. The second
                        // half adds enabled fields with no saved row for the bill, stamped with
                        // the requested bill id and an empty value. SysID is carried through T so
                        // the combined rows keep configuration order after the display filter.
                        Sql = $@"
                                        SELECT T.* FROM ( 
                                        SELECT ASUD.SysID,ISNULL(ABPU.BillID,'') AS WorkOrderBillID,ISNULL(ABPU.UserDefinedID,'') AS UserDefinedID,ISNULL(ASUD.UserDefinedName,'') AS UserDefinedName,ISNULL(ABPU.UserDefinedValue,'') AS UserDefinedValue,ASUD.UserDefinedType,ASUD.DefaultCurrentTime,ASUD.DateTimeFormat,ASUD.Decimals,ASUD.MultiRow,ASUD.MustInput,ASUD.GuideText,HintText,AssociationBaseInfo,AssociationObject
                                        FROM Aps_Sys_UserDefinedConfig_WorkOrder ASUD LEFT JOIN Aps_Bill_WorkOrderUserDefinedData ABPU ON ASUD.UserDefinedID = ABPU.UserDefinedID  WHERE ABPU.BillID=@WorkOrderBillID AND ASUD.Enable='1'
                                        UNION ALL
                                        SELECT SysID,@WorkOrderBillID AS WorkOrderBillID,ISNULL(UserDefinedID,'') AS UserDefinedID,ISNULL(UserDefinedName,'') AS UserDefinedName,'' AS UserDefinedValue,UserDefinedType,DefaultCurrentTime,DateTimeFormat,Decimals,MultiRow,MustInput,GuideText,HintText,AssociationBaseInfo,AssociationObject
                                        FROM Aps_Sys_UserDefinedConfig_WorkOrder   WHERE   UserDefinedID NOT IN (SELECT DISTINCT UserDefinedID FROM Aps_Bill_WorkOrderUserDefinedData WHERE BillID=@WorkOrderBillID) AND Enable='1'
                                        )  T 
                                        LEFT JOIN Aps_Sys_UserFunctionUIColumnConfig  ucon ON ucon.FunctionUI='WorkOrder' AND ucon.LoginID=@LoginID AND T.UserDefinedID =ucon.ColumnID
                                        WHERE ucon.Display='1' ORDER BY T.SysID
                                        ";
                    }


                    // One parameter object serves both branches; the Add query only references
                    // @LoginID.
                    dataTable = dbContext.QueryDataTable(Sql, new
                    {
                        WorkOrderBillID = query.WorkOrderBillID,
                        LoginID = query.LoginID
                    });



                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dataTable);
                }
            }
            catch (Exception ex)
            {
                // On failure an empty table is still returned, so callers always get a non-null
                // data payload alongside the ERROR code.
                DataTable dataTable = new DataTable();
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", dataTable);
            }
        }



        /// <summary>
        /// 获取制令单计划任务数据表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetWorkTaskList()
        {

            try
            {
                // Only WorkOrderBillID and ZTDBName are read by this method.
                GetWorkCustomInfoModel query = JsonConvert.DeserializeObject<GetWorkCustomInfoModel>(Param.ToString());

                string Sql = string.Empty;
                DataTable dataTable = new DataTable();
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(query.ZTDBName))
                {
                    // Each STUFF(... FOR XML PATH('')) builds a string like ",A,B" and STUFF
                    // removes the first character, giving "A,B". UserStr and the producer lists
                    // come through an inner join to Aps_Sys_User, so logins with no user row are
                    // left out of those lists; LoginIDStr has no such join. Deleted tasks are
                    // excluded. Times use style 120 cut to 16 characters, yyyy-mm-dd hh:mi. A
                    // ReportWorkScope of 0 replaces the name list with a fixed label and the id
                    // list with ''. The temp tables live only for this session, so all statements
                    // must run as this one batch.
                    Sql = $@"-- 生成 LoginIDStr 和 UserStr 列并存储到临时表 #WebScopeList
SELECT 
    t1.BillID,
    STUFF((
        SELECT ',' + t2.LoginID 
        FROM (SELECT LoginID, BillID FROM Aps_Bill_TaskReportWorkScope) t2 
        WHERE t2.BillID = t1.BillID 
        FOR XML PATH('')
    ), 1, 1, '') AS LoginIDStr,
    STUFF((
        SELECT ',' + t2.UserName 
        FROM (
            SELECT us.UserName, Tasku.BillID 
            FROM Aps_Bill_TaskReportWorkScope Tasku  
            INNER JOIN dbo.Aps_Sys_User us ON Tasku.LoginID = us.LoginID
        ) t2 
        WHERE t2.BillID = t1.BillID 
        FOR XML PATH('')
    ), 1, 1, '') AS UserStr
INTO #WebScopeList  
FROM (SELECT LoginID, BillID FROM Aps_Bill_TaskReportWorkScope) t1 
GROUP BY BillID;

-- 生成 BadStr 列并存储到临时表 #WebBadList
SELECT  t1.ProcessID, 
        STUFF((
            SELECT ',' + t2.DefectsName 
            FROM (
                SELECT hd.ProcessID,bd.DefectsName 
                FROM  Aps_Bas_ProcessHaveDefects hd 
                INNER JOIN Aps_Bas_Defects bd ON hd.DefectsID = bd.DefectsID
            ) t2 
            WHERE t2.ProcessID = t1.ProcessID 
            FOR XML PATH('')
        ), 1, 1, '') AS BadStr 
INTO #WebBadList  
FROM (
    SELECT hd.ProcessID,bd.DefectsName 
    FROM  Aps_Bas_ProcessHaveDefects hd 
    INNER JOIN Aps_Bas_Defects bd ON hd.DefectsID = bd.DefectsID
) t1 
GROUP BY ProcessID;

-- 生成 ProducerIds 和 ProducerNames 列并存储到临时表 #WebProducerList
SELECT 
    t1.BillID,
    STUFF((
        SELECT ',' + t2.LoginID 
        FROM (
            SELECT task.LoginID, task.BillID 
            FROM Aps_Bill_TaskProducer task
            INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
            WHERE task.BillID = t1.BillID
        ) t2 
        WHERE t2.BillID = t1.BillID 
        FOR XML PATH('')
    ), 1, 1, '') AS ProducerIds,
    STUFF((
        SELECT ',' + t2.UserName 
        FROM (
            SELECT task.LoginID, asuser.UserName, task.BillID 
            FROM Aps_Bill_TaskProducer task
            INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
            WHERE task.BillID = t1.BillID
        ) t2 
        WHERE t2.BillID = t1.BillID 
        FOR XML PATH('')
    ), 1, 1, '') AS ProducerNames
INTO #WebProducerList
FROM (
    SELECT task.LoginID, task.BillID 
    FROM Aps_Bill_TaskProducer task
    INNER JOIN Aps_Sys_User asuser ON task.LoginID = asuser.LoginID
) t1 
GROUP BY BillID;

-- 生成最终结果并存储到临时表 #WebTsakTab
SELECT 
    ROW_NUMBER() OVER(ORDER BY Workbody.SortNum) AS RowIndex,
    ABTI.WorkOrderDetailID,
    ABTI.BillId,
    ABP.ProcessID,
    ABP.ProcessCode,
    ABP.ProcessName,
    CASE WHEN ABTI.ReportWorkScope = 0 THEN '所有人' ELSE Scope.UserStr END ReportWorkScopeName,
    CASE WHEN ABTI.ReportWorkScope = 0 THEN '' ELSE Scope.LoginIDStr END ReportWorkScopeId,
    ABTI.ReportWorkScope,
    SUM(Workbody.ReportWorkQtyRatio) ReportWorkQtyRatio,
    SUM(Workbody.PlanBaseQty) PlanBaseQty,
    SUM(ABTI.GoodBaseQty) GoodBaseQty,
    SUM(DefectsBaseQty) DefectsBaseQty,
    ISNULL(bad.BadStr,'') defectsname,
    CONVERT(NVARCHAR(16),ABTI.PlanBeginTime,120) PlanBeginTime,
    CONVERT(NVARCHAR(16),ABTI.PlanEndTime,120) PlanEndTime,
    CONVERT(NVARCHAR(16),ABTI.RealityBeginTime,120) RealityBeginTime,
    CONVERT(NVARCHAR(16),ABTI.RealityEndTime,120) RealityEndTime,
    CONVERT(NVARCHAR(50),ABTI.UpdateTime,120) UpdateTime,
    ISNULL(producer.ProducerNames, '') AS ProducerNames,
    ISNULL(producer.ProducerIds, '') AS ProducerIds,
    Workbody.Comment
INTO #WebTsakTab  
FROM Aps_Bill_TaskIndex ABTI 
INNER JOIN Aps_Bas_Process ABP ON ABTI.TaskProcessID = ABP.ProcessID
LEFT JOIN #WebScopeList Scope ON Scope.BillID = ABTI.BillID
INNER JOIN dbo.Aps_Bill_WorkOrderProcessBody Workbody ON Workbody.DetailID = ABTI.WorkOrderDetailID AND Workbody.BillID = ABTI.WorkOrderBillID
LEFT JOIN #WebBadList bad ON bad.ProcessID = ABP.ProcessID
LEFT JOIN #WebProducerList producer ON producer.BillID = ABTI.BillID
WHERE ABTI.WorkOrderBillID = @WorkOrderBillID AND ABTI.Deleted = '0'
GROUP BY  
    ABTI.WorkOrderDetailID,
    ABTI.BillId,
    ABP.ProcessID,
    ABP.ProcessCode,
    ABP.ProcessName,
    Scope.UserStr,
    Scope.LoginIDStr,
    Workbody.ReportWorkQtyRatio,
    bad.BadStr,
    ABTI.PlanBeginTime,
    ABTI.ReportWorkScope,
    ABTI.PlanEndTime,
    ABTI.RealityBeginTime,
    ABTI.RealityEndTime,
    ABTI.UpdateTime,
    Workbody.SortNum,
    producer.ProducerNames,
    producer.ProducerIds,
    Workbody.Comment;

-- 查询最终结果
SELECT * FROM #WebTsakTab;

-- 删除临时表
DROP TABLE #WebBadList, #WebTsakTab, #WebScopeList, #WebProducerList;  ";


                    // The SELECT INTO statements produce no result set; the rows come from SELECT
                    // * FROM #WebTsakTab, numbered by the process body's SortNum.
                    dataTable = dbContext.QueryDataTable(Sql, new
                    {
                        WorkOrderBillID = query.WorkOrderBillID
                    });

                    // Success returns empty message strings; the task rows are the only payload.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dataTable);
                }
            }
            catch (Exception ex)
            {
                // As in the other methods, the full exception text is logged and an empty table is
                // returned with ERROR.
                DataTable dataTable = new DataTable();
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", dataTable);
            }
        }


        /// <summary>
        /// 获取制令单物料清单
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetWorkMaterialInfo()
        {

            try
            {
                // This method, too, reads only WorkOrderBillID and ZTDBName from the shared
                // request model.
                GetWorkCustomInfoModel query = JsonConvert.DeserializeObject<GetWorkCustomInfoModel>(Param.ToString());

                string Sql = string.Empty;
                DataTable dataTable = new DataTable();
                // ZTDBName selects which database the context connects to, so the same bill id can
                // read different data per account.
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(query.ZTDBName))
                {
                    // The WHERE on ABWOI.BillID makes that LEFT JOIN act as an inner join, so only
                    // material lines for the requested bill are returned. unfinishedbaseqty is
                    // PerBaseQty × PlanBaseQty − MaterialBaseQty + MaterialBackBaseQty: per-unit
                    // 2, plan 100, issued 150, returned 10 gives 200 − 150 + 10 = 60, cast to text
                    // before FN_Aps_NumberClearZero. sqty is the product's stock summed per
                    // ErpPID, or 0 when no stock row matches. The unit join takes only the
                    // default, non-stopped unit for BaseUnit. The temp table is created, read and
                    // dropped in the same batch.
                    Sql = $@"SELECT  ROW_NUMBER() OVER(ORDER BY Mate.BillID) AS RowIndex, Mate.BillID,Mate.SysID as detailid,Mate.MaterialBaseQty,Mate.MaterialBackBaseQty,p.PTypeID,p.ErpPID,p.PTypeCode,p.PTypeName,p.Standard,p.Type,Mate.ErpItemID,REPLACE(PItem.FullName,'я','/') as  ErpItemName,tp.ProcessID,ISNULL(Tp.ProcessName,'' ) ProcessName,Mate.GoodsNumber,Mate.ProduceDate,Mate.ValidDate,ISNULL(SUM(stock.Qty),0) sqty,Mate.PerBaseQty ,baseUnit.UnitName AS BaseUnit,dbo.FN_Aps_NumberClearZero(CAST(Mate.PerBaseQty*ABWOI.PlanBaseQty-Mate.MaterialBaseQty+Mate.MaterialBackBaseQty AS VARCHAR(100))) as unfinishedbaseqty,Mate.Comment,CAST(p.usebatch AS VARCHAR(1)) as usebatch,p.ItemTypeID
into #WebMaterialsTab
FROM Aps_Bill_WorkOrderBomMaterials Mate 
LEFT JOIN Aps_Bill_WorkOrderIndex ABWOI ON ABWOI.BillID = Mate.BillID
 LEFT JOIN Bas_PType_Item PItem ON PItem.ItemID = Mate.ErpItemID
LEFT JOIN dbo.Aps_Bas_PType p ON p.PTypeID = Mate.PTypeID
LEFT JOIN Aps_Bas_Process Tp ON tp.ProcessID = Mate.FeedProcessID --投料
  LEFT JOIN (SELECT PID,SUM(Qty) Qty FROM Main_GoodsStocks_Qty WHERE 1=1 GROUP BY PID) stock ON stock.PID = P.ErpPID
LEFT JOIN Aps_Bas_PTypeUnit unit ON unit.PTypeID = Mate.PTypeID AND unit.IsDefault ='1' and unit.isStop = '0' --工单只会带出 商品的基本单位数量
LEFT JOIN Aps_Bas_Unit baseUnit ON  baseUnit.UnitID = unit.UnitID
WHERE 1=1  AND ABWOI.BillID = @WorkOrderBillID
GROUP BY Mate.BillID,Mate.SysID,Mate.MaterialBaseQty,Mate.MaterialBackBaseQty,p.PTypeID,p.ErpPID,p.PTypeCode,p.PTypeName,p.Standard,p.Type,Mate.ErpItemID,Mate.GoodsNumber,Mate.ProduceDate,Mate.ValidDate,tp.ProcessID,Tp.ProcessName,Mate.PerBaseQty,ABWOI.PlanBaseQty,PItem.FullName,baseUnit.UnitName,Mate.Comment,p.UseBatch,p.ItemTypeID; select * from #WebMaterialsTab;drop table #WebMaterialsTab";


                    // The result rows come from the final select of #WebMaterialsTab, numbered by
                    // BillID.
                    dataTable = dbContext.QueryDataTable(Sql, new
                    {
                        WorkOrderBillID = query.WorkOrderBillID
                    });

                    // The material rows are returned as the data payload with empty message
                    // strings.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dataTable);
                }
            }
            catch (Exception ex)
            {
                // The error path matches the other methods: log the exception text, return ERROR
                // with an empty table.
                DataTable dataTable = new DataTable();
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", dataTable);
            }
        }



        #endregion
    }


}
