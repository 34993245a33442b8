-- Setting rows in Aps_Sys_ConfigData that the code reads (by ConfigKey).
-- ServerVersion and ServerVersionDate come first and start empty: InitS3DB reads them in this
-- order and InitWLTS3DB stamps them after the scripts have run.
-- GetSysPoint reads PricePoint, QtyPoint, TotalPoint and UnitRatePoint without ORDER BY and takes
-- the second row as the number of decimals, so the four rows are inserted in that order.
-- Boolean settings are compared with the text 'true'.
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('ServerVersion', 'Server version', 'String', '', '', 1)
GO
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('ServerVersionDate', 'Server version date', 'String', '', '', 2)
GO
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('PricePoint', 'Decimal places of prices', 'Int', '2', '', 3)
GO
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('QtyPoint', 'Decimal places of quantities', 'Int', '2', '', 4)
GO
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('TotalPoint', 'Decimal places of amounts', 'Int', '2', '', 5)
GO
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('UnitRatePoint', 'Decimal places of unit rates', 'Int', '2', '', 6)
GO
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('WorkOrderProcessScheduleIncludeDefects', 'Process progress counts defective quantity', 'Bool', 'false', 'true,false', 7)
GO
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('WorkOrderReportWorkCanNotMoreThanPlanBaseQty', 'Reported quantity may not exceed the planned quantity', 'Bool', 'false', 'true,false', 8)
GO
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('ReportWorkAllowModifyGoodsNumber', 'Report work may change the batch number', 'Bool', 'false', 'true,false', 9)
GO
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('GenerateCompletionBillIncludeDefectsQty', 'Completion receipt includes defective quantity', 'Bool', 'false', 'true,false', 10)
GO
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('DeleteBillLinkageDeleteGenerateErpBill', 'Deleting a completion record also deletes its ERP bill', 'Bool', 'false', 'true,false', 11)
GO
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('SSOAPISecretKey', 'SSO API secret key', 'String', '', '', 12)
GO
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('BillCode_DateAccuracy', 'Bill code: date part', 'Enum', 'Day', 'Day,Hour,Minute,Second', 13)
GO
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('BillCode_DateSeparator', 'Bill code: date separator', 'Enum', 'Nothing', 'Nothing,-,/', 14)
GO
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('BillCode_TimeSeparator', 'Bill code: time separator', 'Enum', 'Nothing', 'Nothing,-,/', 15)
GO
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('BillCode_NumberLength', 'Bill code: length of the serial number', 'Int', '4', '', 16)
GO
INSERT INTO dbo.Aps_Sys_ConfigData (ConfigKey, ConfigName, ValueType, ConfigValue, ENumValue, SortNum)
VALUES ('BillCode_NumberIncreaseRule', 'Bill code: serial number restarts every', 'Enum', 'Day', 'Year,Month,Day', 17)
