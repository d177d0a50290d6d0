-- AdministrationLib database (SQL Server). Batches are split by GO lines.

CREATE TABLE Administration_Archives (
    ArchivesID bigint,
    ArchivesName varchar(200),
    FatherArchivesID bigint,
    Layer int,
    IsLeaf int,
    Summary varchar(2000),
    AncestorID bigint,
    AncestorName varchar(2000)
)
GO

CREATE TABLE Administration_Archives_Roll (
    ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RollID bigint,
    RollType varchar(20),
    RollNum varchar(50),
    ArchivesNum varchar(50),
    RollTitle varchar(200),
    RollKeywords varchar(200),
    DepartmentID bigint,
    RollForm varchar(50),
    RollSecret varchar(50),
    RollDate datetime,
    RollPerson varchar(50),
    RollYear varchar(20),
    RollStoreTerm varchar(50),
    RollPisition varchar(200),
    RollContent varchar(2000),
    RollRemark varchar(2000),
    RegisterPerson varchar(50),
    RegisterDateTime datetime
)
GO

CREATE TABLE Administration_Archives_File (
    ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FileID bigint,
    RollID bigint,
    FileSequence varchar(50),
    FileNum varchar(50),
    FileTitle varchar(200),
    FileDuty varchar(200),
    FileDate datetime,
    FilePageAmount int,
    PageIndex varchar(50),
    FileCounts int,
    FileKeyWords varchar(200),
    RegisterPerson varchar(50),
    RegisterDateTime datetime,
    FileAccessory bigint
)
GO

CREATE TABLE Office_Document (
    ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DocCode varchar(50),
    Title varchar(2000),
    Content text,
    ClassID bigint,
    FileID bigint,
    FileNum int,
    ChiefRelateUser bigint,
    ChiefRelateUserName varchar(2000),
    MinorRelateUser bigint,
    MinorRelateUserName varchar(2000),
    SendOrg varchar(200),
    SendDate datetime,
    ValidData datetime,
    Status int,
    Hits int,
    TimeMsg int,
    CreateUserID bigint,
    CreateDate datetime
)
GO

CREATE TABLE Office_Comment (
    ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TableName varchar(50),
    CID bigint,
    Content text,
    CreateUserID bigint,
    CreateDate datetime
)
GO

CREATE TABLE Office_ReadLog (
    ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DataTable varchar(50),
    CID bigint,
    ReadUserID bigint,
    ReadDate datetime
)
GO

CREATE TABLE Office_RelateUser (
    ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RID bigint,
    TableName varchar(50),
    RelateID bigint,
    TypeID int,
    CID bigint
)
GO

CREATE TABLE Office_UserDelete (
    ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TableName varchar(50),
    CID bigint,
    UserID bigint,
    ActionDate datetime
)
GO

CREATE TABLE Office_Contact (
    ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserName varchar(50),
    Sex int,
    Appellation varchar(50),
    Jobs varchar(50),
    Department varchar(200),
    MobilePhone varchar(50),
    MobileCutty varchar(50),
    OfficePhone varchar(50),
    HomePhone varchar(50),
    OtherPhone varchar(50),
    Fax varchar(50),
    Email varchar(100),
    Company varchar(200),
    Address varchar(200),
    Zip varchar(20),
    HttpAddress varchar(200),
    Remark varchar(2000),
    IsPublic int,
    IsInner int,
    CreateUserID bigint,
    CreateDate datetime
)
GO

CREATE TABLE System_Group (
    ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name varchar(100),
    TableName varchar(50),
    IsPublic int,
    CreateUserID bigint,
    CreateDate datetime
)
GO

CREATE TABLE System_GroupList (
    ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    GroupID bigint,
    ContactID bigint
)
GO

CREATE TABLE System_Users (
    ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID bigint,
    UserName varchar(50),
    Account varchar(50),
    DepartmentID bigint,
    OfficePhone varchar(50),
    HomePhone varchar(50),
    MobilePhone varchar(50),
    MobileCutty varchar(50),
    OtherPhone varchar(50),
    Email varchar(100),
    Sex int,
    EmployeePicPath varchar(200),
    Post varchar(50),
    IsDifficulty int,
    Business varchar(50),
    SalaryLevel varchar(50),
    OrderID int,
    UserStatus int,
    WorkDate datetime
)
GO

CREATE TABLE System_UserDepartment (
    UserID bigint,
    DepartmentID bigint,
    BusinessID varchar(50)
)
GO

CREATE TABLE System_Department (
    DepartmentID bigint,
    DepartmentName varchar(100),
    AncestorName varchar(2000),
    OrderStr varchar(100),
    Status int
)
GO

CREATE TABLE System_ParamValue (
    ParamTypeID varchar(20),
    ParamValueID varchar(20),
    ParamValue varchar(200),
    ParamValueName varchar(200),
    OrderID int
)
GO

CREATE TABLE System_Roles (
    RoleID bigint,
    RoleName varchar(100)
)
GO

CREATE TABLE System_RoleUser (
    RoleID bigint,
    UserID bigint
)
GO

CREATE TABLE Register_TrainingClass (
    ID bigint,
    TrainingClassName varchar(200)
)
GO

CREATE TABLE System_TimeMessage (
    ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ToUserID bigint,
    SendUserID bigint,
    Content varchar(2000),
    Location varchar(2000),
    TypeID varchar(20),
    WorkID bigint,
    BusinessDateTime datetime,
    IsWake int,
    IsRead int,
    Remark varchar(2000)
)
GO

CREATE TABLE System_File (
    ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FileID bigint
)
GO

CREATE TABLE System_Log (
    ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TableName varchar(50),
    OperatorType varchar(50),
    LoggerType varchar(50),
    UserID bigint,
    LogDate datetime
)
GO

CREATE TABLE HumanResource_ChangeDetail (
    ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID bigint,
    DepartmentID bigint,
    ChangeDate datetime
)
GO
