-- Functions and procedures the code calls (FN_Aps_*, PR_Aps_*), in T-SQL for SQL Server.
-- Each one has the parameters and the result columns its callers use. The SQLite stand-in cannot
-- run this script; there the first batch fails and InitWLTS3DB rolls the script back.
-- Functions come first because the procedures use them.

-- FN_Aps_NumberClearZero: a number as text without trailing zeros after the decimal point
-- ('12.50000000' -> '12.5', '3.000' -> '3'). Callers also pass text that is not a number (a
-- pricing way, a date); such text, and NULL, is returned unchanged.
CREATE FUNCTION dbo.FN_Aps_NumberClearZero (@Value NVARCHAR(100))
RETURNS NVARCHAR(100)
AS
BEGIN
    DECLARE @Text NVARCHAR(100)
    SET @Text = LTRIM(RTRIM(@Value))
    IF @Text IS NULL OR CHARINDEX('.', @Text) = 0 OR ISNUMERIC(@Text) = 0 OR @Text LIKE '%[^0-9.+-]%'
        RETURN @Text
    WHILE RIGHT(@Text, 1) = '0'
        SET @Text = LEFT(@Text, LEN(@Text) - 1)
    IF RIGHT(@Text, 1) = '.'
        SET @Text = LEFT(@Text, LEN(@Text) - 1)
    IF @Text IN ('', '-', '+', '-0')
        SET @Text = '0'
    RETURN @Text
END
GO

-- FN_Aps_SwapperAuxUnitQty: a base-unit quantity spelled out in the product's units, largest unit
-- first, e.g. 25 with a box of 12 gives '2box1pcs'. Units come from Aps_Bas_PTypeUnit (UnitRate =
-- base units per unit, IsDefault = 1 marks the base unit) and their names from Aps_Bas_Unit.
CREATE FUNCTION dbo.FN_Aps_SwapperAuxUnitQty (@Qty VARCHAR(30), @PTypeID NVARCHAR(50))
RETURNS NVARCHAR(500)
AS
BEGIN
    DECLARE @Rest DECIMAL(22,8), @Sign NVARCHAR(1), @Result NVARCHAR(500), @BaseName NVARCHAR(100),
            @Rate DECIMAL(22,8), @LastRate DECIMAL(22,8), @UnitName NVARCHAR(100), @Count DECIMAL(22,8)
    IF @Qty IS NULL OR ISNUMERIC(@Qty) = 0 OR @Qty LIKE '%[^0-9. +-]%'
        RETURN ''
    SET @Rest = CAST(@Qty AS DECIMAL(22,8))
    SET @Sign = ''
    IF @Rest < 0
    BEGIN
        SET @Sign = '-'
        SET @Rest = -@Rest
    END
    SET @Result = ''

    SELECT TOP 1 @BaseName = u.UnitName
    FROM dbo.Aps_Bas_PTypeUnit pu
    INNER JOIN dbo.Aps_Bas_Unit u ON pu.UnitID = u.UnitID
    WHERE pu.PTypeID = @PTypeID AND pu.IsDefault = 1

    SELECT TOP 1 @Rate = pu.UnitRate, @UnitName = u.UnitName
    FROM dbo.Aps_Bas_PTypeUnit pu
    INNER JOIN dbo.Aps_Bas_Unit u ON pu.UnitID = u.UnitID
    WHERE pu.PTypeID = @PTypeID AND pu.IsStop = 0 AND pu.IsDefault = 0 AND pu.UnitRate > 1
    ORDER BY pu.UnitRate DESC

    WHILE @Rate IS NOT NULL
    BEGIN
        SET @Count = FLOOR(@Rest / @Rate)
        IF @Count > 0
        BEGIN
            SET @Result = @Result + dbo.FN_Aps_NumberClearZero(@Count) + ISNULL(@UnitName, '')
            SET @Rest = @Rest - @Count * @Rate
        END
        SET @LastRate = @Rate
        SET @Rate = NULL
        SELECT TOP 1 @Rate = pu.UnitRate, @UnitName = u.UnitName
        FROM dbo.Aps_Bas_PTypeUnit pu
        INNER JOIN dbo.Aps_Bas_Unit u ON pu.UnitID = u.UnitID
        WHERE pu.PTypeID = @PTypeID AND pu.IsStop = 0 AND pu.IsDefault = 0 AND pu.UnitRate > 1
          AND pu.UnitRate < @LastRate
        ORDER BY pu.UnitRate DESC
    END

    IF @Rest > 0 OR @Result = ''
        SET @Result = @Result + dbo.FN_Aps_NumberClearZero(@Rest) + ISNULL(@BaseName, '')
    RETURN @Sign + @Result
END
GO

-- PR_Aps_GetBillCode: the next bill code of a bill type, built as Utils.GetBillCode builds it:
-- prefix + separator + date part + separator + serial number. The settings are the BillCode_* keys
-- (Aps_Model_ConfigData, overridden by Aps_Sys_ConfigData); the serial number is counted in
-- Aps_Sys_BillCode_Seed per bill type and period. WorkType '2' takes the number (saves the
-- counter); any other WorkType only shows the next number.
CREATE PROCEDURE dbo.PR_Aps_GetBillCode
    @BillType NVARCHAR(50),
    @WorkType NVARCHAR(10),
    @BillCode NVARCHAR(100) OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Prefix NVARCHAR(50), @Separator NVARCHAR(10), @DateAccuracy NVARCHAR(50),
            @DateSeparator NVARCHAR(50), @TimeSeparator NVARCHAR(50), @NumberLength NVARCHAR(50),
            @NumberRule NVARCHAR(50), @Length INT, @Now DATETIME, @FlowDate NVARCHAR(50),
            @DatePart NVARCHAR(50), @Seed INT, @SeedText NVARCHAR(20)

    SELECT @Prefix = Code_Prefix, @Separator = Code_Separator FROM dbo.Aps_Sys_BillName WHERE BillType = @BillType

    SELECT @DateAccuracy = ConfigValue FROM dbo.Aps_Model_ConfigData WHERE ConfigKey = 'BillCode_DateAccuracy'
    SELECT @DateAccuracy = ConfigValue FROM dbo.Aps_Sys_ConfigData WHERE ConfigKey = 'BillCode_DateAccuracy'
    SELECT @DateSeparator = ConfigValue FROM dbo.Aps_Model_ConfigData WHERE ConfigKey = 'BillCode_DateSeparator'
    SELECT @DateSeparator = ConfigValue FROM dbo.Aps_Sys_ConfigData WHERE ConfigKey = 'BillCode_DateSeparator'
    SELECT @TimeSeparator = ConfigValue FROM dbo.Aps_Model_ConfigData WHERE ConfigKey = 'BillCode_TimeSeparator'
    SELECT @TimeSeparator = ConfigValue FROM dbo.Aps_Sys_ConfigData WHERE ConfigKey = 'BillCode_TimeSeparator'
    SELECT @NumberLength = ConfigValue FROM dbo.Aps_Model_ConfigData WHERE ConfigKey = 'BillCode_NumberLength'
    SELECT @NumberLength = ConfigValue FROM dbo.Aps_Sys_ConfigData WHERE ConfigKey = 'BillCode_NumberLength'
    SELECT @NumberRule = ConfigValue FROM dbo.Aps_Model_ConfigData WHERE ConfigKey = 'BillCode_NumberIncreaseRule'
    SELECT @NumberRule = ConfigValue FROM dbo.Aps_Sys_ConfigData WHERE ConfigKey = 'BillCode_NumberIncreaseRule'

    SET @Prefix = ISNULL(@Prefix, '')
    SET @Separator = ISNULL(@Separator, '')
    SET @DateSeparator = CASE WHEN @DateSeparator IN ('-', '/') THEN @DateSeparator ELSE '' END
    SET @TimeSeparator = CASE WHEN @TimeSeparator IN ('-', '/') THEN @TimeSeparator ELSE '' END
    SET @Length = CASE WHEN @NumberLength <> '' AND @NumberLength NOT LIKE '%[^0-9]%' THEN CAST(@NumberLength AS INT) ELSE 0 END
    SET @Now = GETDATE()

    -- the period the serial number counts in
    SET @FlowDate = CASE @NumberRule
                        WHEN 'Year' THEN CONVERT(VARCHAR(4), @Now, 120)
                        WHEN 'Month' THEN CONVERT(VARCHAR(7), @Now, 120)
                        WHEN 'Day' THEN CONVERT(VARCHAR(10), @Now, 120)
                        ELSE '' END

    -- the date part of the code
    SET @DatePart = REPLACE(CONVERT(VARCHAR(10), @Now, 120), '-', @DateSeparator)
    IF @DateAccuracy = 'Hour'
        SET @DatePart = @DatePart + @Separator + LEFT(CONVERT(VARCHAR(8), @Now, 108), 2)
    ELSE IF @DateAccuracy = 'Minute'
        SET @DatePart = @DatePart + @Separator + REPLACE(LEFT(CONVERT(VARCHAR(8), @Now, 108), 5), ':', @TimeSeparator)
    ELSE IF @DateAccuracy = 'Second'
        SET @DatePart = @DatePart + @Separator + REPLACE(CONVERT(VARCHAR(8), @Now, 108), ':', @TimeSeparator)
    ELSE IF ISNULL(@DateAccuracy, '') <> 'Day'
        SET @DatePart = ''

    IF NOT EXISTS (SELECT 1 FROM dbo.Aps_Sys_BillCode_Seed WHERE BillType = @BillType AND FlowDate = @FlowDate)
        INSERT INTO dbo.Aps_Sys_BillCode_Seed (BillType, FlowDate, Seed) VALUES (@BillType, @FlowDate, 0)

    IF @WorkType = '2'
        UPDATE dbo.Aps_Sys_BillCode_Seed SET @Seed = Seed = ISNULL(Seed, 0) + 1
        WHERE BillType = @BillType AND FlowDate = @FlowDate
    ELSE
        SELECT @Seed = ISNULL(Seed, 0) + 1 FROM dbo.Aps_Sys_BillCode_Seed
        WHERE BillType = @BillType AND FlowDate = @FlowDate

    SET @SeedText = CAST(@Seed AS NVARCHAR(20))
    IF LEN(@SeedText) < @Length
        SET @SeedText = RIGHT(REPLICATE('0', @Length) + @SeedText, @Length)

    SET @BillCode = @Prefix + @Separator + @DatePart + @Separator + @SeedText
    RETURN 0
END
GO

-- PR_Aps_CheckTaskWorkOrder: recounts a work order after its report bills changed (added, edited,
-- audited, unaudited, deleted). Every task of the work order gets the good and defective
-- quantities of its audited, undeleted report bills; its progress (CompleteBaseQty) includes the
-- defective quantity when the setting WorkOrderProcessScheduleIncludeDefects is 'true'. A task
-- whose progress reaches the plan is finished (BillState 9, Complete 1); a finished-by-progress
-- task that falls below the plan runs again (BillState 1). The work order takes the quantities of
-- its last process and the wages of its audited report bills, and is finished when all its tasks
-- are complete. @ReportWorkBillId is accepted for the callers and not needed.
CREATE PROCEDURE dbo.PR_Aps_CheckTaskWorkOrder
    @WorkOrderBillId VARCHAR(100),
    @TaskBillId VARCHAR(100),
    @ReportWorkBillId VARCHAR(500) = ''
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @IncludeDefects NVARCHAR(100)

    IF ISNULL(@WorkOrderBillId, '') = ''
        SELECT @WorkOrderBillId = WorkOrderBillID FROM dbo.Aps_Bill_TaskIndex WHERE BillID = @TaskBillId

    SELECT @IncludeDefects = ConfigValue FROM dbo.Aps_Sys_ConfigData WHERE ConfigKey = 'WorkOrderProcessScheduleIncludeDefects'

    UPDATE t SET
        GoodBaseQty = ISNULL(r.GoodBaseQty, 0),
        DefectsBaseQty = ISNULL(r.DefectsBaseQty, 0)
    FROM dbo.Aps_Bill_TaskIndex t
    LEFT JOIN (SELECT TaskBillID, SUM(GoodBaseQty) AS GoodBaseQty, SUM(DefectsBaseQty) AS DefectsBaseQty
               FROM dbo.Aps_Bill_ReportWorkBillData
               WHERE WorkOrderBillID = @WorkOrderBillId AND Deleted = 0 AND BillAudit = 1
               GROUP BY TaskBillID) r ON r.TaskBillID = t.BillID
    WHERE t.WorkOrderBillID = @WorkOrderBillId AND t.Deleted = 0

    UPDATE dbo.Aps_Bill_TaskIndex
    SET CompleteBaseQty = CASE WHEN @IncludeDefects = 'true' THEN GoodBaseQty + DefectsBaseQty ELSE GoodBaseQty END
    WHERE WorkOrderBillID = @WorkOrderBillId AND Deleted = 0

    UPDATE dbo.Aps_Bill_TaskIndex
    SET Complete = 1, BillState = 9,
        RealityBeginTime = ISNULL(RealityBeginTime, GETDATE()), RealityEndTime = ISNULL(RealityEndTime, GETDATE())
    WHERE WorkOrderBillID = @WorkOrderBillId AND Deleted = 0 AND BillState IN (0, 1)
      AND CompleteBaseQty > 0 AND CompleteBaseQty >= PlanBaseQty

    UPDATE dbo.Aps_Bill_TaskIndex
    SET Complete = 0, BillState = 1, RealityEndTime = NULL
    WHERE WorkOrderBillID = @WorkOrderBillId AND Deleted = 0 AND BillState = 9 AND Complete = 1
      AND NOT (CompleteBaseQty > 0 AND CompleteBaseQty >= PlanBaseQty)

    UPDATE dbo.Aps_Bill_TaskIndex
    SET BillState = 1, RealityBeginTime = ISNULL(RealityBeginTime, GETDATE())
    WHERE WorkOrderBillID = @WorkOrderBillId AND Deleted = 0 AND BillState = 0 AND CompleteBaseQty > 0

    UPDATE dbo.Aps_Bill_WorkOrderIndex SET
        GoodBaseQty = ISNULL((SELECT SUM(t.GoodBaseQty) FROM dbo.Aps_Bill_TaskIndex t
                              INNER JOIN dbo.Aps_Bill_WorkOrderProcessBody b ON b.DetailID = t.WorkOrderDetailID AND b.BillID = t.WorkOrderBillID
                              WHERE t.WorkOrderBillID = @WorkOrderBillId AND t.Deleted = 0 AND b.LastProcess = 1), 0),
        DefectsBaseQty = ISNULL((SELECT SUM(t.DefectsBaseQty) FROM dbo.Aps_Bill_TaskIndex t
                                 INNER JOIN dbo.Aps_Bill_WorkOrderProcessBody b ON b.DetailID = t.WorkOrderDetailID AND b.BillID = t.WorkOrderBillID
                                 WHERE t.WorkOrderBillID = @WorkOrderBillId AND t.Deleted = 0 AND b.LastProcess = 1), 0),
        CompleteBaseQty = ISNULL((SELECT SUM(t.CompleteBaseQty) FROM dbo.Aps_Bill_TaskIndex t
                                  INNER JOIN dbo.Aps_Bill_WorkOrderProcessBody b ON b.DetailID = t.WorkOrderDetailID AND b.BillID = t.WorkOrderBillID
                                  WHERE t.WorkOrderBillID = @WorkOrderBillId AND t.Deleted = 0 AND b.LastProcess = 1), 0),
        WagesTotal = ISNULL((SELECT SUM(WagesTotal) FROM dbo.Aps_Bill_ReportWorkBillData
                             WHERE WorkOrderBillID = @WorkOrderBillId AND Deleted = 0 AND BillAudit = 1), 0)
    WHERE BillID = @WorkOrderBillId

    UPDATE dbo.Aps_Bill_WorkOrderIndex
    SET BillState = 1, RealityBeginTime = ISNULL(RealityBeginTime, GETDATE())
    WHERE BillID = @WorkOrderBillId AND Deleted = 0 AND BillState = 0
      AND EXISTS (SELECT 1 FROM dbo.Aps_Bill_TaskIndex WHERE WorkOrderBillID = @WorkOrderBillId AND Deleted = 0 AND BillState IN (1, 9))

    UPDATE dbo.Aps_Bill_WorkOrderIndex
    SET BillState = 9, CompletionTime = GETDATE(),
        RealityBeginTime = ISNULL(RealityBeginTime, GETDATE()), RealityEndTime = ISNULL(RealityEndTime, GETDATE())
    WHERE BillID = @WorkOrderBillId AND Deleted = 0 AND BillState IN (0, 1)
      AND EXISTS (SELECT 1 FROM dbo.Aps_Bill_TaskIndex WHERE WorkOrderBillID = @WorkOrderBillId AND Deleted = 0)
      AND NOT EXISTS (SELECT 1 FROM dbo.Aps_Bill_TaskIndex WHERE WorkOrderBillID = @WorkOrderBillId AND Deleted = 0 AND Complete = 0)

    UPDATE dbo.Aps_Bill_WorkOrderIndex
    SET BillState = 1, CompletionTime = NULL, RealityEndTime = NULL
    WHERE BillID = @WorkOrderBillId AND Deleted = 0 AND BillState = 9
      AND EXISTS (SELECT 1 FROM dbo.Aps_Bill_TaskIndex WHERE WorkOrderBillID = @WorkOrderBillId AND Deleted = 0 AND BillState IN (0, 1))

    RETURN 0
END
GO

-- PR_Aps_TaskBillSubmit: creates one task (Aps_Bill_TaskIndex) for every process row of a
-- submitted work order that has no task yet, with a new task bill code, and copies the process's
-- report-work scope to the task. The task takes its plan from the process row (plan times fall
-- back to the work order's) and keeps EditTaskBillID, which the edit path of the work order uses.
-- Assigned workers are attached by the caller afterwards.
CREATE PROCEDURE dbo.PR_Aps_TaskBillSubmit
    @BillID NVARCHAR(50),
    @CreateLoginID NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @DetailID NVARCHAR(50), @TaskBillID NVARCHAR(50), @TaskBillCode NVARCHAR(100)

    DECLARE DetailCursor CURSOR LOCAL FAST_FORWARD FOR
        SELECT b.DetailID
        FROM dbo.Aps_Bill_WorkOrderProcessBody b
        WHERE b.BillID = @BillID
          AND NOT EXISTS (SELECT 1 FROM dbo.Aps_Bill_TaskIndex t
                          WHERE t.WorkOrderBillID = @BillID AND t.WorkOrderDetailID = b.DetailID AND t.Deleted = 0)
        ORDER BY b.SortNum

    OPEN DetailCursor
    FETCH NEXT FROM DetailCursor INTO @DetailID
    WHILE @@FETCH_STATUS = 0
    BEGIN
        SET @TaskBillID = LEFT(CAST(NEWID() AS VARCHAR(50)), 18)
        SET @TaskBillCode = NULL
        EXEC dbo.PR_Aps_GetBillCode 'Taskbill', '2', @TaskBillCode OUTPUT

        INSERT INTO dbo.Aps_Bill_TaskIndex
            (BillID, BillCode, BillDate, ProductPTypeID, WorkOrderBillID, WorkOrderDetailID, EditTaskBillID,
             TaskSource, TaskProcessID, ReportWorkScope, PlanBaseQty, GoodBaseQty, DefectsBaseQty, CompleteBaseQty,
             Complete, PlanBeginTime, PlanEndTime, BillPriority, BillDistributedState, BillState, BillStatus,
             CreateLoginID, CreateTime, UpdateLoginID, Deleted, DeleteLoginID, Explain, Comment)
        SELECT @TaskBillID, @TaskBillCode, CONVERT(VARCHAR(10), GETDATE(), 120), w.ProductPTypeID, @BillID, b.DetailID,
               ISNULL(b.EditTaskBillID, ''), ISNULL(b.TaskSource, 0), b.TaskProcessID, ISNULL(p.ReportWorkScope, 0),
               b.PlanBaseQty, 0, 0, 0, 0, ISNULL(b.PlanBeginTime, w.PlanBeginTime), ISNULL(b.PlanEndTime, w.PlanEndTime),
               0, 0, 0, 2, @CreateLoginID, GETDATE(), '', 0, '', '', ISNULL(b.Comment, '')
        FROM dbo.Aps_Bill_WorkOrderProcessBody b
        INNER JOIN dbo.Aps_Bill_WorkOrderIndex w ON w.BillID = b.BillID
        LEFT JOIN dbo.Aps_Bas_Process p ON p.ProcessID = b.TaskProcessID
        WHERE b.BillID = @BillID AND b.DetailID = @DetailID

        INSERT INTO dbo.Aps_Bill_TaskReportWorkScope (BillID, LoginID, CreateTime, Comment)
        SELECT @TaskBillID, s.LoginID, GETDATE(), s.Comment
        FROM dbo.Aps_Bas_ProcessReportWorkScope s
        INNER JOIN dbo.Aps_Bill_WorkOrderProcessBody b ON b.TaskProcessID = s.ProcessID
        WHERE b.BillID = @BillID AND b.DetailID = @DetailID

        FETCH NEXT FROM DetailCursor INTO @DetailID
    END
    CLOSE DetailCursor
    DEALLOCATE DetailCursor

    RETURN 0
END
GO

-- PR_Aps_UpdateWorkOrderData: refreshes a work order's figures from its own data: the issued and
-- returned quantities of its BOM rows from the undeleted material bills, then the task and work
-- order quantities (PR_Aps_CheckTaskWorkOrder). Result: ReturnCode (1 = done) and ErrorMessage.
CREATE PROCEDURE dbo.PR_Aps_UpdateWorkOrderData
    @BillID NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @TaskBillID NVARCHAR(50)

    IF NOT EXISTS (SELECT 1 FROM dbo.Aps_Bill_WorkOrderIndex WHERE BillID = @BillID AND Deleted = 0)
    BEGIN
        SELECT 0 AS ReturnCode, 'The work order does not exist or has been deleted.' AS ErrorMessage
        RETURN 0
    END

    UPDATE m SET
        MaterialBaseQty = ISNULL((SELECT SUM(b.BaseQty) FROM dbo.Aps_Bill_MaterialBillBody b
                                  INNER JOIN dbo.Aps_Bill_MaterialBillIndex h ON b.BillID = h.BillID
                                  WHERE h.BillType = 'MaterialBill' AND h.WorkOrderBillID = @BillID
                                    AND h.Deleted = 0 AND b.Deleted = 0 AND b.MaterialDetailID = m.SysID), 0),
        MaterialBackBaseQty = ISNULL((SELECT SUM(b.BaseQty) FROM dbo.Aps_Bill_MaterialBillBody b
                                      INNER JOIN dbo.Aps_Bill_MaterialBillIndex h ON b.BillID = h.BillID
                                      WHERE h.BillType = 'MaterialBackBill' AND h.WorkOrderBillID = @BillID
                                        AND h.Deleted = 0 AND b.Deleted = 0 AND b.MaterialDetailID = m.SysID), 0)
    FROM dbo.Aps_Bill_WorkOrderBomMaterials m
    WHERE m.BillID = @BillID

    SELECT TOP 1 @TaskBillID = BillID FROM dbo.Aps_Bill_TaskIndex WHERE WorkOrderBillID = @BillID AND Deleted = 0
    EXEC dbo.PR_Aps_CheckTaskWorkOrder @BillID, @TaskBillID, ''

    SELECT 1 AS ReturnCode, '' AS ErrorMessage
    RETURN 0
END
GO

-- PR_Aps_SubmitCompletionBill: would create the ERP completion receipt (Bill_SelfMadeIndex and its
-- detail tables) for a work order. The columns of those ERP tables are not known to this project,
-- so no ERP bill is written: the result row reports the failure (returnvalue 0), and the caller
-- marks its Aps_Bill_ErpGenerateCompletionBill row as failed with this message.
-- Result: returnvalue (1 = success), erpbillid, errormsg.
CREATE PROCEDURE dbo.PR_Aps_SubmitCompletionBill
    @billid NVARCHAR(50),
    @goodbaseqty DECIMAL(22,8),
    @defectsbaseqty DECIMAL(22,8),
    @wagestotal DECIMAL(22,8),
    @loginid NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON
    SELECT 0 AS returnvalue, 0 AS erpbillid,
           'Creating the ERP completion receipt is not available on this server.' AS errormsg
    RETURN 0
END
GO

-- PR_Aps_SubmitErpMaterialBackBillData: would send a material requisition or return bill to the
-- ERP. As with the completion receipt, the ERP bill tables are not known to this project, so the
-- bill stays local (ErpBillStatus 0) and the result row reports the failure.
-- Result: ReturnValue (1 = success), BillNumberId (ERP bill id), ErrorMsg.
CREATE PROCEDURE dbo.PR_Aps_SubmitErpMaterialBackBillData
    @billid NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON
    SELECT 0 AS ReturnValue, 0 AS BillNumberId,
           'Sending material bills to the ERP is not available on this server.' AS ErrorMsg
    RETURN 0
END
GO

-- PR_Aps_DeletedMaterialBackBillData: deletes a material requisition or return bill. The bill and
-- its rows are marked deleted (the caller still reads the bill code afterwards), and the issued and
-- returned quantities of the work order's BOM rows are counted again. A bill already sent to the
-- ERP (ErpBillStatus 1) is left alone, because its ERP copy cannot be deleted from here.
-- Result: ReturnValue (1 = deleted), BillStatus (ERP side done), AppBillStatus (local side done),
-- ErrorMsg.
CREATE PROCEDURE dbo.PR_Aps_DeletedMaterialBackBillData
    @billid NVARCHAR(50),
    @loginid NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @WorkOrderBillID NVARCHAR(50), @ErpBillStatus INT

    SELECT @WorkOrderBillID = WorkOrderBillID, @ErpBillStatus = ISNULL(ErpBillStatus, 0)
    FROM dbo.Aps_Bill_MaterialBillIndex
    WHERE BillID = @billid AND Deleted = 0

    IF @ErpBillStatus IS NULL
    BEGIN
        SELECT 0 AS ReturnValue, 0 AS BillStatus, 0 AS AppBillStatus,
               'The bill does not exist or has been deleted.' AS ErrorMsg
        RETURN 0
    END

    IF @ErpBillStatus = 1
    BEGIN
        SELECT 0 AS ReturnValue, 0 AS BillStatus, 0 AS AppBillStatus,
               'The bill has been sent to the ERP; deleting its ERP copy is not available on this server.' AS ErrorMsg
        RETURN 0
    END

    UPDATE dbo.Aps_Bill_MaterialBillIndex SET Deleted = 1, UpdateLoginID = @loginid WHERE BillID = @billid
    UPDATE dbo.Aps_Bill_MaterialBillBody SET Deleted = 1 WHERE BillID = @billid

    UPDATE m SET
        MaterialBaseQty = ISNULL((SELECT SUM(b.BaseQty) FROM dbo.Aps_Bill_MaterialBillBody b
                                  INNER JOIN dbo.Aps_Bill_MaterialBillIndex h ON b.BillID = h.BillID
                                  WHERE h.BillType = 'MaterialBill' AND h.WorkOrderBillID = @WorkOrderBillID
                                    AND h.Deleted = 0 AND b.Deleted = 0 AND b.MaterialDetailID = m.SysID), 0),
        MaterialBackBaseQty = ISNULL((SELECT SUM(b.BaseQty) FROM dbo.Aps_Bill_MaterialBillBody b
                                      INNER JOIN dbo.Aps_Bill_MaterialBillIndex h ON b.BillID = h.BillID
                                      WHERE h.BillType = 'MaterialBackBill' AND h.WorkOrderBillID = @WorkOrderBillID
                                        AND h.Deleted = 0 AND b.Deleted = 0 AND b.MaterialDetailID = m.SysID), 0)
    FROM dbo.Aps_Bill_WorkOrderBomMaterials m
    WHERE m.BillID = @WorkOrderBillID

    SELECT 1 AS ReturnValue, 1 AS BillStatus, 1 AS AppBillStatus, '' AS ErrorMsg
    RETURN 0
END
GO

-- The four sync procedures copy the ERP's basic records into the plug-in's tables: rows new in the
-- ERP are added (their plug-in id is the ERP id as text), and rows already copied are updated.
-- They read only the ERP columns this project's code names on those tables (ids, TypeID, ParID,
-- SonNum, SonCount, UserCode, FullName, PyCode, Deleted and, for workshops, CreateDate and
-- Remarks); other plug-in columns keep their defaults. @FullDataDo is accepted for the callers;
-- every call does the full copy.

-- PR_Aps_PTypeInfoSync: products (Bas_PType -> Aps_Bas_PType). Units are not copied: the ERP's
-- unit table is not named anywhere in this project.
CREATE PROCEDURE dbo.PR_Aps_PTypeInfoSync
    @FullDataDo VARCHAR(10) = '0'
AS
BEGIN
    SET NOCOUNT ON

    UPDATE a SET
        TypeID = e.TypeID, ParID = e.ParID, SonNum = e.SonNum, SonCount = e.SonCount,
        PTypeCode = e.UserCode, PTypeName = e.FullName, Name = e.FullName, NamePy = e.PyCode,
        ItemTypeID = e.ItemTypeID, Deleted = e.Deleted
    FROM dbo.Aps_Bas_PType a
    INNER JOIN dbo.Bas_PType e ON a.ErpPID = e.PID

    INSERT INTO dbo.Aps_Bas_PType
        (PTypeID, ErpPID, TypeID, ParID, SonNum, SonCount, PTypeCode, PTypeName, Name, NamePy, ItemTypeID,
         CreateTime, IsStop, Deleted, Comment)
    SELECT CAST(e.PID AS NVARCHAR(50)), e.PID, e.TypeID, e.ParID, e.SonNum, e.SonCount, e.UserCode, e.FullName,
           e.FullName, e.PyCode, e.ItemTypeID, GETDATE(), 0, e.Deleted, ''
    FROM dbo.Bas_PType e
    WHERE NOT EXISTS (SELECT 1 FROM dbo.Aps_Bas_PType a WHERE a.ErpPID = e.PID)

    RETURN 0
END
GO

-- PR_Aps_BTypeInfoSync: business partners (Bas_BType -> Aps_Bas_BType).
CREATE PROCEDURE dbo.PR_Aps_BTypeInfoSync
    @FullDataDo VARCHAR(10) = '0'
AS
BEGIN
    SET NOCOUNT ON

    UPDATE a SET
        TypeID = e.TypeID, ParID = e.ParID, SonNum = e.SonNum, SonCount = e.SonCount,
        BTypeCode = e.UserCode, BTypeName = e.FullName, Name = e.FullName, NamePy = e.PyCode, Deleted = e.Deleted
    FROM dbo.Aps_Bas_BType a
    INNER JOIN dbo.Bas_BType e ON a.ErpBID = e.BID

    INSERT INTO dbo.Aps_Bas_BType
        (BTypeID, ErpBID, TypeID, ParID, SonNum, SonCount, BTypeCode, BTypeName, Name, NamePy, CreateTime, IsStop, Deleted, Comment)
    SELECT CAST(e.BID AS NVARCHAR(50)), e.BID, e.TypeID, e.ParID, e.SonNum, e.SonCount, e.UserCode, e.FullName,
           e.FullName, e.PyCode, GETDATE(), 0, e.Deleted, ''
    FROM dbo.Bas_BType e
    WHERE NOT EXISTS (SELECT 1 FROM dbo.Aps_Bas_BType a WHERE a.ErpBID = e.BID)

    RETURN 0
END
GO

-- PR_Aps_WorkShopSync: workshops (Bas_Workshop -> Aps_Bas_WorkShop).
CREATE PROCEDURE dbo.PR_Aps_WorkShopSync
    @FullDataDo VARCHAR(10) = '0'
AS
BEGIN
    SET NOCOUNT ON

    UPDATE a SET
        TypeID = e.TypeID, ParID = e.ParID, SonNum = e.SonNum, SonCount = e.SonCount,
        WorkShopCode = e.UserCode, WorkShopName = e.FullName, Name = e.FullName, NamePy = e.PyCode,
        Deleted = e.Deleted, Comment = e.Remarks
    FROM dbo.Aps_Bas_WorkShop a
    INNER JOIN dbo.Bas_Workshop e ON a.ErpWID = e.WID

    INSERT INTO dbo.Aps_Bas_WorkShop
        (WorkShopID, ErpWID, TypeID, ParID, SonNum, SonCount, WorkShopCode, WorkShopName, Name, NamePy,
         CreateTime, IsStop, Deleted, Comment)
    SELECT CAST(e.WID AS NVARCHAR(50)), e.WID, e.TypeID, e.ParID, e.SonNum, e.SonCount, e.UserCode, e.FullName,
           e.FullName, e.PyCode, ISNULL(e.CreateDate, GETDATE()), 0, e.Deleted, e.Remarks
    FROM dbo.Bas_Workshop e
    WHERE NOT EXISTS (SELECT 1 FROM dbo.Aps_Bas_WorkShop a WHERE a.ErpWID = e.WID)

    RETURN 0
END
GO

-- PR_Aps_StockInfoSync: warehouses (Bas_Stock -> Aps_Bas_Stock).
CREATE PROCEDURE dbo.PR_Aps_StockInfoSync
    @FullDataDo VARCHAR(10) = '0'
AS
BEGIN
    SET NOCOUNT ON

    UPDATE a SET
        TypeID = e.TypeID, ParID = e.ParID, SonNum = e.SonNum, SonCount = e.SonCount,
        StockCode = e.UserCode, StockName = e.FullName, Name = e.FullName, NamePy = e.PyCode, Deleted = e.Deleted
    FROM dbo.Aps_Bas_Stock a
    INNER JOIN dbo.Bas_Stock e ON a.ErpKID = e.KID

    INSERT INTO dbo.Aps_Bas_Stock
        (KTypeID, ErpKID, TypeID, ParID, SonNum, SonCount, StockCode, StockName, Name, NamePy, CreateTime, IsStop, Deleted, Comment)
    SELECT CAST(e.KID AS NVARCHAR(50)), e.KID, e.TypeID, e.ParID, e.SonNum, e.SonCount, e.UserCode, e.FullName,
           e.FullName, e.PyCode, GETDATE(), 0, e.Deleted, ''
    FROM dbo.Bas_Stock e
    WHERE NOT EXISTS (SELECT 1 FROM dbo.Aps_Bas_Stock a WHERE a.ErpKID = e.KID)

    RETURN 0
END
