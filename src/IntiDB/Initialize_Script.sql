-- Definition rows the code reads.
-- Aps_Model_ConfigData: team, order and mini-app flag of every setting in Aps_Sys_ConfigData. The
--   BillCode_* rows also carry the value Utils.GetBillCode reads; PR_Aps_GetBillCode lets the
--   Aps_Sys_ConfigData value of the same key override it.
-- Aps_Sys_BillName: the bill types passed to PR_Aps_GetBillCode (WorkOrder, Taskbill, ReportWork)
--   and the material bill types listed by the web pages (MaterialBill, MaterialBackBill).
-- Aps_Model_UserLimit: the rights the code checks by LimitID (PC_<group>_Add/Edit/Del/Stop, level 4),
--   each under its group row (level 3) in the ServerTeam tree; new users copy these rows.
-- Aps_Model_FunctionUIColumn: the work order list columns (FunctionUI 'WorkOrder'), named by the
--   sort and filter keys WebGetWorkBillList accepts.
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('ServerVersion', 'SystemHideConfig', 1, 0, '')
GO
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('ServerVersionDate', 'SystemHideConfig', 2, 0, '')
GO
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('PricePoint', 'SystemGlobalConfig', 3, 1, '2')
GO
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('QtyPoint', 'SystemGlobalConfig', 4, 1, '2')
GO
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('TotalPoint', 'SystemGlobalConfig', 5, 1, '2')
GO
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('UnitRatePoint', 'SystemGlobalConfig', 6, 1, '2')
GO
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('WorkOrderProcessScheduleIncludeDefects', 'SystemGlobalConfig', 7, 1, 'false')
GO
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('WorkOrderReportWorkCanNotMoreThanPlanBaseQty', 'SystemGlobalConfig', 8, 1, 'false')
GO
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('ReportWorkAllowModifyGoodsNumber', 'SystemGlobalConfig', 9, 1, 'false')
GO
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('GenerateCompletionBillIncludeDefectsQty', 'SystemGlobalConfig', 10, 0, 'false')
GO
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('DeleteBillLinkageDeleteGenerateErpBill', 'SystemGlobalConfig', 11, 0, 'false')
GO
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('SSOAPISecretKey', 'SystemHideConfig', 12, 0, '')
GO
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('BillCode_DateAccuracy', 'BillCodeConfig', 13, 0, 'Day')
GO
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('BillCode_DateSeparator', 'BillCodeConfig', 14, 0, 'Nothing')
GO
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('BillCode_TimeSeparator', 'BillCodeConfig', 15, 0, 'Nothing')
GO
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('BillCode_NumberLength', 'BillCodeConfig', 16, 0, '4')
GO
INSERT INTO dbo.Aps_Model_ConfigData (ConfigKey, TeamName, SortNum, MiniAppNeed, ConfigValue)
VALUES ('BillCode_NumberIncreaseRule', 'BillCodeConfig', 17, 0, 'Day')
GO
INSERT INTO dbo.Aps_Sys_BillName (BillType, BillName, Code_Prefix, Code_Separator)
VALUES ('WorkOrder', 'Work order', 'WO', '-')
GO
INSERT INTO dbo.Aps_Sys_BillName (BillType, BillName, Code_Prefix, Code_Separator)
VALUES ('Taskbill', 'Task bill', 'TB', '-')
GO
INSERT INTO dbo.Aps_Sys_BillName (BillType, BillName, Code_Prefix, Code_Separator)
VALUES ('ReportWork', 'Report work bill', 'RW', '-')
GO
INSERT INTO dbo.Aps_Sys_BillName (BillType, BillName, Code_Prefix, Code_Separator)
VALUES ('MaterialBill', 'Material requisition', 'ML', '-')
GO
INSERT INTO dbo.Aps_Sys_BillName (BillType, BillName, Code_Prefix, Code_Separator)
VALUES ('MaterialBackBill', 'Material return', 'MR', '-')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_Defects', 'ServerTeam', 3, 4, 'Defects', 'Defects')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_Defects_Add', 'PC_Defects', 4, 0, 'Defects: add', 'Defects: add')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_Defects_Edit', 'PC_Defects', 4, 0, 'Defects: edit', 'Defects: edit')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_Defects_Del', 'PC_Defects', 4, 0, 'Defects: delete', 'Defects: delete')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_Defects_Stop', 'PC_Defects', 4, 0, 'Defects: stop', 'Defects: stop')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_Process', 'ServerTeam', 3, 4, 'Processes', 'Processes')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_Process_Add', 'PC_Process', 4, 0, 'Processes: add', 'Processes: add')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_Process_Edit', 'PC_Process', 4, 0, 'Processes: edit', 'Processes: edit')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_Process_Del', 'PC_Process', 4, 0, 'Processes: delete', 'Processes: delete')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_Process_Stop', 'PC_Process', 4, 0, 'Processes: stop', 'Processes: stop')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_ProcessRouting', 'ServerTeam', 3, 4, 'Process routings', 'Process routings')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_ProcessRouting_Add', 'PC_ProcessRouting', 4, 0, 'Process routings: add', 'Process routings: add')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_ProcessRouting_Edit', 'PC_ProcessRouting', 4, 0, 'Process routings: edit', 'Process routings: edit')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_ProcessRouting_Del', 'PC_ProcessRouting', 4, 0, 'Process routings: delete', 'Process routings: delete')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_ProcessRouting_Stop', 'PC_ProcessRouting', 4, 0, 'Process routings: stop', 'Process routings: stop')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_WagesConfig', 'ServerTeam', 3, 4, 'Wage settings', 'Wage settings')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_WagesConfig_Add', 'PC_WagesConfig', 4, 0, 'Wage settings: add', 'Wage settings: add')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_WagesConfig_Edit', 'PC_WagesConfig', 4, 0, 'Wage settings: edit', 'Wage settings: edit')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_WagesConfig_Del', 'PC_WagesConfig', 4, 0, 'Wage settings: delete', 'Wage settings: delete')
GO
INSERT INTO dbo.Aps_Model_UserLimit (LimitID, ParID, Level, SonNum, LimitName, LimitNameEn)
VALUES ('PC_WagesConfig_Stop', 'PC_WagesConfig', 4, 0, 'Wage settings: stop', 'Wage settings: stop')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'WorkOrderCode', 'WorkOrderCode', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'PTypeCode', 'PTypeCode', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'PTypeName', 'PTypeName', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'Standard', 'Standard', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'PUnit', 'PUnit', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'BillState', 'BillState', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'BillPriority', 'BillPriority', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'ErpBillCode', 'ErpBillCode', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'ErpBillType', 'ErpBillType', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'PlanBeginTime', 'PlanBeginTime', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'PlanEndTime', 'PlanEndTime', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'PlanBaseQty', 'PlanBaseQty', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'GoodBaseQty', 'GoodBaseQty', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'DefectsBaseQty', 'DefectsBaseQty', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'Comment', 'Comment', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'CreateUserName', 'CreateUserName', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'UpdateName', 'UpdateName', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'CreateTime', 'CreateTime', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'UpdateTime', 'UpdateTime', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'RealityBeginTime', 'RealityBeginTime', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'RealityEndTime', 'RealityEndTime', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'ProcessName', 'ProcessName', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'TaskQty', 'TaskQty', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'ProcessSpeed', 'ProcessSpeed', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'WorkSpeed', 'WorkSpeed', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'WorkHour', 'WorkHour', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'WagesTotal', 'WagesTotal', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'WorkTimeState', 'WorkTimeState', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'PlanCycle', 'PlanCycle', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'RealityCycle', 'RealityCycle', 1, 1, '')
GO
INSERT INTO dbo.Aps_Model_FunctionUIColumn (FunctionUI, ColumnID, ColumnName, CanHide, DefaultDisplay, DefaultWebColumnWidth)
VALUES ('WorkOrder', 'CycleRate2', 'CycleRate2', 1, 1, '')
