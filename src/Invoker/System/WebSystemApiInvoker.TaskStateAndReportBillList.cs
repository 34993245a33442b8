/*
 * Two web endpoints for production tasks and work reports, each reading its JSON request from
 * Param and opening a database context for the database named in the request. WebUpdateTaskState
 * changes one field of a task header according to the request type. For deletion it first refuses
 * tasks that still have work reports, then removes the task's process line from its work order and
 * renumbers the remaining lines. WebGetReportBillList builds a filtered, paged query over work
 * reports and runs it as one batch that returns six result sets. It then widens the page table
 * with user-defined fields per report and per process. Both methods log exceptions and return an
 * error result instead of throwing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TelriDor.MiniAppService.Dto;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.Dto.Input;
using TelriDor.DbConnection;
using System.Data;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using System.Data.SqlClient;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {

        

        /// <summary>
        /// 更改任务状态
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebUpdateTaskState()
        {
            try
            {
                ///读取输入参数
                WebUpdateTaskStateModel request = JsonConvert.DeserializeObject<WebUpdateTaskStateModel>(Param.ToString());
                // The context is scoped by request.ZTDBName, so every statement below runs against
                // that database, and the using block disposes it on every return path, including
                // the early refusal.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(request.ZTDBName))
                {

                    string strSql = string.Empty;
                    string sql = string.Empty;
                    string sqlUpdate = string.Empty;
                    string SqlDel = string.Empty;
                    // Type picks which column receives StateVal: priority writes BillPriority,
                    // while start, beinit and over all write BillState. Any other Type leaves
                    // sqlUpdate empty, so the statement only stamps UpdateTime and UpdateLoginID.
                    if (request.Type == "priority")
                    {
                        sqlUpdate = "BillPriority=@StateVal, ";
                    }
                    else if (request.Type == "start")
                    {
                        sqlUpdate = "BillState=@StateVal, ";
                    }
                    else if (request.Type == "beinit")
                    {
                        sqlUpdate = "BillState=@StateVal, ";
                    }
                    else if (request.Type == "over")
                    {
                        sqlUpdate = "BillState=@StateVal, ";
                    }
                    else if (request.Type == "delete")
                    {
                        // Deletion is refused while any work report whose Deleted flag is '0'
                        // points at this task.
                        string Sql = "SELECT COUNT(1) FROM dbo.Aps_Bill_ReportWorkBillData WHERE  Deleted ='0' AND TaskBillID = @TaskID";
                        int ReportCount = db.QueryFirstOrDefault<int>(Sql, new { TaskID = request.TaskID });
                        if(ReportCount > 0)
                        {
                            return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR, "", "", "当前任务已经报工,不允许删除");
                        }
                        // The task header is only flagged through Deleted=@StateVal and
                        // DeleteTime, so its row stays. The appended script depends on this,
                        // because it reads WorkOrderBillID and TaskProcessID from that same row.
                        sqlUpdate = "Deleted=@StateVal, DeleteTime = CONVERT(NVARCHAR(50),GETDATE(),120), ";
                        // Runs after the header update. It removes the task's process line from
                        // its work order, then renumbers the remaining lines by SysID and old
                        // SortNum through a temp table, so SortNum 1, 2, 4 become 1, 2, 3. It
                        // clears LastProcess on all of them and sets it to 1 on the DetailID with
                        // the highest new number.
                        sql = string.Format(@"DECLARE @WorkBillID NVARCHAR(50),@TaskProcessID NVARCHAR(50);
						SELECT @WorkBillID = WorkOrderBillID,@TaskProcessID = TaskProcessID FROM Aps_Bill_TaskIndex WHERE BillID =@TaskID;
						DELETE FROM Aps_Bill_WorkOrderProcessBody WHERE TaskProcessID=@TaskProcessID AND BillID =@WorkBillID;
						SELECT ROW_NUMBER() OVER(ORDER BY SysID,SortNum) AS SortNum,SysID,DetailID INTO #WebWorkSortNumTab FROM Aps_Bill_WorkOrderProcessBody WHERE BillID=@WorkBillID;
						--修改工单明细表 序号
						UPDATE WB SET SortNum = ws.SortNum,LastProcess = 0 FROM Aps_Bill_WorkOrderProcessBody WB INNER JOIN #WebWorkSortNumTab WS ON WS.DetailID = WB.DetailID AND WS.SysID = WB.SysID;
                        --修改工单明细表 最后一道工序                                     
                        UPDATE Aps_Bill_WorkOrderProcessBody SET LastProcess =1 WHERE DetailID IN ( SELECT TOP 1 DetailID FROM #WebWorkSortNumTab WHERE 1=1 ORDER BY SortNum DESC)
						DROP TABLE #WebWorkSortNumTab;");
                    }

                    // sqlUpdate ends in a comma and a space so it slots in ahead of the UpdateTime
                    // assignment. For non-delete types sql is empty, so only the single UPDATE
                    // runs.
                    strSql = string.Format(@"UPDATE Aps_Bill_TaskIndex SET " + sqlUpdate + " UpdateTime = CONVERT(NVARCHAR(50),GETDATE(),120),UpdateLoginID=@LoginID WHERE BillID= @TaskID;"+sql);
                    // One anonymous object supplies the parameters for the whole batch, including
                    // @TaskID, which both the header update and the delete script use.
                    var result = db.Execute(strSql, new { StateVal = request.StateVal, LoginID = request.LoginID, TaskID = request.TaskID });
                    // A positive affected count counts as success. Zero, such as for an unknown
                    // TaskID, falls through to the failure result below.
                    if (result > 0)
                    {
                        return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.SUCCESS, "", "", "success");
                    }
                    

                   
                }
                return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR, "", "", "操作失败");
            }
            catch (Exception ex)
            {
                // Any exception, including a failed deserialization or a database error, is logged
                // with its full text and reported as a generic failure.
                Logger.Error(ex.ToString());
                return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR, "", "", "操作失败");
            }
        }


        /// <summary>
        /// Returns one page of work reports that match the request filters, plus the total match
        /// count, with report and process user-defined fields merged in as extra columns.
        /// </summary>
        public ExecuteResult WebGetReportBillList()
        {
            try
            {
                ///读取输入参数
                GetReportBillListModel request = JsonConvert.DeserializeObject<GetReportBillListModel>(Param.ToString());
                // These defaults are what the method returns if the batch yields no result sets.
                string total = "0";//总数量
                DataTable dttable = new DataTable(); //详情
                DataTable dttableUc = new DataTable(); //报工自定义                                                      
                DataTable dttableProcessUc = new DataTable();   //行自定义
                string strSql = string.Empty;
                string whereSql = string.Empty;
                string dataGirdSql = string.Empty;
                DataTable[] DSReport = new DataTable[3];
                // Each filter that has a value appends an AND clause to whereSql. The values
                // themselves are bound from the anonymous object below.
                if (!string.IsNullOrEmpty(request.WorkBillCode))
                {
                    whereSql = whereSql + " AND  WOI.BillCode LIKE @WorkBillCode ";//任务单号
                }
                // The list filters read Count directly, so a null list throws and ends in the
                // catch block's empty result. IN @List is written in the list-parameter form,
                // where the list is expanded into one value per item.
                if (request.ProcessIds.Count > 0)
                {
                    whereSql = whereSql + " AND ABR.TaskProcessID in @ProcessIds ";//工序ID
                }

                if (request.PtypeIds.Count > 0)
                {
                    whereSql = whereSql + " AND ABR.ProductPTypeID in @PtypeIds ";//制品Id
                }

                if (request.AuditID.Count > 0)
                {
                    whereSql = whereSql + " AND  ABR.AuditLoginID in @AuditID";//审核人ID
                }

                if (request.AuditState.Count > 0)
                {
                    whereSql = whereSql + " AND  ABR.BillAudit in @AuditState";//审核状态
                }

                if (request.PricingWay.Count > 0)
                {
                    whereSql = whereSql + " AND  ABR.WagePricingWay in @PricingWay";//计价方式
                }

                if (!string.IsNullOrEmpty(request.ProduceUserID))
                {
                    whereSql = whereSql + " AND ABR.ProductionUserID = @ProduceUserID";//生产人员ID
                }

                // A quantity range applies only when both bounds are nonzero, so Min 0 with Max 10
                // adds no condition. The bounds go into the SQL text as quoted literals, not as
                // parameters.
                if (request.ReportQtyMin != 0 && request.ReportQtyMax != 0)
                {
                    // This condition goes into the temp table query, so it narrows both the pages
                    // and the total count.
                    whereSql = whereSql + " AND (ABR.GoodUnitQty + ABR.DefectsUnitQty) BETWEEN'" + request.ReportQtyMin + "' AND '" + request.ReportQtyMax + "' ";//报工数量
                }

                if (request.GoodsQtyMin != 0 && request.GoodsQtyMax != 0)
                {
                    whereSql = whereSql + " AND ABR.GoodBaseQty BETWEEN '" + request.GoodsQtyMin + "' AND '" + request.GoodsQtyMax + "'";//合格品基本数量
                }

                if (request.DefectsQtyMin != 0 && request.DefectsQtyMax != 0)
                {
                    whereSql = whereSql + " AND  ABR.DefectsBaseQty BETWEEN '" + request.DefectsQtyMin + "' AND '" + request.DefectsQtyMax + "' ";//不良品基本数量
                }

                if (!string.IsNullOrEmpty(request.TaskState))
                {
                    whereSql = whereSql + " AND  Task.BillState = @TaskState";//任务状态
                }
                if (!string.IsNullOrEmpty(request.CreateUserID))
                {
                    whereSql = whereSql + " AND  ABR.CreateLoginID = @CreateUserID";//创建人ID
                }

                if (!string.IsNullOrEmpty(request.UpdateUserID))
                {
                    whereSql = whereSql + " AND  ABR.UpdateLoginID = @UpdateUserID";//最后修改人ID
                }
                // Time filters compare the yyyy-mm-dd hh:mi:ss text form of each column as
                // strings, so both bounds need that same format. An end bound holding only a date
                // sorts before every time on that day, which leaves that day out.
                if (!string.IsNullOrEmpty(request.ReportWorkBeginBeginTime) && !string.IsNullOrEmpty(request.ReportWorkBeginEndTime))
                {
                    whereSql = whereSql + " AND CONVERT(NVARCHAR(50),ABR.ReportWorkBeginTime,120)  BETWEEN @ReportWorkBeginBeginTime AND @ReportWorkBeginEndTime";//报工开始时间
                }
                if (!string.IsNullOrEmpty(request.ReportWorkEndBeginTime) && !string.IsNullOrEmpty(request.ReportWorkEndEndTime))
                {
                    whereSql = whereSql + " AND CONVERT(NVARCHAR(50),ABR.ReportWorkEndTime,120)  BETWEEN @ReportWorkEndBeginTime AND @ReportWorkEndEndTime";//报工结束时间
                }
                if (!string.IsNullOrEmpty(request.AuditTimeBeginTime) && !string.IsNullOrEmpty(request.AuditTimeEndTime))
                {
                    whereSql = whereSql + " AND CONVERT(NVARCHAR(50),ABR.AuditTime,120)  BETWEEN @AuditTimeBeginTime AND @AuditTimeEndTime";//审核时间
                }
                if (!string.IsNullOrEmpty(request.CreateTimeBeginTime) && !string.IsNullOrEmpty(request.CreateTimeEndTime))
                {
                    whereSql = whereSql + " AND CONVERT(NVARCHAR(50),ABR.CreateTime,120)  BETWEEN @CreateTimeBeginTime AND @CreateTimeEndTime";//创建时间
                }

                if (!string.IsNullOrEmpty(request.UpdateTimeBeginTime) && !string.IsNullOrEmpty(request.UpdateTimeEndTime))
                {
                    whereSql = whereSql + " AND CONVERT(NVARCHAR(50),ABR.UpdateTime,120)  BETWEEN @UpdateTimeBeginTime AND @UpdateTimeEndTime";//最后修改时间
                }
                // WorkBillCode is wrapped in % wildcards for the LIKE match. Every value is
                // supplied even when its clause was not added; the SQL simply does not reference
                // the unused ones.
                var parameters = new
                {
                    WorkBillCode = "%" + request.WorkBillCode + "%",
                    ProcessIds = request.ProcessIds,
                    PtypeIds = request.PtypeIds,
                    AuditID = request.AuditID,
                    AuditState = request.AuditState,
                    PricingWay = request.PricingWay,
                    ProduceUserID = request.ProduceUserID,
                    TaskState = request.TaskState,
                    CreateUserID = request.CreateUserID,
                    UpdateUserID = request.UpdateUserID,
                    ReportWorkBeginBeginTime = request.ReportWorkBeginBeginTime,
                    ReportWorkBeginEndTime = request.ReportWorkBeginEndTime,
                    ReportWorkEndBeginTime = request.ReportWorkEndBeginTime,
                    ReportWorkEndEndTime = request.ReportWorkEndEndTime,
                    AuditTimeBeginTime = request.AuditTimeBeginTime,
                    AuditTimeEndTime = request.AuditTimeEndTime,
                    CreateTimeBeginTime = request.CreateTimeBeginTime,
                    CreateTimeEndTime = request.CreateTimeEndTime,
                    UpdateTimeBeginTime = request.UpdateTimeBeginTime,
                    UpdateTimeEndTime = request.UpdateTimeEndTime
                };
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(request.ZTDBName))
                {
                    // Filtered rows are numbered by SysID descending into #WebReportTab, so the
                    // count and the page come from the same filtered set. The page holds RowIndex
                    // (Page-1)*PageSize+1 to Page*PageSize, so Page 2 with PageSize 20 gives rows
                    // 21 to 40. whereSql does not filter the four user-defined queries, which
                    // return all configs and all stored values.
                    strSql = string.Format(@"SELECT ROW_NUMBER() OVER(ORDER BY ABR.SysID DESC) AS RowIndex,ABR.BillID,ABR.TaskBillID,(ABR.GoodUnitQty + ABR.DefectsUnitQty) AS ReportQty,ABR.WagePricingWay,ABR.WagesPrice,ABR.WagesTotal,ABR.GoodUnitQty,ABR.DefectsUnitQty,
                                        unit.UnitName,unit.UnitID,product.UserName AS ProductName,product.LoginID AS  ProductId,CONVERT(NVARCHAR(16),ABR.ReportWorkBeginTime,120) as ReportWorkBeginTime ,CONVERT(NVARCHAR(16),ABR.ReportWorkEndTime,120) as ReportWorkEndTime ,
                                        ABR.WorkHour,ABR.WorkMinute,ABR.BillAudit,CONVERT(NVARCHAR(50),ABR.AuditTime,120) as AuditTime ,auditUser.UserName AS AuditUserName,CreateUser.UserName AS CreateUserName,
                                        CONVERT(NVARCHAR(50),ABR.CreateTime,120) as CreateTime ,UpdateUser.UserName AS UpdateUserName,CONVERT(NVARCHAR(50),ABR.UpdateTime,120) as UpdateTime ,Process.ProcessName,Task.BillState,WOI.BillCode AS WorkBillCode,p.PTypeName,p.Standard,p.Type,p.Area,p.PTypeCode,process.ProcessID
                                         INTO #WebReportTab  FROM Aps_Bill_ReportWorkBillData ABR
                                        LEFT JOIN Aps_Bas_Unit unit ON unit.UnitID =  ABR.PTypeUnitID
                                        LEFT JOIN dbo.Aps_Sys_User product ON product.LoginID = ABR.ProductionUserID
                                        LEFT JOIN Aps_Sys_User auditUser ON auditUser.LoginID = ABR.AuditLoginID
                                        LEFT JOIN Aps_Sys_User CreateUser ON CreateUser.LoginID = ABR.CreateLoginID
                                        LEFT JOIN dbo.Aps_Sys_User UpdateUser ON UpdateUser.LoginID = ABR.UpdateLoginID
                                        INNER JOIN dbo.Aps_Bas_Process Process ON Process.ProcessID = ABR.TaskProcessID
                                        INNER JOIN Aps_Bill_TaskIndex Task ON Task.BillID = ABR.TaskBillID AND Task.Deleted='0'
                                        INNER JOIN Aps_Bill_WorkOrderIndex WOI ON WOI.BillID = ABR.WorkOrderBillID
                                        LEFT JOIN dbo.Aps_Bas_PType p ON p.PTypeID = ABR.ProductPTypeID
                                        WHERE 1=1 AND ABR.Deleted ='0'  " + whereSql + @"
                                        SELECT COUNT(*) total FROM #WebReportTab;
                                        SELECT * FROM #WebReportTab  WHERE RowIndex BETWEEN " + ((request.Page - 1) * request.PageSize + 1) + " AND " + (request.Page * request.PageSize) + " " + dataGirdSql + @";
--报工自定义
                                        SELECT ASUDC.UserDefinedID,UserDefinedName,UserDefinedType FROM Aps_Sys_UserDefinedConfig_ReportWork  ASUDC 
                                        SELECT ABR.BillID,ASUDC.UserDefinedID,ASUDC.UserDefinedName,ASUDC.UserDefinedType,ABR.UserDefinedValue FROM Aps_Bill_ReportWorkBillUserDefinedData ABR INNER JOIN Aps_Sys_UserDefinedConfig_ReportWork ASUDC ON ASUDC.UserDefinedID = ABR.UserDefinedID;

--工序自定义
                                        SELECT ASUDC.UserDefinedID,UserDefinedName,UserDefinedType FROM Aps_Sys_UserDefinedConfig_Process  ASUDC 
                                        SELECT ABPUD.ProcessID,ASUDC.UserDefinedID,ASUDC.UserDefinedName,ASUDC.UserDefinedType,ABPUD.UserDefinedValue FROM Aps_Bas_ProcessUserDefinedData ABPUD INNER JOIN Aps_Sys_UserDefinedConfig_Process ASUDC ON ASUDC.UserDefinedID = ABPUD.UserDefinedID 
                                        DROP TABLE #WebReportTab");
                    // The batch returns, in order: the total count, the page rows, report field
                    // configs, report field values keyed by BillID, process field configs, and
                    // process field values keyed by ProcessID.
                    DSReport = db.ExecuteProcedureEx(strSql, parameters, null, null, CommandType.Text, true);

                    DataTable dttableUserDefinedColum = new DataTable();
                    DataTable dttableProUserDefinedValue = new DataTable();
                    // Once any result set comes back, indexes 0 to 5 are read by position, so the
                    // SQL above must keep that statement order.
                    if (DSReport.Length > 0)
                    {
                        // total is the single cell of the COUNT(*) result, taken as text.
                        total = DSReport[0].Rows[0][0].ToString();
                        dttable = DSReport[1];//详情
                        dttableUc = DSReport[2];//报工自定义                                                      
                        dttableProcessUc = DSReport[3];   //行自定义  
                        dttableUserDefinedColum = DSReport[4];
                        dttableProUserDefinedValue = DSReport[5];
                    }
                    ///报工自定义   按行 格式转换
                    int count = dttable.Columns.Count;
                    // Each report field config becomes a new string column named after
                    // UserDefinedName. A name that already exists, whether from a duplicate config
                    // or a built-in column, adds nothing, and values for it then go into the
                    // existing column.
                    for (int i = 0; i < dttableUc.Rows.Count; i++)
                    {
                        string ProcessUserDefinedName = dttableUc.Rows[i]["UserDefinedName"].ToString();
                        DataColumn addColumn = new DataColumn(ProcessUserDefinedName);
                        if (!dttable.Columns.Contains(ProcessUserDefinedName))
                        {
                            dttable.Columns.Add(addColumn);
                        }
                        count = count + 1;
                    }
                    //开始赋值
                    for (int i = 0; i < dttable.Rows.Count; i++)
                    {
                        // For every page row, all report field values are scanned, and any value
                        // whose BillID matches the row's BillID is copied into the column of the
                        // same name. Values with no matching column are skipped, and when two
                        // values share a name and BillID, the later one wins.
                        for (int j = 0; j < dttableProcessUc.Rows.Count; j++)
                        {
                            string ProcessUserDefinedName = dttableProcessUc.Rows[j]["UserDefinedName"].ToString();//获取自定义列名
                            string ProcessBillID = dttableProcessUc.Rows[j]["BillID"].ToString();//获取自定义列对应的单据ID
                            if (dttable.Columns.Contains(ProcessUserDefinedName) && ProcessBillID == dttable.Rows[i]["BillID"].ToString())
                            {
                                string ProcessUserDefinedValue = dttableProcessUc.Rows[j]["UserDefinedValue"].ToString();//行自定义值
                                dttable.Rows[i][ProcessUserDefinedName] = ProcessUserDefinedValue;
                            }
                        }
                    }
                    count = dttable.Columns.Count;
                    // Process field configs are added the same way, after the report fields, so a
                    // process field with the same name as a report field shares that column.
                    for (int i = 0; i < dttableUserDefinedColum.Rows.Count; i++)
                    {
                        string ProcessUserDefinedName = dttableUserDefinedColum.Rows[i]["UserDefinedName"].ToString();
                        DataColumn addColumn = new DataColumn(ProcessUserDefinedName);
                        if (!dttable.Columns.Contains(ProcessUserDefinedName))
                        {
                            dttable.Columns.Add(addColumn);
                        }
                        count = count + 1;
                    }
                    //开始赋值
                    for (int i = 0; i < dttable.Rows.Count; i++)
                    {
                        // Process values match on ProcessID rather than BillID, so every report
                        // row on the same process gets the same process field values. These
                        // overwrite any report value written above to a shared column.
                        for (int j = 0; j < dttableProUserDefinedValue.Rows.Count; j++)
                        {
                            string ProcessUserDefinedName = dttableProUserDefinedValue.Rows[j]["UserDefinedName"].ToString();//获取自定义列名
                            string ProcessBillID = dttableProUserDefinedValue.Rows[j]["ProcessID"].ToString();//获取自定义列对应的工序ID
                            if (dttable.Columns.Contains(ProcessUserDefinedName) && ProcessBillID == dttable.Rows[i]["ProcessID"].ToString())
                            {
                                string ProcessUserDefinedValue = dttableProUserDefinedValue.Rows[j]["UserDefinedValue"].ToString();//工序自定义值
                                dttable.Rows[i][ProcessUserDefinedName] = ProcessUserDefinedValue;
                            }
                        }
                    }

                    // dataUc carries the report field configs and dataProcessUc the process field
                    // configs, so the caller can tell which extra columns belong to which kind.
                    return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.SUCCESS, "", "", new { total = total, data = dttable, dataUc = dttableUc, dataProcessUc = dttableUserDefinedColum });

                }
            }
            catch (Exception ex)
            {
                // The error result mirrors the success shape with a zero total and empty tables,
                // but it has no dataProcessUc member.
                string total = "0";//总数量
                DataTable dttable = new DataTable(); //详情
                DataTable dttableUc = new DataTable(); //报工自定义
                Logger.Error(ex.ToString());
                return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR, "", "", new { total = total, data = dttable, dataUc = dttableUc });

            }
        }
    }
}
