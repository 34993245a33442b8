/*
 * Handles web requests that add, edit, delete and check enterprise-defined header fields for three
 * bill kinds: work orders, report-work bills and processes. Each method deserializes its request
 * from Param and picks its tables from the request's Type. It then opens a database context named
 * by ZTDBName and returns an ExecuteResult whose message string tells the caller the outcome.
 * Definitions live in a per-type Aps_Sys_UserDefinedConfig table and their values in a per-type
 * data table. Work order fields also have per-user column rows in
 * Aps_Sys_UserFunctionUIColumnConfig, which add, edit and delete keep in step. An exception is
 * logged and turned into an ERROR result with no message.
 */
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 单据表头Web新增/編輯企業自定義项
        /// </summary>
        public ExecuteResult WebAddOrEditDefined()
        {
            try
            {
                // Param holds the request as JSON; this one Info object supplies the database
                // name, the operation, the type and every column value written below.
                WebAddOrEditDefinedInfo Info = JsonConvert.DeserializeObject<WebAddOrEditDefinedInfo>(Param.ToString());

                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(Info.ZTDBName))
                {
                    string Sql = string.Empty;

                    string TableName = string.Empty;

                    // id becomes both the new RowNo and the numeric part of the new UserDefinedID;
                    // id and userDefinedID are only set on Add.
                    int id = 0;
                    string userDefinedID = "";
                    // Type picks the definition table; a Type other than the three known values
                    // leaves TableName empty.
                    if (Info.Type == "WorkBill")
                    {
                        TableName = "Aps_Sys_UserDefinedConfig_WorkOrder";
                    }
                    else if (Info.Type == "ReportWork")
                    {
                        TableName = "Aps_Sys_UserDefinedConfig_ReportWork";
                    }
                    else if (Info.Type == "Process") {
                        TableName = "Aps_Sys_UserDefinedConfig_Process";
                    }
                    string rqStr = string.Empty;
                    // For edits the field's own row is excluded, so keeping its current name is
                    // not counted as a duplicate; on Add every row with that name counts.
                    if (Info.OperateType!= "Add")
                    {
                        rqStr = " AND UserDefinedID !=@UserDefinedID ";
                    }
                    var uCount = dbContext.QueryFirstOrDefault<int>("SELECT COUNT(*) FROM " + TableName + " WHERE 1=1  AND UserDefinedName =@UserDefinedName " + rqStr + " ", new
                    {
                        UserDefinedName = Info.UserDefinedName,
                        UserDefinedID = Info.UserDefinedID
                    });
                    // A duplicate name writes nothing and is reported with a SUCCESS code and the
                    // message nameRepeat, so callers must read the message, not only the code.
                    if (uCount > 0)
                    {
                        return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.SUCCESS, "", "", "nameRepeat");
                    }

                    if (Info.OperateType == "Add")
                    {
                        // The next ID is derived from the most recently inserted row (highest
                        // SysID), not from the largest existing ID.
                        var usIdStr = dbContext.QueryFirstOrDefault<string>("SELECT TOP 1 UserDefinedID FROM " + TableName + " WHERE 1=1 ORDER BY SysID DESC");
                        if (!string.IsNullOrEmpty(usIdStr))
                        {
                            // Drops the 11-character prefix UserDefined, leaving only the digits;
                            // e.g. UserDefined09 gives 09, which parses to 9 and is then
                            // incremented to 10.
                            usIdStr = usIdStr.Substring(11);
                            id = usIdStr.ParseToInt(0);
                            id++;
                            // Numbers below 10 are zero-padded to two digits, so 6 gives
                            // UserDefined06; 10 and above are appended as they are, e.g.
                            // UserDefined10 or UserDefined123.
                            if (id < 10)
                            {
                                userDefinedID = "UserDefined0" + id;
                            }
                            else
                            {
                                userDefinedID = "UserDefined" + id;
                            }

                        }
                        else
                        {
                            // An empty table starts numbering at 1, giving RowNo 1 and
                            // UserDefined01.
                            id = 1;
                            userDefinedID = "UserDefined01";
                        }
                        // Only work order definitions carry the four Association columns; the
                        // report-work and process tables are written without them.
                        if (Info.Type == "WorkBill")
                        {
                            // CreateTime is stored as the server's current time in text form
                            // (style 121, yyyy-mm-dd hh:mi:ss.mmm); UpdateLoginID starts empty and
                            // UpdateTime null until the first edit.
                            Sql = string.Format("INSERT INTO "+ TableName + " (RowNo,UserDefinedID,UserDefinedName,UserDefinedType,MustInput,MultiRow,GuideText,HintText,CreateLoginID,CreateTime,Decimals,DefaultCurrentTime,DateTimeFormat,Enable,UpdateLoginID,UpdateTime,AssociationObject,AssociationBillFieldLocation,AssociationBillFieldID,AssociationBaseInfo)\r\n                                                VALUES(@RowNo,@UserDefinedID,@UserDefinedName,@UserDefinedType,@MustInput,@MultiRow,@GuideText,@HintText,@CreateLoginID,CONVERT(NVARCHAR(50), GETDATE(),121),@Decimals,@DefaultCurrentTime,@DateTimeFormat,@Enable,'',null,@AssociationObject,@AssociationBillFieldLocation,@AssociationBillFieldID,@AssociationBaseInfo)");
                        }
                        else
                        {
                            Sql = string.Format("INSERT INTO " + TableName + " (RowNo,UserDefinedID,UserDefinedName,UserDefinedType,MustInput,MultiRow,GuideText,HintText,CreateLoginID,CreateTime,Decimals,DefaultCurrentTime,DateTimeFormat,Enable,UpdateLoginID,UpdateTime)\r\n                                                VALUES(@RowNo,@UserDefinedID,@UserDefinedName,@UserDefinedType,@MustInput,@MultiRow,@GuideText,@HintText,@CreateLoginID,CONVERT(NVARCHAR(50), GETDATE(),121),@Decimals,@DefaultCurrentTime,@DateTimeFormat,@Enable,'',null)");
                        }
                        // RowNo equals the numeric part of the new ID, and every new field is
                        // inserted enabled with Enable set to '1'.
                        var result = dbContext.Execute(Sql, new
                        {
                            RowNo = id,
                            UserDefinedID = userDefinedID,
                            UserDefinedName = Info.UserDefinedName,
                            UserDefinedType = Info.UserDefinedType,
                            MustInput = Info.MustInput,
                            MultiRow = Info.MultiRow,
                            GuideText = Info.GuideText,
                            HintText = Info.HintText,
                            CreateLoginID = Info.LoginID,
                            UpdateLoginID = Info.LoginID,
                            Decimals = Info.Decimals,
                            DefaultCurrentTime = Info.CurrentTime,
                            DateTimeFormat = Info.DateTimeFormat,
                            Enable = '1',
                            AssociationObject = Info.AssociationObject,
                            AssociationBillFieldLocation = Info.AssociationBillFieldLocation,
                            AssociationBillFieldID = Info.AssociationBillFieldID,
                            AssociationBaseInfo = Info.AssociationBaseInfo
                        });

                        // Extra per-user column rows are only created after the definition insert
                        // reports a non-zero result; zero is returned as error.
                        if (result > 0)
                        {
                            if(Info.Type== "WorkBill")
                            {

                                // Adds a visible column row (Display '1') for each pair of active
                                // user (not stopped, not deleted) and work order field that has
                                // none yet, so the new field appears in every user's work order
                                // grid. The NOT EXISTS test keeps existing rows from being
                                // duplicated and also fills gaps left for older fields or users.
                                // CreateLoginID records the user making the change.
                                var sql3 = string.Format(@"INSERT INTO dbo.Aps_Sys_UserFunctionUIColumnConfig
                                (LoginID, FunctionUI, ColumnID, Display, WebColumnWidth, CreateLoginID, CreateTime, Explain, Comment)
                                SELECT Distinct u.LoginID,'WorkOrder',mf.UserDefinedID,'1','',@LoginID,GETDATE(),'','' FROM dbo.Aps_Sys_User u,Aps_Sys_UserDefinedConfig_WorkOrder mf where u.IsStop=0 AND u.Deleted=0
                                AND NOT EXISTS(SELECT 1 FROM Aps_Sys_UserFunctionUIColumnConfig suf WHERE suf.FunctionUI='WorkOrder' AND suf.LoginID=u.LoginID AND suf.ColumnID=mf.UserDefinedID  ); ");

                                dbContext.Execute(sql3, new
                                {
                                    LoginID = Info.LoginID,
                                });

                            }
                            return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.SUCCESS, "", "", "success");
                        }
                        else
                        {
                            return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR, "", "", "error");
                        }
                    }
                    else if (Info.OperateType == "Edit")
                    {
                        // Edits leave UserDefinedID, RowNo, CreateLoginID, CreateTime and Enable
                        // unchanged, and only work order rows update the Association columns.
                        if(Info.Type == "WorkBill")
                        {
                            Sql = string.Format("UPDATE "+ TableName + " SET UserDefinedName=@UserDefinedName,UserDefinedType = @UserDefinedType,MustInput = @MustInput,MultiRow = @MultiRow,GuideText = @GuideText,HintText =@HintText,UpdateLoginID = @UpdateLoginID,UpdateTime = CONVERT(NVARCHAR(50), GETDATE(),121),Decimals = @Decimals,DefaultCurrentTime = @DefaultCurrentTime,DateTimeFormat = @DateTimeFormat, AssociationObject = @AssociationObject,AssociationBillFieldLocation = @AssociationBillFieldLocation,AssociationBillFieldID = @AssociationBillFieldID,AssociationBaseInfo = @AssociationBaseInfo  WHERE UserDefinedID =@UserDefinedID ");
                        }
                        else
                        {
                            Sql = string.Format("UPDATE " + TableName + " SET UserDefinedName=@UserDefinedName,UserDefinedType = @UserDefinedType,MustInput = @MustInput,MultiRow = @MultiRow,GuideText = @GuideText,HintText =@HintText,UpdateLoginID = @UpdateLoginID,UpdateTime = CONVERT(NVARCHAR(50), GETDATE(),121),Decimals = @Decimals,DefaultCurrentTime = @DefaultCurrentTime,DateTimeFormat = @DateTimeFormat WHERE UserDefinedID =@UserDefinedID ");
                        }
                       
                        // The update matches rows by UserDefinedID alone, and a zero result is
                        // returned as error.
                        var result = dbContext.Execute(Sql, new
                        {
                            UserDefinedID = Info.UserDefinedID,
                            UserDefinedName = Info.UserDefinedName,
                            UserDefinedType = Info.UserDefinedType,
                            MustInput = Info.MustInput,
                            MultiRow = Info.MultiRow,
                            GuideText = Info.GuideText,
                            HintText = Info.HintText,
                            UpdateLoginID = Info.LoginID,
                            Decimals = Info.Decimals,
                            DefaultCurrentTime = Info.CurrentTime,
                            DateTimeFormat = Info.DateTimeFormat,
                            AssociationObject = Info.AssociationObject,
                            AssociationBillFieldLocation = Info.AssociationBillFieldLocation,
                            AssociationBillFieldID = Info.AssociationBillFieldID,
                            AssociationBaseInfo = Info.AssociationBaseInfo
                        });
                        if (result > 0)
                        {
                            // Display is set only when MustInput is exactly "true", so a required
                            // work order field is shown to every user; turning MustInput off
                            // leaves the existing Display values unchanged. Only work order
                            // fields have per-user column settings.
                            if (Info.MustInput == "true" && Info.Type == "WorkBill")
                            {
                                // Applies to this field's WorkOrder column in every user's
                                // configuration, not just the editing user's, with Display set to
                                // the MustInput value.
                                var sql2 = string.Format(@"UPDATE Aps_Sys_UserFunctionUIColumnConfig SET Display = @MustInput WHERE FunctionUI = 'WorkOrder' AND ColumnID = @UserDefinedID");

                                dbContext.Execute(sql2, new
                                {
                                    UserDefinedID= Info.UserDefinedID,
                                    MustInput= Info.MustInput
                                });
                            }
                            return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.SUCCESS, "", "", "success");

                        }
                        else
                        {
                            return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR, "", "", "error");
                        }
                    }
                    else
                    {
                        // Any OperateType other than Add or Edit writes nothing and returns error,
                        // although the duplicate-name check above still runs first.
                        return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR, "", "", "error");
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text goes only to the log; the caller receives just an ERROR
                // code, without the success/error message used on other paths.
                Logger.Error(ex.ToString());
                return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// 单据表头Web删除企業自定義项
        /// </summary>
        public ExecuteResult WebDeletedDefined()
        {
            try
            {
                // The request names the field by UserDefinedID and Type, and ZTDBName selects the
                // database.
                WebDeletedDefinedInfi Info = JsonConvert.DeserializeObject<WebDeletedDefinedInfi>(Param.ToString());

                string Sql = string.Empty;
                string TableName= string.Empty;
                string DataTableName = string.Empty;
                // Each type maps to its definition table and to the table holding that field's
                // stored values; an unrecognized Type leaves both names empty.
                if (Info.Type == "WorkBill")
                {
                    TableName = "Aps_Sys_UserDefinedConfig_WorkOrder";
                    DataTableName = "Aps_Bill_WorkOrderUserDefinedData";
                }
                else if (Info.Type == "ReportWork")
                {
                    TableName = "Aps_Sys_UserDefinedConfig_ReportWork";
                    DataTableName = "Aps_Bill_ReportWorkBillUserDefinedData";
                }
                else if (Info.Type == "Process")
                {
                    TableName = "Aps_Sys_UserDefinedConfig_Process";
                    DataTableName = "Aps_Bas_ProcessUserDefinedData";
                }
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(Info.ZTDBName))
                {
                    // The field's stored values and per-user column settings go with its
                    // definition, so a new field given the same UserDefinedID starts empty.
                    Sql = string.Format("DELETE FROM "+ TableName + " WHERE UserDefinedID =@UserDefinedID ");
                    // Only the definition row is removed first; the values and column rows depend
                    // on it having existed.
                    var result = dbContext.Execute(Sql, new
                    {
                        UserDefinedID = Info.UserDefinedID,
                    });
                    // Values and column settings are removed only when a definition row was
                    // deleted, so an ID with no definition returns error and leaves the other
                    // tables untouched.
                    if (result > 0)
                    {
                        // Both deletes run as one batch; the @Type = 'WorkBill' test inside the
                        // second statement makes it remove nothing for report-work and process
                        // fields, since only work order fields have per-user column rows.
                        dbContext.Execute("DELETE FROM " + DataTableName + " WHERE UserDefinedID =@UserDefinedID; DELETE FROM Aps_Sys_UserFunctionUIColumnConfig WHERE FunctionUI = 'WorkOrder' AND ColumnID =@UserDefinedID AND @Type = 'WorkBill'", new { UserDefinedID = Info.UserDefinedID, Type = Info.Type });
                        return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.SUCCESS, "", "", "success");
                    }
                }
                // Reached when the definition delete removed nothing.
                return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR, "", "", "error");
            }
            catch (Exception ex)
            {
                // Any exception, including one from the deletes, is logged and returned as a bare
                // ERROR code.
                Logger.Error(ex.ToString());
                return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// 单据表头Web企業自定義项是否显示
        /// </summary>
        public ExecuteResult WebDefinedShow()
        {
            try
            {
                // Reuses the delete request shape, reading only ZTDBName, Type and UserDefinedID.
                WebDeletedDefinedInfi Info = JsonConvert.DeserializeObject<WebDeletedDefinedInfi>(Param.ToString());

                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(Info.ZTDBName))
                {
                    string Sql = string.Empty;
                    // Each query counts this field's stored values whose owning work order,
                    // report-work bill or process is not marked deleted (Deleted = '0'), so values
                    // left on deleted records are ignored; an unrecognized Type leaves Sql empty.
                    if (Info.Type == "WorkBill")
                    {
                        Sql = string.Format("SELECT COUNT(1) FROM Aps_Bill_WorkOrderUserDefinedData  defined WHERE EXISTS(SELECT 1 from Aps_Bill_WorkOrderIndex where BillID=defined.BillID and Deleted='0' ) AND UserDefinedID = @UserDefinedID");
                    }
                    else if (Info.Type == "ReportWork")
                    {
                        Sql = string.Format("SELECT COUNT(1) FROM Aps_Bill_ReportWorkBillUserDefinedData  defined WHERE EXISTS(SELECT 1 from Aps_Bill_ReportWorkBillData where BillID=defined.BillID and Deleted='0' ) AND UserDefinedID = @UserDefinedID");
                    }
                    else if (Info.Type == "Process")
                    {
                        Sql = string.Format("SELECT COUNT(1) FROM Aps_Bas_ProcessUserDefinedData  defined WHERE EXISTS(SELECT 1 from Aps_Bas_Process where ProcessID=defined.ProcessID and Deleted='0' ) AND UserDefinedID = @UserDefinedID");
                    }
                    // COUNT(1) returns a single row, so uCount is the number of such values.
                    var uCount = dbContext.QueryFirstOrDefault<int>(Sql, new
                    {
                        UserDefinedID = Info.UserDefinedID
                    });
                    // Both answers use a SUCCESS code and differ only in the message: Yes when at
                    // least one live record holds a value for the field, No for a count of 0.
                    if (uCount > 0)
                    {
                        return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.SUCCESS, "", "", "Yes");
                    }
                    else
                    {
                        return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.SUCCESS, "", "", "No");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures, such as a database error, are logged and returned as ERROR, which
                // callers must tell apart from a No answer.
                Logger.Error(ex.ToString());
                return new ExecuteResult(Dto.Enum.WeChat.ResCodeEnum.ERROR);
            }
        }
    }
}
