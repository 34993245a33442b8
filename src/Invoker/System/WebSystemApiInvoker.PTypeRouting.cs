/*
 * Handles web requests about which routing each product is linked to, and about one process's
 * reporting setup. Each method deserializes Param as JSON into its request model and opens a
 * database context for that model's ZTDBName. ID lists arrive as comma-separated strings and are
 * split inside SQL: each item is wrapped in an X element, the whole string is cast to XML, and the
 * nodes are read back as rows. Each method catches any exception, logs it and returns an ERROR
 * result, so callers get a result code instead of an exception.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Data;
using TelriDor.MiniAppService.Dto.Input.System.Web;


namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Clears RoutingID on every product row whose current RoutingID is in the given list, with
        /// no filter on IsStop or Deleted.
        /// </summary>
        public ExecuteResult WebUpdatePTypeRoutingID()
        {
            try
            {
                var inputobj = JsonConvert.DeserializeObject<WebUpdatePTypeRoutingIDModel>(Param.ToString());
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(inputobj.ZTDBName))
                {
                    // The split turns "R1,R2" into '<X>R1</X><X>R2</X>', which gives the rows R1
                    // and R2. An empty string gives one empty item. An item holding a character
                    // such as '<' or '&' makes the XML cast fail, and that failure ends in the
                    // catch below.
                    string _strSql = $@"WITH SplitCTE AS (
                                                    SELECT Split.a.value('.', 'NVARCHAR(100)') AS RoutingID
                                                    FROM (
                                                        SELECT CAST('<X>'+REPLACE(@RoutingIDs,',','</X><X>')+'</X>' AS XML) AS Val
                                                    ) t 
                                                    CROSS APPLY t.Val.nodes('X') AS Split(a)
                                                )
                                                UPDATE Aps_Bas_PType
                                                SET RoutingID = ''
                                                FROM Aps_Bas_PType p
                                                WHERE RoutingID IN (SELECT RoutingID FROM SplitCTE)";
                    // Whatever Execute returns is passed back unchanged as the result data.
                    var res = dbContext.Execute(_strSql, new { RoutingIDs = inputobj.RoutingIDs});
                    // The result is SUCCESS even when no row matched the list.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "",res );
                }           
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
            
        }

        /// <summary>
        /// Returns the reporter names and report quantity ratio for one process, along with its
        /// user-defined field values. The SQL yields two result sets: first a row with UserStr and
        /// ReportWorkQtyRatio, then the user-defined rows.
        /// </summary>
        public ExecuteResult WebProcessInfo()
        {
            try
            {
                var inputobj = JsonConvert.DeserializeObject<WebProcessInfoModel>(Param.ToString());
                var data = "";
                DataTable[] tb = new DataTable[2];
                DataTable dt = new DataTable();
                string GroupNames = "";
                string ReportWorkQtyRatio = "0";
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(inputobj.ZTDBName))
                {
                    // When the scope is 1, STUFF joins the names of the process's reporters and
                    // drops the leading comma, so ",u1,u2" becomes "u1,u2". Any other scope goes
                    // to the ELSE branch, which returns a fixed label with ratio 1. That includes
                    // NULL, which happens when no undeleted process has this ID.
                    data = $@"DECLARE @ReportWorkScope INT,@ReportWorkQtyRatio NUMERIC(22,8);-- 0 所有人  1 指定人
                                            SELECT @ReportWorkScope = ReportWorkScope,@ReportWorkQtyRatio = ReportWorkQtyRatio FROM dbo.Aps_Bas_Process WHERE ProcessID=@ProcessID AND Deleted='0'
                                            IF @ReportWorkScope = 1
                                            BEGIN
	                                            SELECT t1.ProcessID, STUFF((SELECT ',' + t2.UserName FROM (SELECT us.UserName,Scope.ProcessID FROM Aps_Bas_ProcessReportWorkScope Scope  INNER JOIN dbo.Aps_Sys_User us ON Scope.LoginID = us.LoginID) t2 WHERE t2.ProcessID = t1.ProcessID AND  t1.ProcessID=@ProcessID FOR XML PATH('')), 
	                                            1, 1, '') AS UserStr,dbo.FN_Aps_NumberClearZero(@ReportWorkQtyRatio) AS ReportWorkQtyRatio  FROM (SELECT us.UserName,Scope.ProcessID FROM Aps_Bas_ProcessReportWorkScope Scope  INNER JOIN dbo.Aps_Sys_User us ON Scope.LoginID = us.LoginID WHERE  Scope.ProcessID=@ProcessID) t1
	                                             GROUP BY t1.ProcessID
                                            END
                                            ELSE
                                            BEGIN
                                            SELECT @ProcessID AS ProcessID ,'所有人'AS  UserStr,1 AS ReportWorkQtyRatio
                                            END;
                                            SELECT SI.UserDefinedName,UD.UserDefinedID,UD.UserDefinedValue FROM dbo.Aps_Sys_UserDefinedConfig_Process SI INNER JOIN Aps_Bas_ProcessUserDefinedData UD ON UD.UserDefinedID = SI.UserDefinedID  WHERE UD.ProcessID=@ProcessID";
                    // ExecuteProcedureEx returns one DataTable per result set, so tb[0] holds the
                    // scope row and tb[1] holds the user-defined fields.
                    tb = dbContext.ExecuteProcedureEx(data, new { ProcessID = inputobj.ProcessID });

                    if (tb.Length > 0)
                    {
                        // Row 0 is read only when present. When the scope is 1 but no reporters
                        // are set, the grouped query returns no rows and the defaults are kept.
                        if (tb[0].Rows.Count > 0)
                        {
                            GroupNames = tb[0].Rows[0]["UserStr"].ToString();
                            ReportWorkQtyRatio = tb[0].Rows[0]["ReportWorkQtyRatio"].ToString();
                        }
                        // The second result set is returned as UserDefinedDataTable and is empty
                        // when the process has no user-defined data.
                        dt = tb[1];
                    }
                    else
                    {
                        // With no tables returned, the values are reset to the same defaults they
                        // started with, and dt stays an empty table.
                        GroupNames = "";
                        ReportWorkQtyRatio = "0";
                    }
                }
                    // The ratio is returned as text. It is "0" when no row was read.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { GroupNames = GroupNames, ReportWorkQtyRatio = ReportWorkQtyRatio ,UserDefinedDataTable = dt });
            }
            catch (Exception ex)
            {
                // The error payload carries the default names and ratio but no
                // UserDefinedDataTable.
                string GroupNames = "";
                string ReportWorkQtyRatio = "0";
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "","",new { GroupNames = GroupNames, ReportWorkQtyRatio = ReportWorkQtyRatio });
            }

        }
        /// <summary>
        /// Reports which of the given products already have a routing, counting only active,
        /// undeleted products with a non-empty RoutingID. The result text is "success" when none
        /// match; otherwise it is their names joined by commas. The code is SUCCESS in both cases,
        /// so callers must compare the text.
        /// </summary>
        public ExecuteResult WebGetPTypesRoutingState()
        {
            try
            {
                
                var inputobj = JsonConvert.DeserializeObject<WebGetPTypesRoutingStateModel>(Param.ToString());
                var data = new DataTable();
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(inputobj.ZTDBName))
                {
                    // Example: for NewPTypeIDs "1,2" where only product 2 has a RoutingID,
                    // @PTypeNames holds product 2's name. If neither has one, STUFF over no rows
                    // gives NULL and the query returns 'success'.
                    string _strSql = $@"
DECLARE @PTypeNames NVARCHAR(MAX);

WITH SplitCTE_New AS (
    SELECT Split.a.value('.', 'NVARCHAR(100)') AS PTypeID
    FROM (
        SELECT CAST('<X>'+REPLACE(@NewPTypeIDs,',','</X><X>')+'</X>' AS XML) AS Val
    ) t 
    CROSS APPLY t.Val.nodes('X') AS Split(a)
)
SELECT @PTypeNames = STUFF((
    SELECT ',' + p.PTypeName
    FROM Aps_Bas_PType p
    INNER JOIN SplitCTE_New s ON p.PTypeID = s.PTypeID  
    WHERE 
        p.IsStop = 0   
        AND p.Deleted = 0
        AND NOT (p.RoutingID IS NULL OR p.RoutingID = '')
    FOR XML PATH('')
), 1, 1, '');

IF @PTypeNames IS NULL OR @PTypeNames = ''
BEGIN
    SELECT 'success' AS Result;
END
ELSE
BEGIN
    SELECT @PTypeNames AS Result;
END;
            ";
                    // QueryFirstOrDefault<string> reads the first column of the first row, which
                    // is the single Result value.
                    string _data = dbContext.QueryFirstOrDefault<string>(_strSql, new { NewPTypeIDs = inputobj.NewPTypeIDs });

                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", _data);
                }
                    
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
            
        }

        /// <summary>
        /// Links the products in NewPTypeIDs to RoutingID and unlinks those in OldPTypeIDs. It
        /// refuses the whole request when any listed new product is active, undeleted and already
        /// tied to a different routing.
        /// </summary>
        public ExecuteResult WebUpdatePTypesRoutingID()
        {
            try
            {
                var inputobj = JsonConvert.DeserializeObject<WebUpdatePTypesRoutingIDModel>(Param.ToString());
                var data = new DataTable();
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(inputobj.ZTDBName))
                {
                    // The check counts new products whose RoutingID is set and differs from
                    // @RoutingID. Products already on @RoutingID pass the check and stay as they
                    // are, because the update only fills empty RoutingIDs. Old IDs are cleared
                    // after the assignment, so an ID that appears in both lists ends with an empty
                    // RoutingID.
                    string _strSql = $@"
                -- 检查关联条件
                DECLARE @IsValid int = 0;
                WITH SplitCTE_New AS (
                    SELECT Split.a.value('.', 'NVARCHAR(100)') AS PTypeID
                    FROM (
                        SELECT CAST('<X>'+REPLACE(@NewPTypeIDs,',','</X><X>')+'</X>' AS XML) AS Val
                    ) t 
                    CROSS APPLY t.Val.nodes('X') AS Split(a)
                )
                SELECT @IsValid = COUNT(*) 
                FROM Aps_Bas_PType p
                INNER JOIN SplitCTE_New s ON p.PTypeID = s.PTypeID  
                WHERE 
                    p.IsStop = 0   
                    AND p.Deleted = 0
                    AND NOT (p.RoutingID = @RoutingID OR p.RoutingID IS NULL OR p.RoutingID = '');

                -- 如果关联条件不满足，直接返回错误信息
                IF @IsValid > 0
                BEGIN
                    SELECT '关联失败，列表里的商品已关联其他工艺路线' AS Result;
                END
                ELSE
                BEGIN
                    BEGIN TRANSACTION; 
                    WITH SplitCTE_New AS (
                        SELECT Split.a.value('.', 'NVARCHAR(100)') AS PTypeID
                        FROM (
                            SELECT CAST('<X>'+REPLACE(@NewPTypeIDs,',','</X><X>')+'</X>' AS XML) AS Val
                        ) t 
                        CROSS APPLY t.Val.nodes('X') AS Split(a)
                    )
                    UPDATE Aps_Bas_PType
                    SET RoutingID = @RoutingID
                    FROM Aps_Bas_PType p
                    INNER JOIN SplitCTE_New s ON p.PTypeID = s.PTypeID  
                    WHERE 
                        p.IsStop = 0   
                        AND p.Deleted = 0
                        AND (p.RoutingID IS NULL OR p.RoutingID = '');

                    WITH SplitCTE_Old AS (
                        SELECT Split.a.value('.', 'NVARCHAR(100)') AS PTypeID
                        FROM (
                            SELECT CAST('<X>'+REPLACE(@OldPTypeIDs,',','</X><X>')+'</X>' AS XML) AS Val
                        ) t 
                        CROSS APPLY t.Val.nodes('X') AS Split(a)
                    )
                    UPDATE Aps_Bas_PType
                    SET RoutingID = ''
                    FROM Aps_Bas_PType p
                    INNER JOIN SplitCTE_Old s ON p.PTypeID = s.PTypeID  
                    WHERE 
                        p.IsStop = 0   
                        AND p.Deleted = 0;  
                    COMMIT TRANSACTION;
                    SELECT 'success' AS Result;
                END;
            ";
                    // Both branches of the script end by selecting one Result string, and
                    // QueryFirstOrDefault returns that string.
                    string _data = dbContext.QueryFirstOrDefault<string>(_strSql, new { NewPTypeIDs = inputobj.NewPTypeIDs,OldPTypeIDs = inputobj.OldPTypeIDs, RoutingID = inputobj.RoutingID });
                    // Only the exact text "success" counts as done. The refusal message is
                    // returned as data with an ERROR code.
                    if (_data == "success")
                    {
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "success");
                    }
                    else
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "", "", _data);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }

        }
    }
}
