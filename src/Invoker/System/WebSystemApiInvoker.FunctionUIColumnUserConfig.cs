/*
 * Keeps each user's per-screen column settings (whether a column shows and its web width) in
 * Aps_Sys_UserFunctionUIColumnConfig. The insert method seeds missing rows for every active user
 * from the model column table and the work-order user-defined fields. The read method returns one
 * user's columns for a screen, minus columns switched off in Sys_Userconfig. The update method
 * writes display flags for one user or all users and then logs the change. Each method reads its
 * input from Param, opens a connection for the database named in ZTDBName, and turns any exception
 * into an ERROR result.
 */
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.Web.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// web系统接口
    /// </summary>
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        public ExecuteResult WebInsertFunctionUIColumnUserConfig()
        {
            try
            {
                // Deserialization sits inside the try, so malformed Param JSON is logged and
                // returned as an ERROR result rather than thrown.
                PubReqDataModel dataObj = JsonConvert.DeserializeObject<PubReqDataModel>(Param.ToString());
                using (var connection = Manger.Resolve<IDbContextFactory>().CreateDbContext(dataObj.ZTDBName))
                {
                    // Cross-joins every user with IsStop = 0 and Deleted = 0 against every model
                    // column, taking DefaultDisplay and DefaultWebColumnWidth. The second branch
                    // adds every work-order user-defined field under FunctionUI 'WorkOrder' with
                    // Display '1' and an empty width. NOT EXISTS skips (LoginID, FunctionUI,
                    // ColumnID) rows that already exist, so a rerun only fills gaps, and @LoginID
                    // is stamped only as CreateLoginID.
                    string sqlCmd = @"INSERT INTO dbo.Aps_Sys_UserFunctionUIColumnConfig
                                (LoginID, FunctionUI, ColumnID, Display, WebColumnWidth, CreateLoginID, CreateTime, Explain, Comment)
                                SELECT Distinct u.LoginID,mf.FunctionUI,mf.ColumnID,mf.DefaultDisplay,mf.DefaultWebColumnWidth,@LoginID,GETDATE(),'','' FROM dbo.Aps_Sys_User u, Aps_Model_FunctionUIColumn mf where u.IsStop = 0 AND u.Deleted = 0
                                AND NOT EXISTS(SELECT 1 FROM Aps_Sys_UserFunctionUIColumnConfig suf WHERE suf.LoginID = u.LoginID  AND suf.FunctionUI = mf.FunctionUI  AND suf.ColumnID = mf.ColumnID)
                                UNION ALL
                                SELECT Distinct u.LoginID,'WorkOrder',mf.UserDefinedID,'1','',@LoginID,GETDATE(),'','' FROM dbo.Aps_Sys_User u,Aps_Sys_UserDefinedConfig_WorkOrder mf where u.IsStop=0 AND u.Deleted=0
                                AND NOT EXISTS(SELECT 1 FROM Aps_Sys_UserFunctionUIColumnConfig suf WHERE suf.FunctionUI='WorkOrder' AND suf.LoginID=u.LoginID AND suf.ColumnID=mf.UserDefinedID  ); ";
                    connection.Execute(sqlCmd, new { LoginID = dataObj.LoginID });
                    // The SUCCESS result carries no count, so callers cannot tell how many rows
                    // were seeded.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "SUCCESS");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
            }
        }

        public ExecuteResult WebGetFunctionUIColumnUserConfig()
        {
            try
            {
                WebGetFunctionUIColumnUserConfigModel dataObj = JsonConvert.DeserializeObject<WebGetFunctionUIColumnUserConfigModel>(Param.ToString());
                using (var connection = Manger.Resolve<IDbContextFactory>().CreateDbContext(dataObj.ZTDBName))
                {
                    // CASE maps CanHide 1 to disabled 0 and CanHide 0 to disabled 1; any other
                    // CanHide value yields NULL. User-defined fields take MustInput as disabled
                    // and are labelled with the requested FunctionUI whatever screen is asked for.
                    // Because the WHERE filters on uf.LoginID, only columns that already have a
                    // config row for this user come back, so seeding must run first.
                    string sqlCmd = string.Format(@"SELECT mf.FunctionUI,mf.ColumnID,mf.ColumnName,uf.Display,mf.disabled 
                                                FROM (
	                                                SELECT FunctionUI,ColumnID,ColumnName,CASE WHEN CanHide=1 THEN 0 WHEN CanHide=0 THEN 1 END as disabled FROM Aps_Model_FunctionUIColumn where FunctionUI=@FunctionUI
	                                                UNION ALL 
	                                                SELECT @FunctionUI as FunctionUI ,UserDefinedID as ColumnID,UserDefinedName as ColumnName,MustInput as disabled  FROM Aps_Sys_UserDefinedConfig_WorkOrder
                                                ) mf
                                                LEFT JOIN Aps_Sys_UserFunctionUIColumnConfig uf ON mf.ColumnID=uf.ColumnID AND mf.FunctionUI=uf.FunctionUI
                                                WHERE mf.FunctionUI=@FunctionUI AND uf.LoginID=@LoginID ");
                    DataTable dt = new DataTable();
                    dt = connection.QueryDataTable(sqlCmd, new { FunctionUI = dataObj.FunctionUI, LoginID = dataObj.LoginID });
                    // Fetches four on/off switches from Sys_Userconfig and renames each to the
                    // ColumnID it controls, such as IfUseValidDate becoming ValidDate.
                    string sqlCmd1 = @"SELECT 'ErpItem' AS configkey ,Value AS  configvalue FROM Sys_Userconfig WHERE ConfigName IN ('isfreeitem')
                                        UNION ALL
                                        SELECT 'ValidDate' AS configkey, Value AS configvalue FROM Sys_Userconfig WHERE ConfigName IN('IfUseValidDate')
                                        UNION ALL
                                        SELECT 'ProduceDate' AS configkey, Value AS configvalue FROM Sys_Userconfig WHERE ConfigName IN('ifuseproducedate')
                                        UNION ALL
                                        SELECT 'GoodsNumber' AS configkey, Value AS configvalue FROM Sys_Userconfig WHERE ConfigName IN('ifusegoodsnumber')";
                    DataTable dt1 = connection.QueryDataTable(sqlCmd1);
                    // A switch with no Sys_Userconfig row produces no row here, so its column
                    // stays in the result.
                    if (dt1.Rows.Count > 0)
                    {
                        foreach (DataRow dr1 in dt1.Rows)
                        {
                            // Only the exact string "0" hides a column. For example, if
                            // ifusegoodsnumber holds "0", every row whose ColumnID is
                            // 'GoodsNumber' is removed, while a value of "1" or "" leaves it.
                            if (dr1["configkey"].ToString() == "ErpItem" && dr1["configvalue"].ToString() == "0")
                            {
                                // Select returns an array snapshot, so calling Delete inside the
                                // loop does not disturb the enumeration.
                                foreach (DataRow dr in dt.Select("ColumnID='ErpItem'"))
                                {
                                    dr.Delete();
                                }
                                // AcceptChanges removes the rows marked as deleted from the table,
                                // so they are absent from the serialized result.
                                dt.AcceptChanges();
                            }
                            if (dr1["configkey"].ToString() == "ValidDate" && dr1["configvalue"].ToString() == "0")
                            {
                                foreach (DataRow dr in dt.Select("ColumnID='ValidDate'"))
                                {
                                    dr.Delete();
                                }
                                dt.AcceptChanges();
                            }
                            if (dr1["configkey"].ToString() == "ProduceDate" && dr1["configvalue"].ToString() == "0")
                            {
                                foreach (DataRow dr in dt.Select("ColumnID='ProduceDate'"))
                                {
                                    dr.Delete();
                                }
                                dt.AcceptChanges();
                            }
                            if (dr1["configkey"].ToString() == "GoodsNumber" && dr1["configvalue"].ToString() == "0")
                            {
                                foreach (DataRow dr in dt.Select("ColumnID='GoodsNumber'"))
                                {
                                    dr.Delete();
                                }
                                dt.AcceptChanges();
                            }

                        }
                    }
                    // The filtered table is returned under the property name dt.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { dt = dt });
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
            }
        }
        public ExecuteResult WebUpdateFunctionUIColumnUserConfig()
        {
            try
            {
                // SaveConfigToAllUser decides whether each update is limited to this LoginID or
                // applies to every user's row for that column.
                WebUpdateFunctionUIColumnUserConfigModel dataObj = JsonConvert.DeserializeObject<WebUpdateFunctionUIColumnUserConfigModel>(Param.ToString());
                using (var connection = Manger.Resolve<IDbContextFactory>().CreateDbContext(dataObj.ZTDBName))
                {
                    string sqlCmd = string.Empty;
                    // Values are bound by name. For two list items the keys are LoginID,
                    // FunctionUI0, ColumnID0, FunctionUI1 and ColumnID1, and index keeps each
                    // statement pointing at its own pair.
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add("LoginID", dataObj.LoginID);
                    int index = 0;
                    if (dataObj.FunctionUIColumnUserConfigList.Count > 0)
                    {
                        // In this branch the WHERE clause has no LoginID filter, so the column's
                        // setting is overwritten for every user, and @LoginID is used only for
                        // UpdateLoginID.
                        if (dataObj.SaveConfigToAllUser)
                        {
                            foreach (FunctionUIColumnUserConfigData FunctionUIColumnUserConfig in dataObj.FunctionUIColumnUserConfigList)
                            {
                                // Display is inlined as the literal '1' or '0' derived from the
                                // bool; the identifying values go through parameters.
                                string Display = FunctionUIColumnUserConfig.Display ? "1" : "0";
                                sqlCmd += " Update Aps_Sys_UserFunctionUIColumnConfig SET Display ='" + Display + "',UpdateTime=GETDATE(),UpdateLoginID=@LoginID WHERE FunctionUI=@FunctionUI" + index + " AND ColumnID=@ColumnID" + index + "\n";
                                parameters.Add("FunctionUI" + index, FunctionUIColumnUserConfig.FunctionUI);
                                parameters.Add("ColumnID" + index, FunctionUIColumnUserConfig.ColumnID);
                                index++;
                            }
                        }
                        else
                        {
                            foreach (FunctionUIColumnUserConfigData FunctionUIColumnUserConfig in dataObj.FunctionUIColumnUserConfigList)
                            {
                                string Display = FunctionUIColumnUserConfig.Display ? "1" : "0";
                                // Adding LoginID to the WHERE clause limits the change to the
                                // caller's own row; a column with no config row for this user is
                                // left unchanged.
                                sqlCmd += " Update Aps_Sys_UserFunctionUIColumnConfig SET Display ='" + Display + "',UpdateTime=GETDATE(),UpdateLoginID=@LoginID WHERE FunctionUI=@FunctionUI" + index + " AND ColumnID=@ColumnID" + index + " AND LoginID=@LoginID ;\n";
                                parameters.Add("FunctionUI" + index, FunctionUIColumnUserConfig.FunctionUI);
                                parameters.Add("ColumnID" + index, FunctionUIColumnUserConfig.ColumnID);
                                index++;
                            }
                        }
                    }
                    // All generated UPDATE statements are sent as one batch in a single Execute
                    // call on the same connection.
                    connection.Execute(sqlCmd, parameters);
                    // The log entry always records ModuleType WorkOrder and the fixed Content
                    // text, whatever FunctionUI values were updated.
                    SubmitLogReqModel reqModel = new SubmitLogReqModel()
                    {
                        loginid = dataObj.LoginID,
                        OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                        Platform = "Server",
                        IP = "",
                        LogType = "0",
                        OperateType = "6",
                        ModuleType = "WorkOrder",
                        DataID = "",
                        DataCode = "",
                        Content = "操作工单列配置",
                        Comment = "",
                    };
                    // The log is written only after the batch runs, so a failing update skips
                    // logging and falls into the catch.
                    SystemApiInvoker.SubmitLog(connection, reqModel);
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { });
                }
            }
            catch (Exception ex)
            {
                // Any failure, including in logging, returns the same ERROR result, so callers
                // cannot tell whether the updates were applied before the log step failed.
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
            }
        }
    }
}
