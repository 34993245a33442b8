/*
 * Handles three web admin requests: listing configuration settings, changing one setting, and
 * paging the system operation log. Each method deserializes the JSON in Param into its own input
 * model and opens a database context for the model's DBName through the resolved
 * IDbContextFactory. It then runs SQL built from fixed text plus named parameters and wraps the
 * outcome in an ExecuteResult. Changing the WorkOrderProcessScheduleIncludeDefects setting also
 * recalculates task and work order completion in the same batch. Any exception is logged in full
 * and turned into a bare error result, so callers never see exception details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Invoker.Basic;
using System.Data;
using System.Web;
using Newtonsoft.Json;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.DbConnection;
using Carpa.Dependency;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {

        /// <summary>
        /// 获取系统配置 数据
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetSysConfigData()
        {
            try
            {
                // A malformed or missing Param makes deserialization throw, which the catch below
                // turns into an ERROR result.
                WebGetSysConfigDataModel model = JsonConvert.DeserializeObject<WebGetSysConfigDataModel>(Param.ToString());
                string sWhere = string.Empty;
                List<WebGetSysConfigDataBack> dt = new List<WebGetSysConfigDataBack>();
                // Filters are added only for non-empty inputs, so an empty model returns every
                // setting except the one excluded below.
                if (!string.IsNullOrEmpty(model.SearchStr))
                {
                    sWhere = sWhere + " AND SC.ConfigName LIKE  @SearchStr";
                }

                if (!string.IsNullOrEmpty(model.ConfigType))
                {
                    // "Other" is a pseudo type that groups three fixed team names; any other value
                    // must match TeamName exactly.
                    if (model.ConfigType == "Other")
                    {
                        sWhere = sWhere + " AND MC.TeamName IN('SystemHideConfig','SystemGlobalConfig','BillCodeConfig')";
                    }
                    else
                    {
                        sWhere = sWhere + " AND MC.TeamName = @ConfigType";
                    }

                }

                // This key is always left out of the list, whatever filters are supplied.
                string sExcept = " AND MC.ConfigKey !='ReportWorkAllowModifyGoodsNumber'";

                // string.Format has no arguments here, so it only joins the text; the "WHERE 1=1"
                // lets every optional filter begin with AND.
                string sql = string.Format(@"SELECT MC.TeamName,SC.ConfigKey,SC.ConfigName,SC.ValueType,SC.ConfigValue,SC.ENumValue FROM Aps_Model_ConfigData MC
                                             INNER JOIN Aps_Sys_ConfigData SC ON MC.ConfigKey = SC.ConfigKey
                                             WHERE 1=1 " + sWhere + "  " + sExcept + @"
                                             ORDER BY MC.SortNum");

                // Both parameters are always sent, even when the SQL does not use them. The search
                // text is wrapped in % so LIKE matches it anywhere in the name, e.g. "Bill"
                // becomes "%Bill%".
                var param = new
                {
                    SearchStr = "%" + model.SearchStr + "%",
                    ConfigType = model.ConfigType
                };

                // The target database is chosen per request from model.DBName; the using block
                // disposes the context after the query, including on an early return.
                using (var dc = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(model.DBName)))
                {
                    dt = dc.Query<WebGetSysConfigDataBack>(sql, param).ToList();
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", dt);
                }
            }
            catch (Exception ex)
            {
                // The full exception is logged, but the caller receives only the ERROR code with
                // no message or data.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// 更新系统配置值
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebUpdateConfigDataChange()
        {
            try
            {
                WebUpdateConfigDataChange model = JsonConvert.DeserializeObject<WebUpdateConfigDataChange>(Param.ToString());
                // The setting row is matched on both ConfigKey and ConfigName, so a wrong name
                // updates nothing and the method reports failure.
                string sql = string.Format(@"UPDATE Aps_Sys_ConfigData SET ConfigValue =@ConfigValue WHERE ConfigKey =@ConfigKey AND ConfigName =@ConfigName;");

                var param = new
                {
                    ConfigValue = model.ConfigValue,
                    ConfigKey = model.ConfigKey,
                    ConfigName = model.ConfigName
                };

                using (var dc = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(model.DBName)))
                {
                    // These two SQL fragments are set by the branches below and spliced into the
                    // work order statements, so both branches must fill them before the region
                    // that reads them.
                    string sCompleteBaseQty = "";
                    string sWhere = "";
                    // The value is compared with the exact lowercase text "true"; any other value
                    // for this key, such as "True", takes the next branch and excludes defects.
                    if (model.ConfigKey == "WorkOrderProcessScheduleIncludeDefects" && model.ConfigValue == "true")
                    {
                        // These task updates are appended after the setting update so that the
                        // work order statements further down read the recomputed CompleteBaseQty
                        // and Complete values. They only touch open tasks (BillState 0 or 1) that
                        // are not deleted.
                        sql += string.Format(@"--包含不良品数(工序进度计算公式)
	                                        --修改任务单据数量  根据配置【工序进度计算包含不良品数】是否包含不良品
	                                        UPDATE  Aps_Bill_TaskIndex SET CompleteBaseQty = GoodBaseQty + DefectsBaseQty WHERE  
	                                        EXISTS (SELECT 1 FROM Aps_Bill_WorkOrderIndex WHERE  Deleted='0' AND BillID = WorkOrderBillID ) 
	                                         AND Deleted='0' AND BillState IN('0','1');
	                                        --修改任务单据的状态 （当 良品数 + 不良品数 大于等于 计划数就 更改成-完成状态）
	                                        UPDATE  Aps_Bill_TaskIndex  SET BillState = 9,Complete=1  WHERE  
	                                        EXISTS (SELECT 1 FROM Aps_Bill_WorkOrderIndex WHERE  Deleted='0' AND BillID = WorkOrderBillID ) 
	                                        AND BillState IN('0','1') AND Complete='0' AND Deleted='0' AND (GoodBaseQty +DefectsBaseQty) >= PlanBaseQty;

                                             --by：状态为已结束  并且 是完成的单据  不需要在修改数据了
	                                        --修改任务单据的状态 （当 良品数 + 不良品数 小于 计划数就 更改成-执行中状态）
	                                        --UPDATE  Aps_Bill_TaskIndex  SET BillState = 1,Complete=0  WHERE  
	                                        --EXISTS (SELECT 1 FROM Aps_Bill_WorkOrderIndex WHERE  Deleted='0' AND BillID = WorkOrderBillID ) 
	                                        --AND BillState IN('0','9') AND Complete='1' AND Deleted='0' AND (GoodBaseQty +DefectsBaseQty) < PlanBaseQty;");

                        // With defects included, completion compares good plus defect counts with
                        // the plan, e.g. good 8, defects 2, plan 10 gives 10 >= 10 and the task is
                        // marked complete.
                        sCompleteBaseQty = "WI.CompleteBaseQty = TI.GoodBaseQty +  TI.DefectsBaseQty";
                        sWhere = "TI.GoodBaseQty + TI.DefectsBaseQty";
                    }
                    else if (model.ConfigKey == "WorkOrderProcessScheduleIncludeDefects")
                    {
                        // This branch runs only for this config key when defects are not included,
                        // recomputing task CompleteBaseQty and completion from good counts alone.
                        sql += string.Format(@"	--不包含不良品数(工序进度计算公式)
	                                            --修改任务单据数量  根据配置【工序进度计算包含不良品数】是否包含不良品
	                                            UPDATE  Aps_Bill_TaskIndex SET CompleteBaseQty = GoodBaseQty WHERE  
	                                            EXISTS (SELECT 1 FROM Aps_Bill_WorkOrderIndex WHERE  BillID = WorkOrderBillID ) 
	                                            AND BillState IN('0','1')  AND Deleted='0'  ;

	                                              --修改任务单据的状态 （当 良品数 大于等于 计划数就 更改成-完成状态）
	                                            UPDATE  Aps_Bill_TaskIndex  SET BillState = 9,Complete=1  WHERE  
	                                            EXISTS (SELECT 1 FROM Aps_Bill_WorkOrderIndex WHERE  BillID = WorkOrderBillID ) 
	                                            AND BillState IN('0','1') AND Complete='0' AND Deleted='0' AND GoodBaseQty >= PlanBaseQty ;

                                                --by：状态为已结束  并且 是完成的单据  不需要在修改数据了
	                                            --修改任务单据的状态 （当 良品数 小于 计划数就 更改成-执行中状态）
	                                            --UPDATE  Aps_Bill_TaskIndex  SET BillState = 1,Complete=0  WHERE  
	                                            --EXISTS (SELECT 1 FROM Aps_Bill_WorkOrderIndex WHERE  Deleted='0' AND BillID = WorkOrderBillID ) 
	                                            --AND BillState IN('0','9') AND Complete='1' AND Deleted='0' AND (GoodBaseQty) < PlanBaseQty;");

                        // Without defects the same example compares 8 with 10, so the task stays
                        // open.
                        sCompleteBaseQty = "WI.CompleteBaseQty = TI.GoodBaseQty";
                        sWhere = "TI.GoodBaseQty";
                    }
                    #region 工单完成数据的计算
                    // The work order recalculation is appended only for this key; for other keys
                    // the batch holds just the setting update.
                    if (model.ConfigKey == "WorkOrderProcessScheduleIncludeDefects")
                    {
                        // This sets CompleteBaseQty on each open, undeleted work order from the
                        // task of its last process step, using the formula chosen above.
                        sql += string.Format(@"
                                                UPDATE WI  
                                                SET " + sCompleteBaseQty + @"  
                                                FROM dbo.Aps_Bill_WorkOrderIndex WI 
                                                INNER JOIN Aps_Bill_WorkOrderProcessBody WB 
                                                  ON WB.BillID = WI.BillID 
                                                INNER JOIN dbo.Aps_Bill_TaskIndex TI 
                                                  ON WB.DetailID = TI.WorkOrderDetailID 
                                                  AND WB.BillID = TI.WorkOrderBillID 
                                                WHERE 
                                                  WB.LastProcess = '1' 
                                                  AND WI.BillState IN ('0', '1') 
                                                  AND WI.Deleted = '0' 
                                                  AND TI.Deleted = '0';");

                        // The first statement copies counts and the current time, formatted as
                        // yyyy-mm-dd hh:mi:ss by style 121, into work orders whose last-step task
                        // is complete and meets its plan quantity. The second statement sets a
                        // work order's BillState to 9 once its number of completed, undeleted
                        // tasks reaches TaskQty.
                        sql += string.Format(@"--获取工单 最后一道工序对应的 任务单据 是否是已经完成状态，如果是 就回写 工单数据  
	                                        UPDATE WI SET WI.GoodBaseQty = TI.GoodBaseQty,WI.DefectsBaseQty = TI.DefectsBaseQty,WI.CompletionTime = CONVERT(NVARCHAR(19),GETDATE(),121),
	                                        WI.RealityEndTime = CONVERT(NVARCHAR(19),GETDATE(),121),UpdateTime =  CONVERT(NVARCHAR(19),GETDATE(),121) ," + sCompleteBaseQty + @"  FROM 
	                                        dbo.Aps_Bill_WorkOrderIndex WI 
	                                        INNER JOIN Aps_Bill_WorkOrderProcessBody WB ON WB.BillID = WI.BillID
	                                        INNER JOIN dbo.Aps_Bill_TaskIndex TI ON WB.DetailID = TI.WorkOrderDetailID AND WB.BillID = TI.WorkOrderBillID
	                                         WHERE WB.LastProcess='1' AND WI.BillState IN('0','1') AND WI.Deleted='0' AND TI.Deleted='0'  
	                                         AND (" + sWhere + @") >= TI.PlanBaseQty AND TI.Complete = '1'   ;

	                                        UPDATE WI  SET WI.BillState ='9',UpdateTime =  CONVERT(NVARCHAR(19),GETDATE(),121)
	                                         FROM dbo.Aps_Bill_WorkOrderIndex WI 
	                                         INNER JOIN ( --每张工单 完成的任务数
	                                          SELECT WorkOrderBillID,COUNT(*) AS CompleteCount  FROM dbo.Aps_Bill_TaskIndex  WHERE 1=1 AND Deleted='0' AND Complete = '1'   GROUP BY WorkOrderBillID
	                                         ) TICount ON WI.BillID = TICount.WorkOrderBillID
	                                         WHERE WI.Deleted='0'  AND WI.BillState IN('1','0')  AND TICount.CompleteCount >= WI.TaskQty;

                                             --by：状态为已结束  并且 是完成的单据  不需要在修改数据了
                                             --如果完成数量不等于 工单任务数 就改工单状态为 未完成
	                                         --UPDATE WI  SET WI.BillState ='1',UpdateTime =  CONVERT(NVARCHAR(19),GETDATE(),121)
	                                         --FROM dbo.Aps_Bill_WorkOrderIndex WI 
	                                         --INNER JOIN ( --每张工单 完成的任务数
	                                          --SELECT WorkOrderBillID,COUNT(*) AS CompleteCount  FROM dbo.Aps_Bill_TaskIndex  WHERE 1=1 AND Deleted='0' AND Complete = '1'   GROUP BY WorkOrderBillID
	                                         --) TICount ON WI.BillID = TICount.WorkOrderBillID
	                                        --WHERE WI.Deleted='0'  AND WI.BillState IN('9','0')  AND TICount.CompleteCount < WI.TaskQty;");

                    }
                    #endregion
                    // The whole batch runs in one Execute call with the same parameter object. For
                    // other keys it holds only the setting update.
                    int iResult = Convert.ToInt32(dc.Execute(sql, param));
                    // A non-positive result from Execute is reported as an error even though no
                    // exception occurred, for example when the key and name match no row.
                    if (iResult > 0)
                    {
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "success");
                    }
                    else
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");

                    }
                }

            }
            catch (Exception ex)
            {
                // As in the other methods, the exception text goes only to the log.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// 获取日志记录
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetLogList()
        {
            try
            {
                WebGetLogListModel model = JsonConvert.DeserializeObject<WebGetLogListModel>(Param.ToString());
                string sWhere = string.Empty;
                string sUserIDLists = string.Empty;
                string sTotal = "0";
                DataTable DataTotal = new DataTable();
                // This array is replaced by the tables the batch query returns.
                DataTable[] DataList = new DataTable[2];
                #region 过滤条件
                // A null UserID list throws here and ends in the generic error result; an empty
                // list means no user filter.
                if (model.UserID.Count > 0)
                {
                    for (int i = 0; i < model.UserID.Count; i++)
                    {
                        // Each ID is turned into text with its single quotes doubled and a comma
                        // appended. The trailing comma is trimmed and each comma becomes ',' so
                        // that, e.g., u1 and u2 become IN ('u1','u2') inside the literal quotes
                        // added below.
                        sUserIDLists = sUserIDLists + (model.UserID[i] + "").Replace("'", "''") + ",";
                    }
                    sUserIDLists = sUserIDLists.TrimEnd(',');
                    sUserIDLists = sUserIDLists.Replace(",", "','");
                    sWhere = sWhere + " AND BI.LoginID IN ('" + sUserIDLists + "')";
                }

                if (!string.IsNullOrEmpty(model.PType))
                {
                    // The fragment has no leading space, so it is joined directly after the text
                    // before it.
                    sWhere += "AND BI.Platform = @PType";
                }

                if (!string.IsNullOrEmpty(model.Comment))
                {
                    sWhere += " AND BI.Content LIKE @Comment";
                }

                if (!string.IsNullOrEmpty(model.OperateType))
                {
                    sWhere += " AND BI.OperateType = @OperateType";
                }
                // The date filter applies only when both ends are given; one date alone is
                // ignored.
                if (!string.IsNullOrEmpty(model.BeginDate) && !string.IsNullOrEmpty(model.EndDate))
                {
                    // OperateTime is cut to its yyyy-mm-dd text (style 120, 10 characters), so
                    // BeginDate and EndDate must use that form. Both ends are inclusive, as
                    // BETWEEN compares the strings.
                    sWhere += " AND CONVERT(NVARCHAR(10),BI.OperateTime,120)  BETWEEN @BeginDate AND  @EndDate ";
                }
                var param = new
                {
                    PType = model.PType,
                    Comment = "%" + model.Comment + "%",
                    OperateType = model.OperateType,
                    BeginDate = model.BeginDate,
                    EndDate = model.EndDate,
                };

                #endregion
                using (var dc = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(model.DBName)))
                {
                    // The filtered log rows are numbered newest first into a temp table. The batch
                    // counts them for the total and then returns one page, e.g. Page 3 with
                    // PageSize 20 selects RowIndex 41 to 60. Page and PageSize are inserted as
                    // integers, and a Page below 1 yields an empty page.
                    string sql = string.Format(@"SELECT ROW_NUMBER() OVER(ORDER BY BI.OperateTime DESC) RowIndex,CONVERT(NVARCHAR(20),BI.OperateTime,120) OperateTime,U.UserName,BI.OperateType,BI.Platform,BI.Content Comment INTO #WebLogList FROM Aps_Sys_Log BI 
                                          INNER JOIN dbo.Aps_Sys_User U ON BI.LoginID = U.LoginID WHERE 1=1 " + sWhere + @" 
                                          SELECT COUNT(*) AS total FROM #WebLogList
                                          SELECT * FROM #WebLogList WHERE RowIndex BETWEEN " + ((model.Page - 1) * model.PageSize + 1).ToString() + @" AND " + (model.Page * model.PageSize).ToString() + @";
                                          DROP TABLE #WebLogList;");
                    // The two SELECTs come back as two tables in statement order: index 0 holds
                    // the count and index 1 the page rows.
                    DataList = dc.ExecuteProcedureEx(sql, param, null, null, CommandType.Text, true);
                    // COUNT(*) always returns one row, so Rows[0] exists even when no log matches.
                    sTotal = DataList[0].Rows[0]["total"].ToString();
                    DataTotal = DataList[1];
                    // The anonymous members take the variable names sTotal and DataTotal, so
                    // renaming these locals changes the field names in the response.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new
                    {
                        sTotal,
                        DataTotal
                    });
                }
            }
            catch (Exception ex)
            {
                // The caller receives only the ERROR code; details are in the log.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
    }
}
