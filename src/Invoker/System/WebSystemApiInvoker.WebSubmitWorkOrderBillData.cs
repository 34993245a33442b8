/*
 * Saves a work order, new or edited, from the JSON request in `Param`, using one database context
 * and one transaction. On an edit it first rejects orders that are deleted or already have a
 * finished-goods receipt, and refuses to drop processes that have work reports. It then flags the
 * old header, tasks and report rows as deleted and removes the old body rows. Next it inserts the
 * new header, process rows with their assigned producers, header user-defined values and BOM
 * material rows, and runs `PR_Aps_TaskBillSubmit`. On an edit it then copies report data and task
 * state from the old order onto the new one, and finally rebinds producers from process rows to
 * tasks. After the commit it reads back the bill code and writes an operation log entry through
 * `SystemApiInvoker.SubmitLog`.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Input.Bill.Web;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;


namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        #region 工单数据保存
        /// <summary>
        /// Returns an ExecuteResult with SUCCESS and empty texts when everything commits, or ERROR
        /// with a Chinese message. Validation failures and inner exceptions give fixed texts, while
        /// failures outside the transaction block carry the exception message. The request is
        /// deserialized before the outer try, so a malformed `Param` is not turned into an
        /// ExecuteResult here.
        /// </summary>
        public ExecuteResult WebSubmitWorkOrderBillData()
        {
            //需要在事物中处理的数据，务必使用同一个dbcontext进行处理
            var req = JsonConvert.DeserializeObject<WebSubmitWorkOrderBillDataReqModel>(Param.ToString());
            // This outer try covers the bill code lookup and the creation of the database context,
            // which both run before the inner try and its rollback handling.
            try
            {
                // On an edit this ends up as the code the client sent; on a new bill it is a
                // freshly issued formal code. It is only used when `billheaddata.billcode` is
                // empty.
                string billCode = string.Empty;//单据编码
                // The edit flag is compared with the string "1". Any other value, including null
                // or "0", takes the new-bill path throughout the method.
                if (req.billheaddata.editbill == "1")
                {
                    billCode = req.billheaddata.billcode;
                }
                else
                {
                    // The code is fetched using `req.DBName`, while every other statement uses the
                    // context opened on `req.ZTDBName`, so this call is not part of the
                    // transaction below.
                    billCode = Utils.GetFormalBillCode(req.DBName, "WorkOrder");
                }

                // Despite its name, this variable later holds the text of the header INSERT
                // statement, not an identifier.
                var editID = string.Empty;
                // The `using` block ties the context's lifetime to this save; every return inside
                // it, including the early error returns, disposes the context.
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(req.ZTDBName))
                {
                    try
                    {
                        // Writes pass this transaction explicitly. The reads further down
                        // (QueryDataTable, ExecuteScalar) are called without it.
                        var transaction = dbContext.BeginTransaction();

                        if (req.billheaddata.editbill == "1")
                        {
                            // The bit columns are cast to VARCHAR(1) so that they can be compared
                            // as the strings "1" below, rather than as booleans.
                            var dtWorkOrder = dbContext.QueryDataTable(@"select  CAST(Deleted as VARCHAR(1)) as Deleted,CAST(ErpGenerateStatus as VARCHAR(1)) ErpGenerateStatus from Aps_Bill_WorkOrderIndex where BillID=@billid", new { billid = req.billheaddata.editbillid });
                            // If the old header row is missing entirely, both checks are skipped
                            // and the edit continues.
                            if (dtWorkOrder.Rows.Count > 0)
                            {
                                if (dtWorkOrder.Rows[0]["Deleted"].ToString() == "1")
                                {
                                    // This return happens before any statement has been executed
                                    // on the transaction, so nothing has been written yet.
                                    return new ExecuteResult(ResCodeEnum.ERROR, "工单已不存在", "", "");
                                }
                                else if (dtWorkOrder.Rows[0]["ErpGenerateStatus"].ToString() == "1")
                                {
                                    // ErpGenerateStatus "1" blocks the edit even when Deleted is
                                    // "0"; the deleted check wins when both are set.
                                    return new ExecuteResult(ResCodeEnum.ERROR, "工单已有完工入库记录，不可以修改工单用料", "", "");
                                }
                            }
                            // The reported-process check only runs when at least one body row
                            // carries an `editdetailid`, meaning the client is editing existing
                            // processes rather than sending a completely new set.
                            if (req.billbodydata.Count(obj => !string.IsNullOrEmpty(obj.editdetailid)) > 0)
                            {
                                // DISTINCT collapses multiple reports on the same task and process
                                // into one pair, so each pair is checked once.
                                var dtWorkOrderTask = dbContext.QueryDataTable(@"SELECT DISTINCT TaskBillID,TaskProcessID FROM Aps_Bill_ReportWorkBillData WHERE deleted='0' AND WorkOrderBillID =@BillID", new { BillID = req.billheaddata.editbillid });
                                if (dtWorkOrderTask.Rows.Count > 0)
                                {
                                    for (var i = 0; i < dtWorkOrderTask.Rows.Count; i++)
                                    {
                                        // The DataRow indexer matches column names
                                        // case-insensitively, so "taskbillid" finds the TaskBillID
                                        // column. For example, if task T1 / process P1 has a
                                        // report but no body row has edittaskbillid T1 and
                                        // taskprocessid P1, the save is refused.
                                        if (!req.billbodydata.Exists(p => p.edittaskbillid == dtWorkOrderTask.Rows[i]["taskbillid"].ToString() && p.taskprocessid == dtWorkOrderTask.Rows[i]["taskprocessid"].ToString()))
                                        {
                                            return new ExecuteResult(ResCodeEnum.ERROR, "提交编辑工单工序失败，已报工的工序不能移除", "", "");
                                        }
                                    }
                                }
                            }

                            // The old header, tasks and report rows are only flagged Deleted. This
                            // lets the header INSERT read the old CreateTime, and the copy step
                            // after the procedure still find the old reports by `WorkOrderBillID`.
                            // Producers, process body rows and user-defined rows are removed
                            // outright, and BOM materials are left for the per-row handling
                            // further down.
                            string exeSql = @"UPDATE Aps_Bill_WorkOrderIndex SET Deleted='1',DeleteTime=GETDATE(),DeleteLoginID=@loginid WHERE BillID=@BillID
                                                 DELETE Aps_Bill_TaskProducer WHERE BillID IN (SELECT BillID FROM Aps_Bill_TaskIndex WHERE WorkOrderBillID = @BillID)
                                                              UPDATE Aps_Bill_TaskIndex SET Deleted = '1',DeleteTime=GETDATE(),DeleteLoginID=@loginid WHERE WorkOrderBillID = @BillID
                                                              UPDATE Aps_Bill_ReportWorkBillData SET Deleted = '1',DeleteTime=GETDATE(),DeleteLoginID=@loginid WHERE WorkOrderBillID = @BillID
                                                              DELETE Aps_Bill_WorkOrderProcessBody WHERE BillID = @BillID
                                                              DELETE Aps_Bill_WorkOrderUserDefinedData WHERE BillID = @BillID
                                                              ";
                            // Every deletion uses `editbillid`, the old order, with `req.LoginID`
                            // recorded as the deleting user.
                            dbContext.Execute(exeSql, new { BillID = req.billheaddata.editbillid, loginid = req.LoginID }, transaction);
                        }


                        // BillPriority and BillState are inserted as 0. On an edit, the final
                        // statement of the copy step overwrites them with the old order's values.
                        // CreateTime is copied from the old header when EditBillID is non-empty,
                        // otherwise it is the current time.
                        editID = @"INSERT INTO dbo.Aps_Bill_WorkOrderIndex
                                                            (
                                                                BillID,EditBill,EditBillID,BillSource,SourceBillType,SourceBillID,SourceDetailID,BillCode,BillDate,ProductPTypeID,GoodsNumber,ProduceDate,ValidDate,
                                                                ErpItemID,PlanBaseQty,PlanBeginTime,PlanEndTime,
                                                                BillPriority,BillState,TaskQty,ProcessQty,CreateLoginID,CreateTime,Deleted,Explain,Comment
                                                            )
                                                            VALUES
                                                            (   @BillID,        -- BillID - varchar(50)
                                                                @EditBill,
                                                                @EditBillID,
                                                                @BillSource,
                                                                @SourceBillType,
                                                                @SourceBillID,
                                                                @SourceDetailID,
                                                                @BillCode,        -- BillCode - varchar(50)
                                                                @BillDate,        -- BillDate - varchar(50)
                                                                @ProductPTypeID,        -- ProductPTypeID - varchar(50)
                                                                @GoodsNumber,        -- GoodsNumber - varchar(100)
                                                                @ProduceDate,        -- ProduceDate - varchar(50)
                                                                @ValidDate,        -- ValidDate - varchar(50)
                                                                @ErpItemID,
                                                                @PlanBaseQty,      -- PlanBaseQty - numeric(22, 8)
                                                                @PlanBeginTime, -- PlanBeginTime - datetime
                                                                @PlanEndTime, -- PlanEndTime - datetime
                                                                0,         -- BillPriority - int
                                                                0,         -- BillState - int
                                                                @TaskQty,         -- TaskQty - int
                                                                @ProcessQty,         -- ProcessQty - int
                                                                @CreateLoginID,        -- CreateLoginID - varchar(50)
                                                                case when isnull(@EditBillID,'')='' then  GETDATE() else (select CreateTime from  Aps_Bill_WorkOrderIndex where BillID=@EditBillID) end , -- CreateTime - datetime
                                                                0,      -- Deleted - bit
                                                                N'',       -- Explain - nvarchar(1000)
                                                                @Comment       -- Comment - nvarchar(1000)
                                                            )";

                        // For example, on a new bill where the client sent an empty billcode,
                        // BillCode becomes the code from GetFormalBillCode. On an edit, billCode
                        // already equals the client's code, so both branches give the same value.
                        // TaskQty and ProcessQty are both the number of body rows.
                        dbContext.Execute(editID, new
                        {
                            BillID = req.billheaddata.billid,//单据ID
                            EditBill = req.billheaddata.editbill,//是否编辑单
                            EditBillID = req.billheaddata.editbillid,//编辑时，源单据ID
                            BillCode = string.IsNullOrEmpty(req.billheaddata.billcode) ? billCode : req.billheaddata.billcode,//单据编号
                            BillSource = req.billheaddata.billsource, //0创建手工创建,3任务分配计划批量生成,4爬虫数据批量生成 
                            SourceBillType = req.billheaddata.sourcebilltype,//根据billsource有不同的值 
                            SourceBillID = string.IsNullOrEmpty(req.billheaddata.sourcebillid) ? "0" : req.billheaddata.sourcebillid, //来源计划id 
                            SourceDetailID = string.IsNullOrEmpty(req.billheaddata.sourcedetailid) ? "0" : req.billheaddata.sourcedetailid, //来源计划明细id
                            BillDate = req.billheaddata.billdate,//单据日期
                            ProductPTypeID = req.billheaddata.productptypeid,//加工物品PTYPEID（一级BOM父节点）
                            GoodsNumber = req.billheaddata.goodsnumber, //批次号
                            ProduceDate = req.billheaddata.producedate,//生产日期
                            ValidDate = req.billheaddata.validdate,//有效日期 
                            ErpItemID = req.billheaddata.erpitemid, //ERP编码 
                            PlanBaseQty = req.billheaddata.planbaseqty, //计划生产数量 
                            PlanBeginTime = req.billheaddata.planbegintime,//计划开始时间 
                            PlanEndTime = req.billheaddata.planendtime,//计划截止时间 
                            TaskQty = req.billbodydata.Count,//任务数 
                            ProcessQty = req.billbodydata.Count, //工序数 
                            CreateLoginID = req.billheaddata.createloginid,//创建人 
                            Comment = req.billheaddata.comment //备注
                        }, transaction);

                        //插入表体
                        var sqlProcessBodyAllSql = new StringBuilder();
                        // Each process row becomes one INSERT, followed by one INSERT per assigned
                        // user. All of them are concatenated into a single batch executed once
                        // after the loop.
                        for (int i = 0; i < req.billbodydata.Count; i++)
                        {
                            var sqlKeys = new StringBuilder();
                            var sqlValues = new StringBuilder();
                            // The first 18 characters of a GUID string cover the 8-4-4 hex groups
                            // with their hyphens. The same value is used as the producer rows'
                            // BillID, which is how producers are linked to this process row until
                            // they are rebound to tasks later.
                            var detailIDguid = Guid.NewGuid().ToString().Substring(0, 18);

                            // Each column name goes into `sqlKeys` and its value into `sqlValues`
                            // in the same order, so the two lists line up position by position in
                            // the final INSERT.
                            sqlKeys.Append("DetailID,"); sqlValues.Append("'" + detailIDguid + "',");
                            // Text values are embedded directly as quoted literals after passing
                            // through SqlText, which doubles single quotes.
                            sqlKeys.Append("BillID,"); sqlValues.Append("'" + SqlText(req.billbodydata[i].billid) + "',");
                            sqlKeys.Append("TaskSource,"); sqlValues.Append("'0',");
                            // Only the last row in list order gets LastProcess 1. The header
                            // quantity update in the edit step reads the task attached to that
                            // row. With three rows, index 2 gets 1 and indexes 0 and 1 get 0.
                            sqlKeys.Append("LastProcess,"); sqlValues.Append(((req.billbodydata.Count - 1) == i) ? "1," : "0,");
                            sqlKeys.Append("SortNum,"); sqlValues.Append("'" + SqlText(req.billbodydata[i].sortnum) + "',");
                            sqlKeys.Append("ProcessType,"); sqlValues.Append("'" + SqlText(req.billbodydata[i].processtype) + "',");
                            sqlKeys.Append("TaskProcessID,"); sqlValues.Append("'" + SqlText(req.billbodydata[i].taskprocessid) + "',");
                            sqlKeys.Append("ReportWorkQtyRatio,"); sqlValues.Append("'" + SqlText(req.billbodydata[i].reportworkqtyratio) + "',");
                            // An empty value is written as an unquoted 0. A non-empty value is
                            // sent as a quoted string, leaving the numeric conversion to the
                            // database.
                            sqlKeys.Append("ProductionCycle,"); if (string.IsNullOrEmpty(req.billbodydata[i].productioncycle)) { sqlValues.Append(0 + ","); } else { sqlValues.Append("'" + SqlText(req.billbodydata[i].productioncycle) + "',"); }//产能
                            sqlKeys.Append("PlanManHour,"); if (string.IsNullOrEmpty(req.billbodydata[i].planmanhour)) { sqlValues.Append(0 + ","); } else { sqlValues.Append("'" + SqlText(req.billbodydata[i].planmanhour) + "',"); }//计划人工时
                            sqlKeys.Append("PlanBaseQty,"); if (string.IsNullOrEmpty(req.billbodydata[i].planbaseqty)) { sqlValues.Append(0 + ","); } else { sqlValues.Append("'" + SqlText(req.billbodydata[i].planbaseqty) + "',"); }//计划数量
                            // The optional columns are left out of the INSERT entirely when empty,
                            // so they receive whatever the table provides for missing columns
                            // rather than an empty string.
                            if (!string.IsNullOrEmpty(req.billbodydata[i].planbegintime)) { sqlKeys.Append("planbegintime,"); sqlValues.Append("'" + SqlText(req.billbodydata[i].planbegintime) + "',"); }//计划开始时间
                            if (!string.IsNullOrEmpty(req.billbodydata[i].planendtime)) { sqlKeys.Append("planendtime,"); sqlValues.Append("'" + SqlText(req.billbodydata[i].planendtime) + "',"); }//计划完工时间
                            // EditDetailID and EditTaskBillID link a new process row to its
                            // counterpart on the old order. The copy step matches new tasks to old
                            // ones through EditTaskBillID.
                            if (!string.IsNullOrEmpty(req.billbodydata[i].editdetailid)) { sqlKeys.Append("EditDetailID,"); sqlValues.Append("'" + SqlText(req.billbodydata[i].editdetailid) + "',"); }//编辑工单的工序的EditDetailID增加此字段
                            if (!string.IsNullOrEmpty(req.billbodydata[i].edittaskbillid)) { sqlKeys.Append("EditTaskBillID,"); sqlValues.Append("'" + SqlText(req.billbodydata[i].edittaskbillid) + "',"); }//编辑工单待处理任务单的EditTaskBillID增加此字段
                            // Style 120 renders the current server time as 'yyyy-mm-dd hh:mi:ss'.
                            // VARCHAR(20) is long enough for those 19 characters.
                            sqlKeys.Append("CreateTime,"); sqlValues.Append("CONVERT(VARCHAR(20),GETDATE(),120),");
                            sqlKeys.Append("Comment,"); sqlValues.Append("'" + SqlText(req.billbodydata[i].comment) + "',");

                            sqlProcessBodyAllSql.Append("insert into Aps_Bill_WorkOrderProcessBody(");
                            // Each field appended a trailing comma, so the last character is cut.
                            // For example, "DetailID,BillID," becomes "DetailID,BillID".
                            sqlProcessBodyAllSql.Append(sqlKeys.ToString().Remove(sqlKeys.Length - 1));
                            sqlProcessBodyAllSql.Append(")");
                            sqlProcessBodyAllSql.Append(" values (");
                            sqlProcessBodyAllSql.Append(sqlValues.ToString().Remove(sqlValues.Length - 1));
                            sqlProcessBodyAllSql.Append(") ;");
                            // A null or empty user list adds no producer rows. Each listed user
                            // adds one row keyed by this row's `detailIDguid`.
                            if (req.billbodydata[i].allocateduserlist != null && req.billbodydata[i].allocateduserlist.Count > 0)
                            {
                                string sqlPersonnel = string.Empty;
                                foreach (var item in req.billbodydata[i].allocateduserlist)
                                {
                                    // CreateTime here uses GETDATE() directly, and Comment is
                                    // always an empty string.
                                    sqlPersonnel = sqlPersonnel + "insert into Aps_Bill_TaskProducer(BillID,LoginID,CreateTime,Comment) values ('" + detailIDguid + "','" + SqlText(item.loginid) + "',GETDATE(),'');\n";
                                }
                                sqlProcessBodyAllSql.Append(sqlPersonnel);
                            }
                        }
                        // The batch is sent only when there was at least one body row, since
                        // otherwise the builder is empty. A null `billbodydata` would already have
                        // thrown at the header insert and gone to the catch.
                        if (req.billbodydata.Count > 0)
                        {
                            dbContext.Execute(sqlProcessBodyAllSql.ToString(), null, transaction);
                        }
                        //插入表头自定义界面
                        StringBuilder sqlHeadUserdefinedAllSql = new StringBuilder();
                        // Each header user-defined value becomes one INSERT with BillID,
                        // UserDefinedID, UserDefinedValue and CreateTime, batched like the body
                        // rows.
                        for (int i = 0; i < req.billheaduserdefineddata.Count; i++)
                        {
                            var sqlKeys = new StringBuilder();
                            var sqlValues = new StringBuilder();
                            sqlKeys.Append("BillID,"); sqlValues.Append("'" + SqlText(req.billheaduserdefineddata[i].billid) + "',");
                            sqlKeys.Append("UserDefinedID,"); sqlValues.Append("'" + SqlText(req.billheaduserdefineddata[i].userdefinedid) + "',");
                            sqlKeys.Append("UserDefinedValue,"); sqlValues.Append("'" + SqlText(req.billheaduserdefineddata[i].userdefinedvalue) + "',");
                            sqlKeys.Append("CreateTime,"); sqlValues.Append("CONVERT(VARCHAR(20),GETDATE(),120),");
                            sqlHeadUserdefinedAllSql.Append("insert into Aps_Bill_WorkOrderUserDefinedData(");
                            sqlHeadUserdefinedAllSql.Append(sqlKeys.ToString().Remove(sqlKeys.Length - 1));
                            sqlHeadUserdefinedAllSql.Append(")");
                            sqlHeadUserdefinedAllSql.Append(" values (");
                            sqlHeadUserdefinedAllSql.Append(sqlValues.ToString().Remove(sqlValues.Length - 1));
                            sqlHeadUserdefinedAllSql.Append(") ;");
                        }
                        // Sent only when there is at least one value; a null list throws and is
                        // handled by the inner catch.
                        if (req.billheaduserdefineddata.Count > 0)
                        {
                            dbContext.Execute(sqlHeadUserdefinedAllSql.ToString(), null, transaction);
                        }
                        //插入BOM物料用料清单
                        StringBuilder sqlItemMaterialsAllSql = new StringBuilder();
                        // Collects DELETE and UPDATE statements for BOM rows on an edit. They are
                        // executed after the INSERTs for new BOM rows.
                        var modelSql = string.Empty;//编辑
                        if (req.billheaddata.editbill == "1")
                        {
                            DataTable dtWOBom = dbContext.QueryDataTable(@"select SysID,BillID,PTypeID,FeedProcessID,PerBaseQty from Aps_Bill_WorkOrderBomMaterials where BillID=@BillID ", new { BillID = req.billheaddata.editbillid });
                            if (dtWOBom.Rows.Count > 0)
                            {
                                foreach (DataRow row in dtWOBom.Rows)
                                {
                                    // An old row is removed when no request row names its SysID in
                                    // `editdetailid`.
                                    if (!req.billbommaterials.Any(row1 => row1.editdetailid == row["SysID"].ToString()))
                                    {
                                        string sqlCheck = "select COUNT(1) from Aps_Bill_WorkOrderBomMaterials where SysID=@SysID  AND (MaterialBaseQty>0 or MaterialBackBaseQty>0);";
                                        // A positive MaterialBaseQty or MaterialBackBaseQty means
                                        // material has been issued or returned against the row,
                                        // and such a row cannot be dropped.
                                        if (dbContext.ExecuteScalar<int>(sqlCheck, new { SysID = row["SysID"].ToString() }) > 0)
                                        {
                                            // This return comes after earlier statements have run
                                            // on the transaction, and it leaves without reaching
                                            // Commit.
                                            return new ExecuteResult(ResCodeEnum.ERROR, "存在物料已领料/退料，无法删除", "", "");
                                        }
                                        // The deletion is only queued here; it runs when
                                        // `modelSql` is executed further down.
                                        modelSql = modelSql + "delete from Aps_Bill_WorkOrderBomMaterials where SysID='" + SqlText(row["SysID"].ToString()) + "';\n";
                                    }
                                }
                            }
                            for (int i = 0; i < req.billbommaterials.Count; i++)
                            {
                                // Request rows without `editdetailid` are new and get an INSERT.
                                // Rows that carry one update the existing BOM row with that SysID,
                                // which also moves it onto the BillID given in the request.
                                if (string.IsNullOrEmpty(req.billbommaterials[i].editdetailid))
                                {
                                    var sqlKeys = new StringBuilder();
                                    var sqlValues = new StringBuilder();
                                    sqlKeys.Append("BillID,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].billid) + "',");
                                    sqlKeys.Append("SortNum,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].sortnum) + "',");
                                    sqlKeys.Append("PTypeID,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].ptypeid) + "',");
                                    sqlKeys.Append("FeedProcessID,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].feedprocessid) + "',");
                                    sqlKeys.Append("PerBaseQty,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].perbaseqty) + "',");
                                    sqlKeys.Append("GoodsNumber,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].goodsnumber) + "',");
                                    sqlKeys.Append("ProduceDate,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].producedate) + "',");
                                    sqlKeys.Append("ValidDate,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].validdate) + "',");
                                    sqlKeys.Append("erpitemid,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].erpitemid) + "',");
                                    sqlKeys.Append("CreateTime,"); sqlValues.Append("CONVERT(VARCHAR(20),GETDATE(),120),");
                                    sqlKeys.Append("Comment,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].comment) + "',");
                                    sqlItemMaterialsAllSql.Append("insert into Aps_Bill_WorkOrderBomMaterials(");
                                    sqlItemMaterialsAllSql.Append(sqlKeys.ToString().Remove(sqlKeys.Length - 1));
                                    sqlItemMaterialsAllSql.Append(")");
                                    sqlItemMaterialsAllSql.Append(" values (");
                                    sqlItemMaterialsAllSql.Append(sqlValues.ToString().Remove(sqlValues.Length - 1));
                                    sqlItemMaterialsAllSql.Append(") ;");
                                }
                                else//编辑
                                {
                                    // Statements in `modelSql` are separated only by newlines, and
                                    // SQL Server accepts that within one batch.
                                    modelSql = modelSql + "update Aps_Bill_WorkOrderBomMaterials set BillID= '" + SqlText(req.billbommaterials[i].billid) + "',SortNum= '" + SqlText(req.billbommaterials[i].sortnum) + "',PTypeID= '" + SqlText(req.billbommaterials[i].ptypeid) + "',FeedProcessID= '" + SqlText(req.billbommaterials[i].feedprocessid) + "',PerBaseQty= '" + SqlText(req.billbommaterials[i].perbaseqty) + "',GoodsNumber= '" + SqlText(req.billbommaterials[i].goodsnumber) + "',ProduceDate= '" + SqlText(req.billbommaterials[i].producedate) + "',ValidDate= '" + SqlText(req.billbommaterials[i].validdate) + "',erpitemid= '" + SqlText(req.billbommaterials[i].erpitemid) + "',Comment= '" + SqlText(req.billbommaterials[i].comment) + "' where SysID='" + SqlText(req.billbommaterials[i].editdetailid) + "'\n";
                                }
                            }
                        }
                        else
                        {
                            // On a new bill every request row is inserted; there are no existing
                            // rows to compare against.
                            for (int i = 0; i < req.billbommaterials.Count; i++)
                            {
                                var sqlKeys = new StringBuilder();
                                var sqlValues = new StringBuilder();
                                sqlKeys.Append("BillID,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].billid) + "',");
                                sqlKeys.Append("SortNum,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].sortnum) + "',");
                                sqlKeys.Append("PTypeID,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].ptypeid) + "',");
                                sqlKeys.Append("FeedProcessID,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].feedprocessid) + "',");
                                // Only in this branch is an empty PerBaseQty replaced by "1", and
                                // the replacement is written back into the request object. A null
                                // value is not replaced and reaches SQL as '' through SqlText.
                                sqlKeys.Append("PerBaseQty,"); req.billbommaterials[i].perbaseqty = req.billbommaterials[i].perbaseqty == "" ? "1" : req.billbommaterials[i].perbaseqty; sqlValues.Append("'" + SqlText(req.billbommaterials[i].perbaseqty) + "',");
                                sqlKeys.Append("GoodsNumber,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].goodsnumber) + "',");
                                sqlKeys.Append("ProduceDate,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].producedate) + "',");
                                sqlKeys.Append("ValidDate,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].validdate) + "',");
                                sqlKeys.Append("erpitemid,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].erpitemid) + "',");
                                sqlKeys.Append("CreateTime,"); sqlValues.Append("CONVERT(VARCHAR(20),GETDATE(),120),");
                                sqlKeys.Append("Comment,"); sqlValues.Append("'" + SqlText(req.billbommaterials[i].comment) + "',");
                                sqlItemMaterialsAllSql.Append("insert into Aps_Bill_WorkOrderBomMaterials(");
                                sqlItemMaterialsAllSql.Append(sqlKeys.ToString().Remove(sqlKeys.Length - 1));
                                sqlItemMaterialsAllSql.Append(")");
                                sqlItemMaterialsAllSql.Append(" values (");
                                sqlItemMaterialsAllSql.Append(sqlValues.ToString().Remove(sqlValues.Length - 1));
                                sqlItemMaterialsAllSql.Append(") ;");
                            }
                        }

                        // The insert batch runs before the delete and update batch, and both run
                        // only when there is something to send.
                        if (req.billbommaterials.Count > 0 || !string.IsNullOrEmpty(modelSql))
                        {
                            if (!string.IsNullOrEmpty(sqlItemMaterialsAllSql.ToString()))
                            {
                                dbContext.Execute(sqlItemMaterialsAllSql.ToString(), null, transaction);
                            }

                            if (req.billheaddata.editbill == "1" && !string.IsNullOrEmpty(modelSql))
                            {
                                dbContext.Execute(modelSql, null, transaction);
                            }
                        }


                        //执行工单提交任务的过程
                        SqlDbParameters Paras = new SqlDbParameters();
                        // The procedure receives the new order's BillID and the requesting login.
                        // It runs inside the same transaction, before the steps that read
                        // Aps_Bill_TaskIndex rows of the new order.
                        Paras.Add("@BillID", req.billheaddata.billid);
                        Paras.Add("@CreateLoginID", req.LoginID);
                        Paras.Add("@exec_returnValue", null, DbType.Int32, ParameterDirection.ReturnValue, null, null, null);
                        Paras.Add("@exec_returnValue", null, DbType.Int32, ParameterDirection.ReturnValue, null, null, null);
                        dbContext.ExecuteNonQueryProcedure("PR_Aps_TaskBillSubmit", Paras, transaction);
                        int returnValue = Paras.Get<int>("exec_returnValue");

                        //将报工记录回归到新工单上
                        if (req.billheaddata.editbill == "1")
                        {
                            // Five statements run in order. First, old report rows are copied onto
                            // the new tasks whose EditTaskBillID equals the old TaskBillID, each
                            // with a new 18-character BillID, with SourceReportWorkBillID set to
                            // the old report. Then defects and user-defined values are copied
                            // through that SourceReportWorkBillID. Next, new tasks take the old
                            // tasks' quantities, states and times. Last, the header is updated, as
                            // explained next.
                            var editoldbillRWBD = @"INSERT INTO dbo.Aps_Bill_ReportWorkBillData
                                                                            (BillID,WorkOrderBillID,TaskBillID,SourceReportWorkBillID,LoginID,BillCode,BillDate,ProductionUserID,ProductPTypeID,ErpItemID,GoodsNumber,
                                                                            ProduceDate,ValidDate,TaskProcessID,PTypeUnitID,GoodUnitQty,GoodBaseQty,DefectsUnitQty,DefectsBaseQty,ReportWorkBeginTime,ReportWorkEndTime,
                                                                            WorkHour,WorkMinute,WagePricingWay,WagesPrice,WagesTotal,BillStatus,CreateLoginID,CreateTime,UpdateLoginID,UpdateTime,BillAudit,AuditLoginID,
                                                                            AuditTime,Deleted,DeleteLoginID,DeleteTime,Explain,Comment)
                                                                            --取原工单的报工数据，迁移成新工单报工
                                                                            SELECT LEFT(CAST(NEWID() AS VARCHAR(50)),18) AS BillID,@billid AS WorkOrderBillID,ABTI.BillID AS TaskBillID,ABRWBD.BillID,
                                                                            ABRWBD.LoginID,ABRWBD.BillCode,ABRWBD.BillDate,ABRWBD.ProductionUserID,ABRWBD.ProductPTypeID,ABRWBD.ErpItemID,ABRWBD.GoodsNumber,
                                                                            ABRWBD.ProduceDate,ABRWBD.ValidDate,ABRWBD.TaskProcessID,ABRWBD.PTypeUnitID,ABRWBD.GoodUnitQty,ABRWBD.GoodBaseQty,ABRWBD.DefectsUnitQty,
                                                                            ABRWBD.DefectsBaseQty,ABRWBD.ReportWorkBeginTime,ABRWBD.ReportWorkEndTime,ABRWBD.WorkHour,ABRWBD.WorkMinute,ABRWBD.WagePricingWay,
                                                                            ABRWBD.WagesPrice,ABRWBD.WagesTotal,ABRWBD.BillStatus,ABRWBD.CreateLoginID,ABRWBD.CreateTime,ABRWBD.UpdateLoginID,ABRWBD.UpdateTime,
                                                                            ABRWBD.BillAudit,ABRWBD.AuditLoginID,ABRWBD.AuditTime,0 AS Deleted,'' AS DeleteLoginID,'',ABRWBD.Explain,ABRWBD.Comment
                                                                            FROM Aps_Bill_ReportWorkBillData ABRWBD
                                                                            --新工单的任务
                                                                            INNER JOIN Aps_Bill_TaskIndex ABTI ON ABTI.WorkOrderBillID=@billid AND ABTI.EditTaskBillID<>''
                                                                            WHERE 1=1
                                                                            --原工单ID条件
                                                                            AND ABRWBD.WorkOrderBillID=@editbillid
                                                                            --新工单任务的编辑原工单任务ID条件
                                                                            AND ABTI.EditTaskBillID=ABRWBD.TaskBillID;
                                                                            
                                                                            INSERT INTO dbo.Aps_Bill_ReportWorkBillDefects
                                                                            (BillID,ProductionUserID,TaskProcessID,PTypeUnitID,DefectsID,DefectsUnitQty,DefectsBaseQty,CreateTime,UpdateTime,IsStop,Comment)
                                                                            SELECT ABRWBD.BillID,RWBD.ProductionUserID,RWBD.TaskProcessID,RWBD.PTypeUnitID,RWBD.DefectsID,
                                                                            RWBD.DefectsUnitQty,RWBD.DefectsBaseQty,RWBD.CreateTime,RWBD.UpdateTime,RWBD.IsStop,RWBD.Comment
                                                                            FROM Aps_Bill_ReportWorkBillData ABRWBD
                                                                            INNER JOIN Aps_Bill_ReportWorkBillDefects RWBD ON RWBD.BillID = ABRWBD.SourceReportWorkBillID
                                                                            WHERE 1=1
                                                                            --新工单ID条件
                                                                            AND ABRWBD.WorkOrderBillID=@billid
                                                                            --原报工单据ID不为空条件
                                                                            AND ABRWBD.SourceReportWorkBillID<>'';

                                                                            INSERT INTO dbo.Aps_Bill_ReportWorkBillUserDefinedData
                                                                            (BillID,UserDefinedID,UserDefinedValue,CreateTime,UpdateTime,Comment)
                                                                            SELECT ABRWBD.BillID,ABRWBUDD.UserDefinedID,ABRWBUDD.UserDefinedValue,ABRWBUDD.CreateTime,ABRWBUDD.UpdateTime,ABRWBUDD.Comment
                                                                            FROM Aps_Bill_ReportWorkBillData ABRWBD
                                                                            INNER JOIN Aps_Bill_ReportWorkBillUserDefinedData ABRWBUDD ON ABRWBUDD.BillID = ABRWBD.SourceReportWorkBillID
                                                                            WHERE 1=1
                                                                            --新工单ID条件
                                                                            AND ABRWBD.WorkOrderBillID=@billid
                                                                            --原报工单据ID不为空条件
                                                                            AND ABRWBD.SourceReportWorkBillID<>'';
                                                                            
                                                                            --取原来任务单的报工数量 状态 
                                                                            UPDATE ABT SET CreateLoginID=NABT.CreateLoginID,CreateTime=NABT.CreateTime,
                                                                            GoodBaseQty=NABT.GoodBaseQty,DefectsBaseQty=NABT.DefectsBaseQty,Complete=NABT.Complete,CompleteBaseQty=NABT.CompleteBaseQty,
                                                                            BillPriority=NABT.BillPriority,BillDistributedState=NABT.BillDistributedState,BillState=NABT.BillState,BillStatus=NABT.BillStatus,
                                                                            UpdateLoginID=@loginid,UpdateTime=GETDATE(),ABT.RealityBeginTime=NABT.RealityBeginTime,ABT.RealityEndTime=NABT.RealityEndTime
                                                                            FROM 
                                                                            Aps_Bill_TaskIndex ABT,Aps_Bill_TaskIndex NABT
                                                                            WHERE NABT.WorkOrderBillID=@editbillid AND abt.EditTaskBillID=NABT.BillID

                                                                            --编辑后 重新获取一下最后一道工序的报工数量赋值到工单表头
                                                                            UPDATE dbo.Aps_Bill_WorkOrderIndex SET 
	                                                                        GoodBaseQty=ISNULL((SELECT ABT.GoodBaseQty FROM dbo.Aps_Bill_TaskIndex ABT
				                                                                                    INNER JOIN Aps_Bill_WorkOrderProcessBody ABW ON ABT.WorkOrderDetailID=ABW.DetailID
				                                                                                    WHERE ABT.WorkOrderBillID=@billid AND ABW.LastProcess='1'),0),
                                                                            CompleteBaseQty=(SELECT CASE WHEN (SELECT ConfigValue FROM dbo.Aps_Sys_ConfigData WHERE ConfigKey='WorkOrderProcessScheduleIncludeDefects')='true' THEN ISNULL(SUM(ABT.GoodBaseQty),0)+ISNULL(SUM(ABT.DefectsBaseQty),0) ELSE ISNULL(SUM(ABT.GoodBaseQty),0) END FROM dbo.Aps_Bill_TaskIndex ABT
						                                                                               INNER JOIN Aps_Bill_WorkOrderProcessBody ABW ON ABT.WorkOrderDetailID=ABW.DetailID
						                                                                               WHERE ABT.WorkOrderBillID=@billid AND ABW.LastProcess='1'),
	                                                                        DefectsBaseQty=ISNULL((SELECT ABT.DefectsBaseQty FROM dbo.Aps_Bill_TaskIndex ABT
					                                                                                INNER JOIN Aps_Bill_WorkOrderProcessBody ABW ON ABT.WorkOrderDetailID=ABW.DetailID
					                                                                                WHERE ABT.WorkOrderBillID=@billid AND ABW.LastProcess='1'),0),
                                                                            UpdateLoginID=@loginid,UpdateTime=GETDATE(),
                                                                            BillState=(SELECT BillState FROM Aps_Bill_WorkOrderIndex WHERE BillID=@editbillid),
                                                                            BillPriority=(SELECT BillPriority FROM Aps_Bill_WorkOrderIndex WHERE BillID=@editbillid),
                                                                            BillStateBeforeCancel=(SELECT BillStateBeforeCancel FROM Aps_Bill_WorkOrderIndex WHERE BillID=@editbillid)
	                                                                        WHERE BillID=@billid  AND Deleted='0'
                                                                            ";
                            // The final statement sets the header quantities from the new task on
                            // the LastProcess row. For example, with Good 90 and Defects 10,
                            // CompleteBaseQty is 100 when config
                            // WorkOrderProcessScheduleIncludeDefects is 'true', and 90 otherwise.
                            // BillState, BillPriority and BillStateBeforeCancel come from the old
                            // header.
                            dbContext.Execute(editoldbillRWBD, new { billid = req.billheaddata.billid, editbillid = req.billheaddata.editbillid, loginid = req.LoginID }, transaction);
                        }

                        //编辑后如果有已经分配的任务人员，一并带走新单上
                        //步骤：绑定了分配人员明细编码，而新单的明细编码已经不是原来的单编码，这里需要重绑定一下
                        string updatetask = @"update tasku SET tasku.BillID=task.BillID FROM
                                                    Aps_Bill_TaskProducer tasku 
                                                    INNER JOIN Aps_Bill_TaskIndex task ON tasku.BillID=task.WorkOrderDetailID --分配人员绑定了工序明细id，改到任务id
                                                    where tasku.BillID IN (SELECT DetailID from Aps_Bill_WorkOrderProcessBody where BillID=@billid);
                                                    update  task SET task.BillDistributedState=1 
                                                    from  Aps_Bill_TaskIndex task
                                                    where task.Deleted='0' and task.WorkOrderBillID=@billid and (select count(1) from Aps_Bill_TaskProducer where BillID=task.BillID)>0";
                        // Runs for new bills as well as edits. For example, a producer stored
                        // under process DetailID D1 is moved to the task whose WorkOrderDetailID
                        // is D1, and every undeleted task of this order that has at least one
                        // producer then gets BillDistributedState 1.
                        dbContext.Execute(updatetask, new { billid = req.billheaddata.billid }, transaction);
                        //提交事务
                        dbContext.Commit();

                        // Read after the commit, so the log records the code that was actually
                        // saved, which is either the client's code or the generated one.
                        var oldBillCode = dbContext.ExecuteScalar<string>($@"select BillCode from Aps_Bill_WorkOrderIndex where BillID=@BillID", new { BillID = req.billheaddata.billid });
                        //SubmitLog
                        var opType = string.Empty;
                        var opResult = string.Empty;
                        // Operation type 4 marks an edit and 3 a new order; the log message embeds
                        // the bill code.
                        if (req.billheaddata.editbill == "1") { opResult = "工单编号【" + oldBillCode + "】已修改"; opType = "4"; }
                        else { opResult = "新增工单编号【" + oldBillCode + "】成功"; opType = "3"; }

                        // The log entry uses the local time with milliseconds, platform "Server",
                        // module "WorkOrder" and the new BillID as DataID.
                        var sendLogObj = new SubmitLogReqModel { loginid = req.LoginID, OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), Platform = "Server", IP = "", LogType = "0", OperateType = opType, ModuleType = "WorkOrder", DataID = req.billheaddata.billid, DataCode = oldBillCode, Content = opResult, Comment = "" };
                        // Logging runs after the commit using the same context, so it is not part
                        // of the work order transaction.
                        SystemApiInvoker.SubmitLog(dbContext, sendLogObj);
                    }
                    catch (Exception ex)
                    {
                        // A rollback is attempted only when the context reports an active
                        // transaction.
                        if (dbContext.HasBeginTransaction())
                        {
                            dbContext.Rollback();
                        }
                        // The exception text goes only to the server log; the caller receives the
                        // fixed failure message below.
                        Logger.Error("指尖工厂接口：SubmitWorkOrderBillData ,错误内容:" + ex.Message);
                        return new ExecuteResult(ResCodeEnum.ERROR, "提交工单据数据失败", "", "");
                    }
                }
                // Reached only when the inner try finished without returning early.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "");
            }
            catch (Exception ex)
            {
                // Handles exceptions raised outside the inner try, such as in GetFormalBillCode or
                // while creating the context; this time the exception message is returned to the
                // caller.
                Logger.Error("指尖工厂接口：SubmitWorkOrderBillData ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", "");
            }
        }
        #endregion

        /// <summary>
        /// Turns any value into text for use inside a single-quoted SQL literal by doubling each
        /// single quote, so "a'b" becomes "a''b". Convert.ToString returns an empty string for
        /// null, which gives ''.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
