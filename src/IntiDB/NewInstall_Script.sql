-- Tables of the plug-in (Aps_*): one plain CREATE TABLE for every Aps_ table the code's SQL uses,
-- with the columns that SQL reads and writes.
-- The statements run on SQL Server and on the SQLite stand-in. The stand-in opens an in-memory
-- main database and attaches the account file as schema dbo, so the tables are created as dbo.X;
-- the plain names used by the code resolve to them on both engines.
-- SysID columns are numbered (IDENTITY; the SQLite stand-in numbers them as INTEGER PRIMARY KEY AUTOINCREMENT).
-- Quantities, rates, prices and wages use DECIMAL(22,8), the size the code's comments give.
-- Batches are separated by a line that holds only the batch separator.
CREATE TABLE dbo.Aps_Bas_BOMBody (
    BomID         NVARCHAR(50),
    SortNum       INT,
    PTypeID       NVARCHAR(50),
    FeedProcessID NVARCHAR(50),
    PerBaseQty    DECIMAL(22,8),
    CreateTime    DATETIME,
    Comment       NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bas_BOMIndex (
    SysID      INT IDENTITY(1,1),
    BomID      NVARCHAR(50),
    PTypeID    NVARCHAR(50),
    CreateTime DATETIME,
    IsStop     BIT DEFAULT 0,
    Deleted    BIT DEFAULT 0,
    Comment    NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bas_BType (
    SysID      INT IDENTITY(1,1),
    BTypeID    NVARCHAR(50),
    ErpBID     INT,
    TypeID     NVARCHAR(50),
    ParID      NVARCHAR(50),
    SonNum     INT,
    SonCount   INT,
    BTypeCode  NVARCHAR(100),
    BTypeName  NVARCHAR(200),
    Name       NVARCHAR(200),
    NamePy     NVARCHAR(200),
    Address    NVARCHAR(200),
    Tel        NVARCHAR(100),
    Person     NVARCHAR(100),
    MoPhone    NVARCHAR(100),
    CreateTime DATETIME,
    IsStop     BIT DEFAULT 0,
    Deleted    BIT DEFAULT 0,
    Comment    NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bas_Defects (
    SysID         INT IDENTITY(1,1),
    DefectsID     NVARCHAR(50),
    DefectsCode   NVARCHAR(100),
    DefectsName   NVARCHAR(200),
    CreateTime    DATETIME,
    CreateLoginID NVARCHAR(50),
    UpdateTime    DATETIME,
    UpdateLoginID NVARCHAR(50),
    IsStop        BIT DEFAULT 0,
    Deleted       BIT DEFAULT 0,
    Comment       NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bas_PType (
    SysID         INT IDENTITY(1,1),
    PTypeID       NVARCHAR(50),
    ErpPID        INT,
    TypeID        NVARCHAR(50),
    ParID         NVARCHAR(50),
    SonNum        INT,
    SonCount      INT,
    SortNum       INT,
    PTypeCode     NVARCHAR(100),
    PTypeName     NVARCHAR(200),
    Name          NVARCHAR(200),
    NamePy        NVARCHAR(200),
    Standard      NVARCHAR(200),
    Type          NVARCHAR(200),
    Area          NVARCHAR(200),
    ItemTypeID    INT,
    CostMode      INT,
    UseBatch      BIT DEFAULT 0,
    UseSerial     BIT DEFAULT 0,
    StrictSerial  BIT DEFAULT 0,
    UseLifeDay    INT,
    UseLifeMonth  INT,
    ValidDays     INT,
    HasImage      BIT DEFAULT 0,
    IsOutBuy      BIT DEFAULT 0,
    IsSelfMade    BIT DEFAULT 0,
    IsSubcontract BIT DEFAULT 0,
    RoutingID     NVARCHAR(50),
    BomID         NVARCHAR(50),
    CreateTime    DATETIME,
    IsStop        BIT DEFAULT 0,
    Deleted       BIT DEFAULT 0,
    Comment       NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bas_PTypeImage (
    PTypeID         NVARCHAR(50),
    PicID           INT,
    TableFolderName NVARCHAR(200),
    PicFileUrl      NVARCHAR(500),
    CreateTime      DATETIME
)
GO
CREATE TABLE dbo.Aps_Bas_PTypeUnit (
    SysID     INT IDENTITY(1,1),
    PTypeID   NVARCHAR(50),
    UnitID    NVARCHAR(50),
    ErpUID    INT,
    UnitNum   INT,
    UnitRate  DECIMAL(22,8),
    RateType  INT,
    IsDefault BIT DEFAULT 0,
    IsStop    BIT DEFAULT 0,
    Comment   NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bas_Process (
    SysID              INT IDENTITY(1,1),
    ProcessID          NVARCHAR(50),
    ProcessCode        NVARCHAR(100),
    ProcessName        NVARCHAR(200),
    ReportWorkScope    INT DEFAULT 0,
    HasDefects         BIT DEFAULT 0,
    ReportWorkQtyRatio DECIMAL(22,8),
    ProductionCycle    DECIMAL(22,8),
    PlanManHour        DECIMAL(22,8),
    WagePricingWay     NVARCHAR(50),
    WageByHourly       DECIMAL(22,8),
    WageByBaseUnit     DECIMAL(22,8),
    Announcements      NVARCHAR(500),
    CreateTime         DATETIME,
    CreateLoginID      NVARCHAR(50),
    UpdateTime         DATETIME,
    UpdateLoginID      NVARCHAR(50),
    IsStop             BIT DEFAULT 0,
    Deleted            BIT DEFAULT 0,
    Comment            NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bas_ProcessHaveDefects (
    ProcessID  NVARCHAR(50),
    DefectsID  NVARCHAR(50),
    CreateTime DATETIME,
    UpdateTime DATETIME,
    IsStop     BIT DEFAULT 0
)
GO
CREATE TABLE dbo.Aps_Bas_ProcessReportWorkScope (
    ProcessID  NVARCHAR(50),
    LoginID    NVARCHAR(50),
    CreateTime DATETIME,
    UpdateTime DATETIME,
    Comment    NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bas_ProcessRoutingBody (
    SysID              INT IDENTITY(1,1),
    RoutingID          NVARCHAR(50),
    SortNum            INT,
    ProcessType        INT,
    BodyProcessID      NVARCHAR(50),
    ReportWorkQtyRatio DECIMAL(22,8),
    ProductionCycle    DECIMAL(22,8),
    PlanManHour        DECIMAL(22,8),
    Announcements      NVARCHAR(500),
    CreateTime         DATETIME,
    UpdateTime         DATETIME,
    Comment            NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bas_ProcessRoutingBodyUserDefinedData (
    RoutingID        NVARCHAR(50),
    SortNum          INT,
    UserDefinedID    NVARCHAR(50),
    UserDefinedValue NVARCHAR(1000),
    CreateTime       DATETIME,
    UpdateTime       DATETIME
)
GO
CREATE TABLE dbo.Aps_Bas_ProcessRoutingIndex (
    SysID         INT IDENTITY(1,1),
    RoutingID     NVARCHAR(50),
    RoutingCode   NVARCHAR(100),
    RoutingName   NVARCHAR(200),
    CreateTime    DATETIME,
    CreateLoginID NVARCHAR(50),
    UpdateTime    DATETIME,
    UpdateLoginID NVARCHAR(50),
    IsStop        BIT DEFAULT 0,
    Deleted       BIT DEFAULT 0,
    Comment       NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bas_ProcessUserDefinedData (
    ProcessID        NVARCHAR(50),
    UserDefinedID    NVARCHAR(50),
    UserDefinedValue NVARCHAR(1000),
    CreateTime       DATETIME,
    UpdateTime       DATETIME
)
GO
CREATE TABLE dbo.Aps_Bas_Stock (
    SysID      INT IDENTITY(1,1),
    KTypeID    NVARCHAR(50),
    ErpKID     INT,
    TypeID     NVARCHAR(50),
    ParID      NVARCHAR(50),
    SonNum     INT,
    SonCount   INT,
    StockCode  NVARCHAR(100),
    StockName  NVARCHAR(200),
    Name       NVARCHAR(200),
    NamePy     NVARCHAR(200),
    CreateTime DATETIME,
    IsStop     BIT DEFAULT 0,
    Deleted    BIT DEFAULT 0,
    Comment    NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bas_Unit (
    UnitID   NVARCHAR(50),
    ErpUID   INT,
    UnitCode NVARCHAR(100),
    UnitName NVARCHAR(100)
)
GO
CREATE TABLE dbo.Aps_Bas_WagesConfig (
    SysID          INT IDENTITY(1,1),
    WagesID        NVARCHAR(50),
    WagesType      INT,
    PTypeID        NVARCHAR(50),
    UnitID         NVARCHAR(50),
    ProcessID      NVARCHAR(50),
    WagePricingWay NVARCHAR(50),
    WagesPrice     DECIMAL(22,8),
    CreateLoginID  NVARCHAR(50),
    CreateTime     DATETIME,
    UpdateLoginID  NVARCHAR(50),
    UpdateTime     DATETIME,
    IsStop         BIT DEFAULT 0,
    Comment        NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bas_WorkShop (
    SysID        INT IDENTITY(1,1),
    WorkShopID   NVARCHAR(50),
    ErpWID       INT,
    TypeID       NVARCHAR(50),
    ParID        NVARCHAR(50),
    SonNum       INT,
    SonCount     INT,
    WorkShopCode NVARCHAR(100),
    WorkShopName NVARCHAR(200),
    Name         NVARCHAR(200),
    NamePy       NVARCHAR(200),
    Address      NVARCHAR(200),
    Tel          NVARCHAR(100),
    Person       NVARCHAR(100),
    MoPhone      NVARCHAR(100),
    CreateTime   DATETIME,
    IsStop       BIT DEFAULT 0,
    Deleted      BIT DEFAULT 0,
    Comment      NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bill_ErpGenerateCompletionBill (
    SysID                                   INT IDENTITY(1,1),
    BillID                                  NVARCHAR(50),
    TaskBillID                              NVARCHAR(50),
    ProductPTypeID                          NVARCHAR(50),
    GoodsNumber                             NVARCHAR(100),
    ProduceDate                             NVARCHAR(50),
    ValidDate                               NVARCHAR(50),
    ErpItemID                               BIGINT,
    BaseQty                                 DECIMAL(22,8),
    GoodBaseQty                             DECIMAL(22,8),
    DefectsBaseQty                          DECIMAL(22,8),
    WagesTotal                              DECIMAL(22,8),
    GenerateCompletionBillIncludeDefectsQty BIT DEFAULT 0,
    BillStatus                              INT,
    ErpBillID                               BIGINT,
    ErpBillCode                             NVARCHAR(50),
    GenerateBillErrorMsg                    NVARCHAR(4000),
    GenerateBillTime                        NVARCHAR(50),
    CreateLoginID                           NVARCHAR(50),
    CreateTime                              DATETIME,
    Deleted                                 BIT DEFAULT 0,
    Comment                                 NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bill_MaterialBillBody (
    SysID            INT IDENTITY(1,1),
    BillID           NVARCHAR(50),
    CallDetailID     NVARCHAR(50),
    MaterialSource   INT,
    MaterialDetailID INT,
    SortNum          INT,
    PTypeID          NVARCHAR(50),
    FeedProcessID    NVARCHAR(50),
    GoodsNumber      NVARCHAR(100),
    ProduceDate      NVARCHAR(50),
    ValidDate        NVARCHAR(50),
    ErpItemID        BIGINT,
    BaseQty          DECIMAL(22,8),
    CreateTime       DATETIME,
    Deleted          BIT DEFAULT 0,
    Comment          NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bill_MaterialBillIndex (
    BillID          NVARCHAR(50),
    BillType        NVARCHAR(50),
    WorkOrderBillID NVARCHAR(50),
    CallBillID      NVARCHAR(50),
    BillCode        NVARCHAR(50),
    BillDate        NVARCHAR(50),
    EditBill        BIT DEFAULT 0,
    EditBillID      NVARCHAR(50),
    KTypeID         NVARCHAR(50),
    ErpKID          INT,
    WorkShopID      NVARCHAR(50),
    ErpWID          INT,
    ApplyUserID     NVARCHAR(50),
    ApplyDateTime   DATETIME,
    BillStatus      INT,
    PTypeItems      INT,
    BillBaseQty     DECIMAL(22,8),
    ErpBillStatus   INT DEFAULT 0,
    ErpBillID       BIGINT,
    GenerateErpTime DATETIME,
    CreateLoginID   NVARCHAR(50),
    CreateTime      DATETIME,
    UpdateLoginID   NVARCHAR(50),
    Deleted         BIT DEFAULT 0,
    Comment         NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bill_ReportWorkBillData (
    SysID                  INT IDENTITY(1,1),
    BillID                 NVARCHAR(50),
    WorkOrderBillID        NVARCHAR(50),
    TaskBillID             NVARCHAR(50),
    SourceReportWorkBillID NVARCHAR(50),
    LoginID                NVARCHAR(50),
    BillCode               NVARCHAR(50),
    BillDate               NVARCHAR(50),
    ProductionUserID       NVARCHAR(50),
    ProductPTypeID         NVARCHAR(50),
    ErpItemID              BIGINT,
    GoodsNumber            NVARCHAR(100),
    ProduceDate            NVARCHAR(50),
    ValidDate              NVARCHAR(50),
    TaskProcessID          NVARCHAR(50),
    PTypeUnitID            NVARCHAR(50),
    GoodUnitQty            DECIMAL(22,8),
    GoodBaseQty            DECIMAL(22,8),
    DefectsUnitQty         DECIMAL(22,8),
    DefectsBaseQty         DECIMAL(22,8),
    ReportWorkBeginTime    DATETIME,
    ReportWorkEndTime      DATETIME,
    WorkHour               INT,
    WorkMinute             INT,
    WagePricingWay         NVARCHAR(50),
    WagesPrice             DECIMAL(22,8),
    WagesTotal             DECIMAL(22,8),
    BillStatus             INT,
    BillAudit              BIT DEFAULT 0,
    AuditLoginID           NVARCHAR(50),
    AuditTime              DATETIME,
    CreateLoginID          NVARCHAR(50),
    CreateTime             DATETIME,
    UpdateLoginID          NVARCHAR(50),
    UpdateTime             DATETIME,
    Deleted                BIT DEFAULT 0,
    DeleteLoginID          NVARCHAR(50),
    DeleteTime             DATETIME,
    Explain                NVARCHAR(1000),
    Comment                NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bill_ReportWorkBillDefects (
    BillID           NVARCHAR(50),
    ProductionUserID NVARCHAR(50),
    TaskProcessID    NVARCHAR(50),
    PTypeUnitID      NVARCHAR(50),
    DefectsID        NVARCHAR(50),
    DefectsUnitQty   DECIMAL(22,8),
    DefectsBaseQty   DECIMAL(22,8),
    CreateTime       DATETIME,
    UpdateTime       DATETIME,
    IsStop           BIT DEFAULT 0,
    Comment          NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bill_ReportWorkBillUserDefinedData (
    BillID           NVARCHAR(50),
    UserDefinedID    NVARCHAR(50),
    UserDefinedValue NVARCHAR(1000),
    CreateTime       DATETIME,
    UpdateTime       DATETIME,
    Comment          NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bill_TaskIndex (
    SysID                INT IDENTITY(1,1),
    BillID               NVARCHAR(50),
    BillCode             NVARCHAR(50),
    BillDate             NVARCHAR(50),
    ProductPTypeID       NVARCHAR(50),
    WorkOrderBillID      NVARCHAR(50),
    WorkOrderDetailID    NVARCHAR(50),
    EditTaskBillID       NVARCHAR(50),
    TaskSource           INT,
    TaskProcessID        NVARCHAR(50),
    ReportWorkScope      INT DEFAULT 0,
    PlanBaseQty          DECIMAL(22,8),
    GoodBaseQty          DECIMAL(22,8) DEFAULT 0,
    DefectsBaseQty       DECIMAL(22,8) DEFAULT 0,
    CompleteBaseQty      DECIMAL(22,8) DEFAULT 0,
    Complete             BIT DEFAULT 0,
    PlanBeginTime        DATETIME,
    PlanEndTime          DATETIME,
    RealityBeginTime     DATETIME,
    RealityEndTime       DATETIME,
    BillPriority         INT DEFAULT 0,
    BillDistributedState INT DEFAULT 0,
    BillState            INT DEFAULT 0,
    BillStatus           INT,
    CreateLoginID        NVARCHAR(50),
    CreateTime           DATETIME,
    UpdateLoginID        NVARCHAR(50),
    UpdateTime           DATETIME,
    Deleted              BIT DEFAULT 0,
    DeleteLoginID        NVARCHAR(50),
    DeleteTime           DATETIME,
    Explain              NVARCHAR(1000),
    Comment              NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bill_TaskProducer (
    BillID     NVARCHAR(50),
    LoginID    NVARCHAR(50),
    CreateTime DATETIME,
    UpdateTime DATETIME,
    Comment    NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bill_TaskReportWorkScope (
    BillID     NVARCHAR(50),
    LoginID    NVARCHAR(50),
    CreateTime DATETIME,
    Comment    NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bill_WorkOrderBomMaterials (
    SysID               INT IDENTITY(1,1),
    BillID              NVARCHAR(50),
    SortNum             INT,
    PTypeID             NVARCHAR(50),
    FeedProcessID       NVARCHAR(50),
    PerBaseQty          DECIMAL(22,8),
    GoodsNumber         NVARCHAR(100),
    ProduceDate         NVARCHAR(50),
    ValidDate           NVARCHAR(50),
    ErpItemID           BIGINT,
    MaterialSource      INT DEFAULT 0,
    MaterialBaseQty     DECIMAL(22,8) DEFAULT 0,
    MaterialBackBaseQty DECIMAL(22,8) DEFAULT 0,
    CreateTime          DATETIME,
    Comment             NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bill_WorkOrderIndex (
    SysID                               INT IDENTITY(1,1),
    BillID                              NVARCHAR(50),
    EditBill                            BIT DEFAULT 0,
    EditBillID                          NVARCHAR(50),
    BillSource                          INT,
    SourceBillType                      NVARCHAR(50),
    SourceBillID                        NVARCHAR(50),
    SourceDetailID                      NVARCHAR(50),
    BillCode                            NVARCHAR(50),
    BillDate                            NVARCHAR(50),
    ProductPTypeID                      NVARCHAR(50),
    GoodsNumber                         NVARCHAR(100),
    ProduceDate                         NVARCHAR(50),
    ValidDate                           NVARCHAR(50),
    ErpItemID                           BIGINT,
    StrictProcess                       BIT DEFAULT 0,
    PlanBaseQty                         DECIMAL(22,8),
    GoodBaseQty                         DECIMAL(22,8) DEFAULT 0,
    DefectsBaseQty                      DECIMAL(22,8) DEFAULT 0,
    CompleteBaseQty                     DECIMAL(22,8) DEFAULT 0,
    WagesTotal                          DECIMAL(22,8) DEFAULT 0,
    PlanBeginTime                       DATETIME,
    PlanEndTime                         DATETIME,
    RealityBeginTime                    DATETIME,
    RealityEndTime                      DATETIME,
    CompletionTime                      DATETIME,
    BillPriority                        INT DEFAULT 0,
    BillState                           INT DEFAULT 0,
    BillStateBeforeCancel               INT,
    TaskQty                             INT,
    ProcessQty                          INT,
    ErpGenerateStatus                   INT DEFAULT 0,
    ErpGenerateCompletionGoodBaseQty    DECIMAL(22,8) DEFAULT 0,
    ErpGenerateCompletionDefectsBaseQty DECIMAL(22,8) DEFAULT 0,
    ErpGenerateWagesTotal               DECIMAL(22,8) DEFAULT 0,
    CreateLoginID                       NVARCHAR(50),
    CreateTime                          DATETIME,
    UpdateLoginID                       NVARCHAR(50),
    UpdateTime                          DATETIME,
    Deleted                             BIT DEFAULT 0,
    DeleteLoginID                       NVARCHAR(50),
    DeleteTime                          DATETIME,
    Explain                             NVARCHAR(1000),
    Comment                             NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bill_WorkOrderProcessBody (
    SysID              INT IDENTITY(1,1),
    DetailID           NVARCHAR(50),
    BillID             NVARCHAR(50),
    EditDetailID       NVARCHAR(50),
    EditTaskBillID     NVARCHAR(50),
    TaskSource         INT,
    SortNum            INT,
    LastProcess        BIT DEFAULT 0,
    ProcessType        INT,
    TaskProcessID      NVARCHAR(50),
    ReportWorkQtyRatio DECIMAL(22,8),
    ProductionCycle    DECIMAL(22,8),
    PlanManHour        DECIMAL(22,8),
    PlanBaseQty        DECIMAL(22,8),
    PlanBeginTime      DATETIME,
    PlanEndTime        DATETIME,
    Announcements      NVARCHAR(500),
    CreateTime         DATETIME,
    Comment            NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Bill_WorkOrderUserDefinedData (
    BillID           NVARCHAR(50),
    UserDefinedID    NVARCHAR(50),
    UserDefinedValue NVARCHAR(1000),
    CreateTime       DATETIME
)
GO
CREATE TABLE dbo.Aps_Model_ConfigData (
    ConfigKey   NVARCHAR(100),
    TeamName    NVARCHAR(100),
    SortNum     INT,
    MiniAppNeed BIT DEFAULT 0,
    ConfigValue NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Model_FunctionUIColumn (
    FunctionUI            NVARCHAR(100),
    ColumnID              NVARCHAR(100),
    ColumnName            NVARCHAR(200),
    CanHide               BIT DEFAULT 0,
    DefaultDisplay        BIT DEFAULT 0,
    DefaultWebColumnWidth NVARCHAR(50)
)
GO
CREATE TABLE dbo.Aps_Model_UserLimit (
    SysID       INT IDENTITY(1,1),
    LimitID     NVARCHAR(100),
    ParID       NVARCHAR(100),
    Level       INT,
    SonNum      INT,
    LimitName   NVARCHAR(200),
    LimitNameEn NVARCHAR(200)
)
GO
CREATE TABLE dbo.Aps_Sys_BillCode_Seed (
    BillType NVARCHAR(50),
    FlowDate NVARCHAR(50),
    Seed     INT DEFAULT 0
)
GO
CREATE TABLE dbo.Aps_Sys_BillName (
    BillType       NVARCHAR(50),
    BillName       NVARCHAR(100),
    Code_Prefix    NVARCHAR(50),
    Code_Separator NVARCHAR(10)
)
GO
CREATE TABLE dbo.Aps_Sys_ConfigData (
    ConfigKey   NVARCHAR(100),
    ConfigName  NVARCHAR(200),
    ValueType   NVARCHAR(50),
    ConfigValue NVARCHAR(4000),
    ENumValue   NVARCHAR(1000),
    SortNum     INT
)
GO
CREATE TABLE dbo.Aps_Sys_Log (
    OperateTime DATETIME,
    LoginID     NVARCHAR(50),
    Platform    NVARCHAR(50),
    IP          NVARCHAR(50),
    LogType     NVARCHAR(50),
    OperateType NVARCHAR(50),
    ModuleType  NVARCHAR(50),
    DataID      NVARCHAR(50),
    DataCode    NVARCHAR(100),
    Content     NVARCHAR(4000),
    Comment     NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Sys_RegData (
    FactoryAppID NVARCHAR(50),
    FirstUseDate NVARCHAR(100),
    LastUseDate  NVARCHAR(100),
    MainDogNo    NVARCHAR(200),
    DogNo        NVARCHAR(200),
    RegisterCode NVARCHAR(1000),
    PayType      NVARCHAR(100),
    RegUserNum   NVARCHAR(500),
    BeginDate    NVARCHAR(500),
    EndDate      NVARCHAR(500),
    RegStatus    NVARCHAR(50) DEFAULT '0',
    RegTime      NVARCHAR(500)
)
GO
CREATE TABLE dbo.Aps_Sys_ServerConfig (
    SysID         INT IDENTITY(1,1),
    FactoryID     NVARCHAR(50),
    FactoryAppID  NVARCHAR(50),
    FactoryAppKey NVARCHAR(200),
    FactoryCode   NVARCHAR(50),
    FactoryName   NVARCHAR(200),
    Person        NVARCHAR(100),
    Mobile        NVARCHAR(50),
    AccountName   NVARCHAR(200),
    EditionName   NVARCHAR(50),
    ServerUrl     NVARCHAR(200),
    PayType       NVARCHAR(100),
    RegUserNum    NVARCHAR(100),
    UseBeginDate  NVARCHAR(200),
    ExpiringDate  NVARCHAR(200),
    RegStatus     INT,
    RegisterTime  NVARCHAR(200),
    CreateTime    DATETIME,
    UpdateTime    DATETIME,
    Explain       NVARCHAR(1000),
    Comment       NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Sys_User (
    SysID       INT IDENTITY(1,1),
    LoginID     NVARCHAR(50),
    SysType     INT DEFAULT 0,
    UserName    NVARCHAR(100),
    RealName    NVARCHAR(100),
    Mobile      NVARCHAR(50),
    PassWord    NVARCHAR(200),
    UserRole    INT,
    VirtualUser BIT DEFAULT 0,
    LoginAppKey NVARCHAR(4000),
    Erp_UserID  INT,
    Erp_EID     INT,
    Erp_DID     INT,
    Erp_WID     INT,
    Erp_KID     INT,
    ErpUserID   INT,
    CreateTime  DATETIME,
    UpdateTime  DATETIME,
    IsStop      BIT DEFAULT 0,
    Deleted     BIT DEFAULT 0,
    Comment     NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Sys_UserDefinedConfig_Process (
    SysID              INT IDENTITY(1,1),
    RowNo              INT,
    UserDefinedID      NVARCHAR(50),
    UserDefinedName    NVARCHAR(200),
    UserDefinedType    NVARCHAR(50),
    MustInput          BIT DEFAULT 0,
    MultiRow           BIT DEFAULT 0,
    Decimals           INT,
    DefaultCurrentTime BIT DEFAULT 0,
    DateTimeFormat     NVARCHAR(50),
    GuideText          NVARCHAR(500),
    HintText           NVARCHAR(500),
    Enable             BIT DEFAULT 0,
    CreateLoginID      NVARCHAR(50),
    CreateTime         DATETIME,
    UpdateLoginID      NVARCHAR(50),
    UpdateTime         DATETIME,
    Comment            NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Sys_UserDefinedConfig_ReportWork (
    SysID              INT IDENTITY(1,1),
    RowNo              INT,
    UserDefinedID      NVARCHAR(50),
    UserDefinedName    NVARCHAR(200),
    UserDefinedType    NVARCHAR(50),
    MustInput          BIT DEFAULT 0,
    MultiRow           BIT DEFAULT 0,
    Decimals           INT,
    DefaultCurrentTime BIT DEFAULT 0,
    DateTimeFormat     NVARCHAR(50),
    GuideText          NVARCHAR(500),
    HintText           NVARCHAR(500),
    Enable             BIT DEFAULT 0,
    CreateLoginID      NVARCHAR(50),
    CreateTime         DATETIME,
    UpdateLoginID      NVARCHAR(50),
    UpdateTime         DATETIME,
    Comment            NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Sys_UserDefinedConfig_WorkOrder (
    SysID                        INT IDENTITY(1,1),
    RowNo                        INT,
    UserDefinedID                NVARCHAR(50),
    UserDefinedName              NVARCHAR(200),
    UserDefinedType              NVARCHAR(50),
    MustInput                    BIT DEFAULT 0,
    MultiRow                     BIT DEFAULT 0,
    Decimals                     INT,
    DefaultCurrentTime           BIT DEFAULT 0,
    DateTimeFormat               NVARCHAR(50),
    GuideText                    NVARCHAR(500),
    HintText                     NVARCHAR(500),
    Enable                       BIT DEFAULT 0,
    CreateLoginID                NVARCHAR(50),
    CreateTime                   DATETIME,
    UpdateLoginID                NVARCHAR(50),
    UpdateTime                   DATETIME,
    Comment                      NVARCHAR(1000),
    AssociationObject            NVARCHAR(100),
    AssociationBillFieldLocation NVARCHAR(100),
    AssociationBillFieldID       NVARCHAR(100),
    AssociationBaseInfo          NVARCHAR(200)
)
GO
CREATE TABLE dbo.Aps_Sys_UserFunctionUIColumnConfig (
    LoginID        NVARCHAR(50),
    FunctionUI     NVARCHAR(100),
    ColumnID       NVARCHAR(100),
    Display        BIT DEFAULT 0,
    WebColumnWidth NVARCHAR(50),
    CreateLoginID  NVARCHAR(50),
    CreateTime     DATETIME,
    UpdateLoginID  NVARCHAR(50),
    UpdateTime     DATETIME,
    Explain        NVARCHAR(1000),
    Comment        NVARCHAR(1000)
)
GO
CREATE TABLE dbo.Aps_Sys_UserLimit (
    LoginID     NVARCHAR(50),
    LimitID     NVARCHAR(100),
    ParID       NVARCHAR(100),
    Level       INT,
    SonNum      INT,
    LimitName   NVARCHAR(200),
    LimitNameEn NVARCHAR(200),
    LimitValue  INT DEFAULT 0,
    SortNum     INT,
    CreateTime  DATETIME,
    UpdateTime  DATETIME
)
GO
CREATE TABLE dbo.Aps_Sys_UserMemoryConfig (
    SysID         INT IDENTITY(1,1),
    LoginID       NVARCHAR(50),
    Platform      NVARCHAR(50),
    MemoryType    NVARCHAR(50),
    MemoryConfig  NVARCHAR(200),
    MemoryContent NVARCHAR(4000),
    CreateTime    DATETIME,
    UpdateTime    DATETIME
)
GO
-- WorkUserDefinedAssociationView: the bill fields a custom field can be linked to, exactly as
-- WebGetAssociationFieldList lists them for each object and location: the displayed user-defined columns
-- of the ERP's column configuration (bill types 300, 701 and 11; DetailPart 0 for HeadUserDefined, 1 for
-- BodyUserDefined) and the fixed HeadOther fields, whose labels are UTF-8 text.
CREATE VIEW dbo.WorkUserDefinedAssociationView AS
SELECT o.AssociationObject,
       CASE ud.DetailPart WHEN 0 THEN 'HeadUserDefined' ELSE 'BodyUserDefined' END AS AssociationBillFieldLocation,
       udn.UserDefineColumnName AS value,
       ud.DisplayName AS label
FROM (SELECT 'SaleOrder' AS AssociationObject, 300 AS BillType
      UNION ALL SELECT 'ManufactureTaskBill', 701
      UNION ALL SELECT 'SaleBill', 11) o
INNER JOIN Sys_Column_UserDefine ud ON ud.ConfigModuleID IN (SELECT ConfigModuleID FROM Sys_Column_ConfigMoudle WHERE BillType = o.BillType)
INNER JOIN Sys_Column_UserDefineDisplayName udn ON ud.ColumnID = udn.ColumnID
WHERE ud.DetailPart IN (0, 1) AND ud.IsDisplay = 1
UNION ALL SELECT 'SaleOrder', 'HeadOther', 'DealBID', '往来单位'
UNION ALL SELECT 'ManufactureTaskBill', 'HeadOther', 'BillDate', '录单日期'
UNION ALL SELECT 'ManufactureTaskBill', 'HeadOther', 'Billcode', '单据编号'
UNION ALL SELECT 'ManufactureTaskBill', 'HeadOther', 'WID', '生产车间'
UNION ALL SELECT 'ManufactureTaskBill', 'HeadOther', 'EID', '负责人'
UNION ALL SELECT 'ManufactureTaskBill', 'HeadOther', 'DID', '部门'
UNION ALL SELECT 'ManufactureTaskBill', 'HeadOther', 'Comment', '摘要'
UNION ALL SELECT 'ManufactureTaskBill', 'HeadOther', 'Explain', '说明'
UNION ALL SELECT 'SaleBill', 'HeadOther', 'DealBID', '往来单位'
