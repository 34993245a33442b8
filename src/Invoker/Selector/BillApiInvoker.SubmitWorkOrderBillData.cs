/*
 * Saves a work order from a JSON request as one database transaction, either as a new order or as
 * an edit that soft-deletes the old order and writes replacement rows under a new bill ID. The
 * public method checks the edit preconditions first. It then inserts the header, the process rows
 * with their assigned users, the header user-defined values and the BOM material rows, and runs
 * the stored procedure PR_Aps_TaskBillSubmit. For edits it then copies report work and task
 * progress from the old order onto the new one. Finally it moves assigned users onto tasks,
 * commits and writes an operation log. SqlText escapes every value spliced into the dynamically
 * built SQL text, and exceptions inside the database block are rolled back and returned as an
 * ERROR result.
 */
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.Invoker.System;
using TelriDor.Web.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Serialization;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    /// <summary>
    /// 工单据
    /// </summary>
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {        

        /// <summary>
        /// Reads its request from Param and returns SUCCESS, or ERROR with a message when a
        /// precondition fails or an exception is caught. For an edit the request carries two IDs:
        /// the old order's ID in editbillid and the ID for the replacement rows in billid. The old
        /// header is soft-deleted and a new header row is inserted, rather than the old row being
        /// updated in place.
        /// </summary>
        public ExecuteResult SubmitWorkOrderBillData()
        {
            // Deserialization runs before the outer try, so malformed JSON in Param throws to the
            // caller instead of being logged and turned into an ERROR result.
            Dto.Input.Bill.SubmitWorkOrderBillDataReqModel obj = JsonConvert.DeserializeObject<Dto.Input.Bill.SubmitWorkOrderBillDataReqModel>(Param.ToString());
            try
            {
                //数据校验
                string FormalBillCode = "";
                // Only the exact string "1" selects edit mode; null or any other value creates a
                // new order. In edit mode the request's own billcode is reused. Otherwise a code
                // is fetched here even when the request also sends a billcode, because the header
                // insert prefers a non-empty request billcode and falls back to this value only
                // when that is empty.
                if (obj.billheaddata.editbill == "1")
                {
                    //编辑是本来有的单据号
                    FormalBillCode = obj.billheaddata.billcode;
                }
                else
                {
                    // This call runs before the connection below is opened, so it is not part of
                    // the transaction that writes the order.
                    FormalBillCode = Common.Utils.GetFormalBillCode(obj.dbname, "WorkOrder");
                }
                // The connection string is chosen by obj.dbname, and the using block disposes the
                // context on every exit path, including the early ERROR returns.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(obj.dbname)))
                {
                    // This inner try covers the whole write sequence; anything thrown here goes to
                    // the catch that rolls back and prefixes the message, while the outer catch
                    // handles failures raised outside this block.
                    try
                    {
                        // Every write below passes this transaction, so the header, detail rows,
                        // stored procedure, edit migration and user binding commit or roll back
                        // together.
                        var trans = db.BeginTransaction();
                        //先判断编辑的工单有没有生成工单入库
                        if (obj.billheaddata.editbill == "1")
                        {
                            // Both flags are cast to one character so the comparisons below can
                            // test the string "1". If the old order has no row at all, neither
                            // check applies and the edit continues.
                            DataTable dtwork = db.QueryDataTable(@"select  CAST(Deleted as VARCHAR(1)) as Deleted,CAST(ErpGenerateStatus as VARCHAR(1)) ErpGenerateStatus from Aps_Bill_WorkOrderIndex where BillID=@billid",
                                new { billid = obj.billheaddata.editbillid });
                            if (dtwork.Rows.Count > 0)
                            {
                                // A soft-deleted old order cannot be edited again; this check runs
                                // before any write.
                                if (dtwork.Rows[0]["Deleted"].ToString() == "1")
                                {
                                    return new ExecuteResult(ResCodeEnum.ERROR, "工单已不存在");
                                }
                                // Once ErpGenerateStatus is "1" the order can no longer be edited
                                // through this path.
                                if (dtwork.Rows[0]["ErpGenerateStatus"].ToString() == "1")
                                {
                                    return new ExecuteResult(ResCodeEnum.ERROR, "工单已有完工入库记录，不可以修改工单用料");
                                }
                            }
                            //判断明细是否有可以修改的
                            if (obj.billbodydata.Where(p => !string.IsNullOrEmpty(p.editdetailid)).Count() > 0)
                            {
                                //必须减去已提交报工的部分
                                DataTable dtTask = db.QueryDataTable(@"SELECT DISTINCT TaskBillID,TaskProcessID FROM Aps_Bill_ReportWorkBillData WHERE deleted='0' AND WorkOrderBillID =@BillID",
                                                                    new { BillID = obj.billheaddata.editbillid });
                                // This check runs only when at least one process row carries an
                                // editdetailid. Every distinct task and process pair with
                                // undeleted report work must still appear in the request, matched
                                // on edittaskbillid and taskprocessid. For example, if report work
                                // exists for task T1 at process P2, the request must contain a row
                                // with edittaskbillid T1 and taskprocessid P2, or the edit is
                                // refused.
                                if (dtTask.Rows.Count > 0)
                                {
                                    for (int dtk = 0; dtk < dtTask.Rows.Count; dtk++)
                                    {
                                        // DataRow lookups by column name ignore case, so
                                        // "taskbillid" finds the TaskBillID column; the value
                                        // comparison itself is an exact string match.
                                        if (!obj.billbodydata.Exists(p => p.edittaskbillid == dtTask.Rows[dtk]["taskbillid"].ToString() && p.taskprocessid == dtTask.Rows[dtk]["taskprocessid"].ToString()))
                                        {
                                            return new ExecuteResult(ResCodeEnum.ERROR, "提交编辑工单工序失败，已报工的工序不能移除");
                                        }
                                    }
                                }
                            }
                            // Retires the old order before the replacement is written. The header,
                            // its tasks and their undeleted report work are soft-deleted under the
                            // editing login, and the old tasks' assigned users, process rows and
                            // user-defined values are physically deleted. The header is stamped
                            // first, so its DeleteTime is no later than the report-work rows
                            // stamped afterwards in the same batch. The migration step further
                            // down selects report work whose DeleteTime is at or after the
                            // header's, which picks up the rows this batch retired.
                            string sql1 = @"UPDATE Aps_Bill_WorkOrderIndex SET Deleted='1',DeleteTime=GETDATE(),DeleteLoginID=@loginid WHERE BillID=@BillID
                                                 DELETE Aps_Bill_TaskProducer WHERE BillID IN (SELECT BillID FROM Aps_Bill_TaskIndex WHERE WorkOrderBillID = @BillID)
                                                              UPDATE Aps_Bill_TaskIndex SET Deleted = '1',DeleteTime=GETDATE(),DeleteLoginID=@loginid WHERE WorkOrderBillID = @BillID
                                                              UPDATE Aps_Bill_ReportWorkBillData SET Deleted = '1',DeleteTime=GETDATE(),DeleteLoginID=@loginid WHERE WorkOrderBillID = @BillID AND Deleted = '0'
                                                              DELETE Aps_Bill_WorkOrderProcessBody WHERE BillID = @BillID
                                                              DELETE Aps_Bill_WorkOrderUserDefinedData WHERE BillID = @BillID
                                                              ";
                            // Every statement in this batch is keyed by the old order's ID; rows
                            // for the new billid are not touched here.
                            db.Execute(sql1, new { BillID = obj.billheaddata.editbillid,loginid =obj.loginid}, transaction: trans);
                        }
                       
                        // The replacement header inherits CreateTime from the old header whenever
                        // EditBillID is non-empty, so an edited order keeps its original creation
                        // time. BillPriority and BillState start at 0 here; for edits the
                        // migration batch further down overwrites them from the old header.
                        string sqlmain = @"INSERT INTO dbo.Aps_Bill_WorkOrderIndex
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
                        // Empty source IDs and an empty ErpItemID are stored as "0" rather than as
                        // empty strings. TaskQty and ProcessQty both take the number of process
                        // rows; three rows give 3 and 3.
                        db.Execute(sqlmain, new
                        {
                            BillID = obj.billheaddata.billid,
                            EditBill = obj.billheaddata.editbill,
                            EditBillID = obj.billheaddata.editbillid,
                            BillCode = string.IsNullOrEmpty(obj.billheaddata.billcode) ? FormalBillCode : obj.billheaddata.billcode,
                            BillSource = obj.billheaddata.billsource,
                            SourceBillType = obj.billheaddata.sourcebilltype,
                            SourceBillID = string.IsNullOrEmpty(obj.billheaddata.sourcebillid) ? "0" : obj.billheaddata.sourcebillid,
                            SourceDetailID = string.IsNullOrEmpty(obj.billheaddata.sourcedetailid) ? "0" : obj.billheaddata.sourcedetailid,
                            BillDate = obj.billheaddata.billdate,
                            ProductPTypeID = obj.billheaddata.productptypeid,
                            GoodsNumber = obj.billheaddata.goodsnumber,
                            ProduceDate = obj.billheaddata.producedate,
                            ValidDate = obj.billheaddata.validdate,
                            ErpItemID = string.IsNullOrEmpty(obj.billheaddata.erpitemid) ? "0" : obj.billheaddata.erpitemid,
                            PlanBaseQty = obj.billheaddata.planbaseqty,
                            PlanBeginTime = obj.billheaddata.planbegintime,
                            PlanEndTime = obj.billheaddata.planendtime,
                            TaskQty = obj.billbodydata.Count,
                            ProcessQty = obj.billbodydata.Count,
                            CreateLoginID = obj.billheaddata.createloginid,
                            Comment = obj.billheaddata.comment
                        }, transaction: trans);
                        // Collects one INSERT per process row, plus that row's assigned-user
                        // inserts, into a single batch that runs once after the loop.
                        StringBuilder strBomBody = new StringBuilder();
                        for (int downf = 0; downf < obj.billbodydata.Count; downf++)
                        {
                            // Column names and values are built side by side, each ending with a
                            // comma, so both lists keep the same order and are trimmed the same
                            // way before assembly.
                            StringBuilder strColumn = new StringBuilder();
                            StringBuilder strValue = new StringBuilder();
                            // A GUID's default string form begins with 8 hex digits, a dash, 4
                            // digits, a dash and 4 digits, so the first 18 characters keep those
                            // three groups. The same ID becomes the assigned users' BillID below,
                            // which is how they are later matched to the task for this row.
                            string detailid = Guid.NewGuid().ToString().Substring(0, 18);
                            strColumn.Append("DetailID,");
                            strValue.Append("'" + detailid + "',");

                            strColumn.Append("BillID,");
                            // Each row supplies its own billid; the code does not copy it from the
                            // header.
                            strValue.Append("'" + SqlText(obj.billbodydata[downf].billid) + "',");
                            

                            strColumn.Append("TaskSource,");
                            strValue.Append("'0',");
                            strColumn.Append("LastProcess,");
                            // LastProcess is 1 only for the row at the last list position, not the
                            // one with the highest sortnum. With three rows, index 2 gets 1 and
                            // indexes 0 and 1 get 0. The edit migration reads the header's final
                            // quantities from the task on this row.
                            strValue.Append((obj.billbodydata.Count - 1) == downf? "1,":"0,");
                            
                            strColumn.Append("SortNum,");
                            // Every value goes through SqlText and is written as a quoted string,
                            // including numeric fields such as sortnum and planbaseqty, whatever
                            // the column type.
                            strValue.Append("'" + SqlText(obj.billbodydata[downf].sortnum) + "',");
                            

                            strColumn.Append("ProcessType,");
                            strValue.Append("'" + SqlText(obj.billbodydata[downf].processtype) + "',");
                            
                            strColumn.Append("TaskProcessID,");
                            strValue.Append("'" + SqlText(obj.billbodydata[downf].taskprocessid) + "',");
                            
                            strColumn.Append("ReportWorkQtyRatio,");
                            strValue.Append("'" + SqlText(obj.billbodydata[downf].reportworkqtyratio) + "',");
                            

                            strColumn.Append("ProductionCycle,");
                            strValue.Append("'" + SqlText(obj.billbodydata[downf].productioncycle) + "',");
                            

                            strColumn.Append("PlanManHour,");
                            strValue.Append("'" + SqlText(obj.billbodydata[downf].planmanhour) + "',");
                            

                            strColumn.Append("PlanBaseQty,");
                            strValue.Append("'" + SqlText(obj.billbodydata[downf].planbaseqty) + "',");

                            // The plan times are optional: when empty, the column is left out of
                            // the insert altogether instead of being written as an empty string.
                            if (!string.IsNullOrEmpty(obj.billbodydata[downf].planbegintime))
                            {
                                strColumn.Append("planbegintime,");
                                strValue.Append("'" + SqlText(obj.billbodydata[downf].planbegintime) + "',");
                            }
                            if (!string.IsNullOrEmpty(obj.billbodydata[downf].planendtime))
                            {
                                strColumn.Append("planendtime,");
                                strValue.Append("'" + SqlText(obj.billbodydata[downf].planendtime) + "',");
                            }

                            // The edit links are written only when the request fills them;
                            // edittaskbillid is also what the report-work check above matched
                            // against, and the task migration later relies on it.
                            if (!string.IsNullOrEmpty(obj.billbodydata[downf].editdetailid))
                            {
                                strColumn.Append("EditDetailID,");
                                strValue.Append("'" + SqlText(obj.billbodydata[downf].editdetailid) + "',");
                            }
                            if (!string.IsNullOrEmpty(obj.billbodydata[downf].edittaskbillid))
                            {
                                strColumn.Append("EditTaskBillID,");
                                strValue.Append("'" + SqlText(obj.billbodydata[downf].edittaskbillid) + "',");
                            }
                            strColumn.Append("CreateTime,");
                            // CONVERT style 120 renders the server's current time as text in
                            // yyyy-mm-dd hh:mi:ss form.
                            strValue.Append("CONVERT(VARCHAR(20),GETDATE(),120),");

                            strColumn.Append("Comment,");
                            strValue.Append("'" + SqlText(obj.billbodydata[downf].comment) + "',");

                            strBomBody.Append("insert into Aps_Bill_WorkOrderProcessBody(");
                            // Remove drops the final character, the trailing comma:
                            // "DetailID,BillID," becomes "DetailID,BillID".
                            strBomBody.Append(strColumn.ToString().Remove(strColumn.Length - 1));
                            strBomBody.Append(")");
                            strBomBody.Append(" values (");
                            strBomBody.Append(strValue.ToString().Remove(strValue.Length - 1));
                            // Each statement ends with a semicolon so the next row's insert can
                            // follow it in the same batch.
                            strBomBody.Append(") ;");
                            //操作员工单据任务 需要替换明细ID 用来和任务进行更改
                            if (obj.billbodydata[downf].allocateduserlist != null && obj.billbodydata[downf].allocateduserlist.Count > 0)
                            {
                                // Writes one Aps_Bill_TaskProducer row per assigned login. For now
                                // these rows are keyed by this process row's detailid rather than
                                // by a task ID; the statement run after the stored procedure moves
                                // them onto the matching task.
                                string strAllocateduserlist = string.Empty;
                                foreach (Dto.Input.Bill.BillBodyData_AllocatedUser item in obj.billbodydata[downf].allocateduserlist)
                                {
                                    // Each insert is followed by a newline; with two logins this
                                    // appends two inserts sharing the same detailid.
                                    strAllocateduserlist = strAllocateduserlist + @"insert into Aps_Bill_TaskProducer(BillID,LoginID,CreateTime,Comment) values ('" + detailid + "','" + SqlText(item.loginid) + "',GETDATE(),'');\n";
                                }
                                strBomBody.Append(strAllocateduserlist);
                            }
                        }
                        // With no process rows the builder is empty, so the execute is skipped.
                        if (obj.billbodydata.Count > 0)
                        {
                            db.Execute(strBomBody.ToString(), transaction: trans);
                        }
                        StringBuilder strDefData = new StringBuilder();
                        // Header user-defined values follow the same build-then-batch pattern: one
                        // insert per item, each with the billid that the item itself carries.
                        for (int downf = 0; downf < obj.billheaduserdefineddata.Count; downf++)
                        {
                            StringBuilder strColumn = new StringBuilder();
                            StringBuilder strValue = new StringBuilder();
                            strColumn.Append("BillID,");
                            strValue.Append("'" + SqlText(obj.billheaduserdefineddata[downf].billid) + "',");
                            strColumn.Append("UserDefinedID,");
                            strValue.Append("'" + SqlText(obj.billheaduserdefineddata[downf].userdefinedid) + "',");
                            strColumn.Append("UserDefinedValue,");
                            strValue.Append("'" + SqlText(obj.billheaduserdefineddata[downf].userdefinedvalue) + "',");
                            strColumn.Append("CreateTime,");
                            strValue.Append("CONVERT(VARCHAR(20),GETDATE(),120),");
                            strDefData.Append("insert into Aps_Bill_WorkOrderUserDefinedData(");
                            strDefData.Append(strColumn.ToString().Remove(strColumn.Length - 1));
                            strDefData.Append(")");
                            strDefData.Append(" values (");
                            strDefData.Append(strValue.ToString().Remove(strValue.Length - 1));
                            strDefData.Append(") ;");
                        }
                        // The batch runs only if at least one user-defined item was supplied.
                        if (obj.billheaduserdefineddata.Count > 0)
                        {
                            db.Execute(strDefData.ToString(), transaction: trans);
                        }
                        //BOM用料表
                        StringBuilder strBom = new StringBuilder();
                        // strBom collects inserts for new material rows, and strChangeBom collects
                        // the deletes and updates that only an edit produces; the two run as
                        // separate batches further down.
                        string strChangeBom = string.Empty;//修改的bom

                        // For an edit, the old order's material rows are matched against the
                        // request by SysID. A request row whose editdetailid equals a SysID
                        // updates that row and sets its BillID to the request's billid, so the row
                        // moves to the replacement order. A request row without editdetailid is
                        // inserted. An old row named by no request row is deleted, unless its
                        // MaterialBaseQty or MaterialBackBaseQty is above zero.
                        if (obj.billheaddata.editbill == "1")
                        {
                            //编辑BOM看看哪些删掉了，如果删掉的物料有过领料，退料提醒，不能删除
                            DataTable DtBom = db.QueryDataTable(@"select SysID,BillID,PTypeID,FeedProcessID,PerBaseQty from Aps_Bill_WorkOrderBomMaterials where BillID=@BillID ",
                            new { BillID = obj.billheaddata.editbillid });
                            // If the old order has no material rows, nothing is deleted and every
                            // request row is handled by the loop below.
                            if (DtBom.Rows.Count > 0)
                            {
                                foreach (DataRow row in DtBom.Rows)
                                {
                                    //确认删除了的物料,看看有没有过领料退料
                                    if (!obj.billbommaterials.Any(row1 => row1.editdetailid == row["SysID"].ToString()))
                                    {
                                        // One positive quantity on a dropped row rejects the whole
                                        // submission; MaterialBaseQty 0 with MaterialBackBaseQty 2
                                        // still blocks it.
                                        string strJudget = @"select COUNT(1) from Aps_Bill_WorkOrderBomMaterials where SysID=@SysID  AND (MaterialBaseQty>0 or MaterialBackBaseQty>0);";
                                        if (db.ExecuteScalar<int>(strJudget, new { SysID = row["SysID"].ToString() }) > 0)
                                        {
                                            return new ExecuteResult(ResCodeEnum.ERROR, "存在物料已领料/退料，无法删除");
                                        }
                                        
                                        // The delete is only queued here and runs together with
                                        // the updates after all material inserts.
                                        strChangeBom = strChangeBom + @"delete from Aps_Bill_WorkOrderBomMaterials where SysID='" + SqlText(row["SysID"]) + "';\n";
                                    }
                                }
                            }
                            //编辑BOM
                            for (int dbom = 0; dbom < obj.billbommaterials.Count; dbom++)
                            {
                                //编辑给的明细id为空的就是新增
                                if (string.IsNullOrEmpty(obj.billbommaterials[dbom].editdetailid))
                                {
                                    // An empty editdetailid marks a material row added during the
                                    // edit; it is inserted with the same columns as a new order's
                                    // row, while rows with an editdetailid take the update branch.
                                    StringBuilder strColumn = new StringBuilder();
                                    StringBuilder strValue = new StringBuilder();

                                    strColumn.Append("BillID,");
                                    strValue.Append("'" + SqlText(obj.billbommaterials[dbom].billid) + "',");

                                    strColumn.Append("SortNum,");
                                    strValue.Append("'" + SqlText(obj.billbommaterials[dbom].sortnum) + "',");

                                    strColumn.Append("PTypeID,");
                                    strValue.Append("'" + SqlText(obj.billbommaterials[dbom].ptypeid) + "',");

                                    strColumn.Append("FeedProcessID,");
                                    strValue.Append("'" + SqlText(obj.billbommaterials[dbom].feedprocessid) + "',");

                                    strColumn.Append("PerBaseQty,");
                                    strValue.Append("'" + SqlText(obj.billbommaterials[dbom].perbaseqty) + "',");

                                    strColumn.Append("GoodsNumber,");
                                    strValue.Append("'" + SqlText(obj.billbommaterials[dbom].goodsnumber) + "',");

                                    strColumn.Append("ProduceDate,");
                                    strValue.Append("'" + SqlText(obj.billbommaterials[dbom].producedate) + "',");

                                    strColumn.Append("ValidDate,");
                                    strValue.Append("'" + SqlText(obj.billbommaterials[dbom].validdate) + "',");

                                    strColumn.Append("erpitemid,");
                                    strValue.Append("'" + SqlText(obj.billbommaterials[dbom].erpitemid) + "',");

                                    strColumn.Append("CreateTime,");
                                    strValue.Append("CONVERT(VARCHAR(20),GETDATE(),120),");

                                    strColumn.Append("Comment,");
                                    strValue.Append("'" + SqlText(obj.billbommaterials[dbom].comment) + "',");
                                    strBom.Append("insert into Aps_Bill_WorkOrderBomMaterials(");
                                    strBom.Append(strColumn.ToString().Remove(strColumn.Length - 1));
                                    strBom.Append(")");
                                    strBom.Append(" values (");
                                    strBom.Append(strValue.ToString().Remove(strValue.Length - 1));
                                    strBom.Append(") ;");
                                }
                                else
                                {                            

                                    //不是空的话就是修改对应的物料
                                    strChangeBom = strChangeBom + @"update Aps_Bill_WorkOrderBomMaterials set BillID= '" + SqlText(obj.billbommaterials[dbom].billid) + "',SortNum= '" + SqlText(obj.billbommaterials[dbom].sortnum) + "',PTypeID= '" + SqlText(obj.billbommaterials[dbom].ptypeid) + "',FeedProcessID= '" + SqlText(obj.billbommaterials[dbom].feedprocessid) + "',PerBaseQty= '" + SqlText(obj.billbommaterials[dbom].perbaseqty) + "',GoodsNumber= '" + SqlText(obj.billbommaterials[dbom].goodsnumber) + "',ProduceDate= '" + SqlText(obj.billbommaterials[dbom].producedate) + "',ValidDate= '" + SqlText(obj.billbommaterials[dbom].validdate) + "',erpitemid= '" + SqlText(obj.billbommaterials[dbom].erpitemid) + "',Comment= '" + SqlText(obj.billbommaterials[dbom].comment) + "' where SysID='" + SqlText(obj.billbommaterials[dbom].editdetailid) + "'\n";
                                }
                            }
                        }
                        else
                        {
                            
                            // For a new order every material row in the request is inserted, and
                            // nothing is compared or deleted.
                            for (int dbom = 0; dbom < obj.billbommaterials.Count; dbom++)
                            {
                                StringBuilder strColumn = new StringBuilder();
                                StringBuilder strValue = new StringBuilder();

                                // This column list matches the edit-mode insert above, so the two
                                // branches have to be changed together.
                                strColumn.Append("BillID,");
                                strValue.Append("'" + SqlText(obj.billbommaterials[dbom].billid) + "',");

                                strColumn.Append("SortNum,");
                                strValue.Append("'" + SqlText(obj.billbommaterials[dbom].sortnum) + "',");

                                strColumn.Append("PTypeID,");
                                strValue.Append("'" + SqlText(obj.billbommaterials[dbom].ptypeid) + "',");

                                strColumn.Append("FeedProcessID,");
                                strValue.Append("'" + SqlText(obj.billbommaterials[dbom].feedprocessid) + "',");

                                strColumn.Append("PerBaseQty,");
                                strValue.Append("'" + SqlText(obj.billbommaterials[dbom].perbaseqty) + "',");

                                strColumn.Append("GoodsNumber,");
                                strValue.Append("'" + SqlText(obj.billbommaterials[dbom].goodsnumber) + "',");

                                strColumn.Append("ProduceDate,");
                                strValue.Append("'" + SqlText(obj.billbommaterials[dbom].producedate) + "',");

                                strColumn.Append("ValidDate,");
                                strValue.Append("'" + SqlText(obj.billbommaterials[dbom].validdate) + "',");

                                strColumn.Append("erpitemid,");
                                strValue.Append("'" + SqlText(obj.billbommaterials[dbom].erpitemid) + "',");

                                strColumn.Append("CreateTime,");
                                strValue.Append("CONVERT(VARCHAR(20),GETDATE(),120),");

                                strColumn.Append("Comment,");
                                strValue.Append("'" + SqlText(obj.billbommaterials[dbom].comment) + "',");
                                strBom.Append("insert into Aps_Bill_WorkOrderBomMaterials(");
                                strBom.Append(strColumn.ToString().Remove(strColumn.Length - 1));
                                strBom.Append(")");
                                strBom.Append(" values (");
                                strBom.Append(strValue.ToString().Remove(strValue.Length - 1));
                                strBom.Append(") ;");
                            }
                        }
                        // Inserts run first and the queued deletes and updates second. strBom is
                        // empty when an edit only keeps or drops existing rows, so its execute is
                        // skipped in that case.
                        if (obj.billbommaterials.Count > 0 || !string.IsNullOrEmpty(strChangeBom))
                        {
                            if (!string.IsNullOrEmpty(strBom.ToString()))
                            {
                                db.Execute(strBom.ToString(), transaction: trans);
                            }
                            if (obj.billheaddata.editbill == "1")
                            {
                                if (!string.IsNullOrEmpty(strChangeBom))
                                {
                                    db.Execute(strChangeBom, transaction: trans);
                                }
                            }                            
                        }
                        // The stored procedure gets the new bill ID and the submitting login. The
                        // statements after it read task rows keyed to the new bill ID, so they
                        // have to stay after this call.
                        SqlDbParameters parame = new SqlDbParameters();
                        parame.Add("@BillID", obj.billheaddata.billid);
                        parame.Add("@CreateLoginID", obj.loginid);
                        // This ReturnValue parameter receives the procedure's RETURN code, which
                        // is read back by name without the @ prefix.
                        parame.Add("@exec_returnValue", null, DbType.Int32, ParameterDirection.ReturnValue);
                        db.ExecuteNonQueryProcedure("PR_Aps_TaskBillSubmit", parame, trans);
                        parame.Get<int>("exec_returnValue");
                        //编辑工单的情况下
                        if (obj.billheaddata.editbill == "1")
                        {
                            //嫁接报工进度 创建报工记录（新工单，新任务，报工明细报工编辑人和报工人都是一个，不需要改变）
                            string sqloldtask = @"INSERT INTO dbo.Aps_Bill_ReportWorkBillData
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
                                                                            AND ABTI.EditTaskBillID=ABRWBD.TaskBillID
                                                                            --只迁移本次编辑时作废的报工
                                                                            AND ABRWBD.DeleteTime>=(SELECT DeleteTime FROM Aps_Bill_WorkOrderIndex WHERE BillID=@editbillid);
                                                                            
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
                            // Runs only for edits, as one batch. Report work retired above is
                            // copied to new tasks whose EditTaskBillID equals the old TaskBillID,
                            // and SourceReportWorkBillID keeps the old report ID so defects and
                            // user-defined values can be copied through it. Old task progress,
                            // state and creation data are copied onto the new tasks. The new
                            // header then takes its quantities from its LastProcess task and its
                            // state and priority from the old header. CompleteBaseQty adds defects
                            // only when the WorkOrderProcessScheduleIncludeDefects config is
                            // 'true': good 90 and defects 10 give 100, otherwise 90.
                            db.Execute(sqloldtask, new { BillID = obj.billheaddata.billid, EditBillID = obj.billheaddata.editbillid, loginid = obj.loginid }, transaction: trans);
                        }
                        //分配人员进行截图
                        string sqltaskuser = @"update tasku SET tasku.BillID=task.BillID FROM
                                                    Aps_Bill_TaskProducer tasku 
                                                    INNER JOIN Aps_Bill_TaskIndex task ON tasku.BillID=task.WorkOrderDetailID --分配人员绑定了工序明细id，改到任务id
                                                    where tasku.BillID IN (SELECT DetailID from Aps_Bill_WorkOrderProcessBody where BillID=@billid);
                                                    update  task SET task.BillDistributedState=1 
                                                    from  Aps_Bill_TaskIndex task
                                                    where task.Deleted='0' and task.WorkOrderBillID=@billid and (select count(1) from Aps_Bill_TaskProducer where BillID=task.BillID)>0";
                        // Assigned users are stored under process-row detail IDs. The first
                        // statement moves each one to the task whose WorkOrderDetailID matches,
                        // and a user whose detail ID matches no task keeps it. The second
                        // statement sets BillDistributedState to 1 on every undeleted task of the
                        // new order that has at least one assigned user.
                        db.Execute(sqltaskuser, new { billid = obj.billheaddata.billid }, transaction: trans);                        

                        // The bill code lookup and log entry that follow run after this commit,
                        // outside the transaction.
                        db.Commit();
                        //记录日志
                        var BillCode = db.ExecuteScalar<string>("select BillCode from Aps_Bill_WorkOrderIndex where BillID=@BillID", new { BillID = obj.billheaddata.billid });
                        var content = string.Empty;
                        string strOperateType = string.Empty;
                        // In the code's own pairing, OperateType "4" goes with an edit and "3"
                        // with a creation, and the content text embeds the bill code read back
                        // after the commit.
                        if (obj.billheaddata.editbill == "1")
                        {
                            content = $"工单编号【{BillCode}】已修改";
                            strOperateType = "4";
                        }
                        else
                        {
                            content = $"新增工单编号【{BillCode}】成功";
                            strOperateType = "3";
                        }
                        // The log entry carries the new bill ID and code, a local timestamp with
                        // milliseconds, and an empty IP.
                        var log = new TelriDor.MiniAppService.Dto.Input.System.SubmitLogReqModel
                        {
                            factoryappid = obj.factoryappid,
                            dbname = obj.dbname,
                            editionname = obj.editionname,
                            loginid = obj.loginid,
                            OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                            Platform = "MiniApp",
                            IP = string.Empty,
                            LogType = "0",
                            OperateType = strOperateType,
                            ModuleType = "WorkOrder",
                            DataID = obj.billheaddata.billid,
                            DataCode = BillCode,
                            Content = content,
                            Comment = ""
                        };
                        // The log is written through the same db context that has just committed.
                        SystemApiInvoker.SubmitLog(db, log);

                    }
                    catch (Exception ex)
                    {
                        // Rollback is only attempted when HasBeginTransaction reports an open
                        // transaction; the exception itself is not rethrown.
                        if (db.HasBeginTransaction())
                        {
                            db.Rollback();
                        }
                        // The caller receives the exception message behind a fixed prefix.
                        return new ExecuteResult(ResCodeEnum.ERROR, "提交工单据数据失败:" + ex.Message);
                    }
                }

                // Reached only when the inner block finished without returning early.
                return new ExecuteResult(ResCodeEnum.SUCCESS);
            }
            catch (Exception ex)
            {
                // Handles exceptions raised outside the inner try, such as fetching the formal
                // bill code or creating the connection. The error is logged with the method name,
                // and its message is returned as ERROR.
                Logger.Error("指尖工厂接口：SubmitWorkOrderBillData ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message);
            }
        }

        /// <summary>
        /// Converts any value to a string and doubles each single quote so the value can sit inside
        /// a quoted SQL literal; a'b becomes a''b. Convert.ToString returns an empty string for a
        /// null object, so missing fields are written as ''.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
