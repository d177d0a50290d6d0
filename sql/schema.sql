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

-- The received documents of @UserID (as Document.queryMyReceive(string) picks them), narrowed by the
-- optional filters; with @IsDel = 1 they are marked deleted for the user instead of being returned.
CREATE PROCEDURE Office_Document_Search
    @UserID bigint,
    @DocCode varchar(2000) = NULL,
    @Title varchar(2000) = NULL,
    @SendOrg varchar(2000) = NULL,
    @ClassID varchar(2000) = NULL,
    @IsDel bigint = 0
AS
BEGIN
    -- Both callers double the single quotes of the filters (CStrToSqlStr); turn them back into one
    Set @DocCode=Replace(@DocCode,'''''','''')
    Set @Title=Replace(@Title,'''''','''')
    Set @SendOrg=Replace(@SendOrg,'''''','''')
    Set @ClassID=Replace(@ClassID,'''''','''')
    SET NOCOUNT ON
    Declare @MinDate datetime
    IF IsNull((Select Top 1 ParamValue From System_ParamValue Where ParamTypeID='10052002' Order By OrderID),'1')='1'
        Select @MinDate=Max(ChangeDate) From HumanResource_ChangeDetail Where UserID=@UserID
    Create Table #Picked (ID bigint)
    Insert Into #Picked (ID)
    Select A.ID From Office_Document A
    Where A.ID IN (
        Select RelateID From Office_RelateUser
        Where TableName in ('Office_Document_C','Office_Document_M')
            And ((TypeID=1 And CID=@UserID)
                Or (TypeID=2 And CID IN (Select DepartmentID From System_Users Where UserID=@UserID Union Select DepartmentID From System_UserDepartment Where UserID=@UserID)))
    )
    And A.ID Not IN (
        Select CID From Office_UserDelete Where TableName='Office_Document' And UserID=@UserID
        Union
        Select CID From Office_UserDelete Where TableName='Office_Document_Send' And CID Not IN (Select CID From Office_ReadLog Where DataTable='Office_Document' And ReadUserID=@UserID)
    )
    And IsNull(A.Status,0) Not IN (0)
    And (@MinDate Is Null Or IsNull(DateDiff(d,A.SendDate,@MinDate),0)<=0 Or Not Exists (
        Select 1 From Office_RelateUser R Where R.RelateID=A.ID And R.TypeID=2 And R.CID IN (Select DepartmentID From System_Users Where UserID=@UserID)))
    And (@DocCode Is Null Or A.DocCode Like '%'+@DocCode+'%')
    And (@Title Is Null Or A.Title Like '%'+@Title+'%')
    And (@SendOrg Is Null Or A.SendOrg Like '%'+@SendOrg+'%')
    And (@ClassID Is Null Or A.ClassID=@ClassID)
    SET NOCOUNT OFF
    IF @IsDel=1
        Insert Into Office_UserDelete (TableName,CID,UserID,ActionDate)
        Select 'Office_Document',ID,@UserID,GetDate() From #Picked
    ELSE
        Select A.*,U.UserName As SendUserName,
            R.ReadNum As ReadNum,MR.MyReadNum,IsNull(DC.CommentNum,0) As CommentNum,IsNull(DCR.NotCommentReadNum,0) As NotCommentReadNum,
            P.ParamValueName As ClassName,D.DepartmentName SendDepartmentName,D.AncestorName As SendAncestorName
        From Office_Document A
        Left Join System_ParamValue P On A.ClassID=P.ParamValueID And P.ParamTypeID='10052001'
        Left Join System_Users U On A.CreateUserID=U.UserID
        Left Join System_Department D On U.DepartmentID=D.DepartmentID
        Left Join (Select CID,Count(*) As ReadNum From Office_ReadLog Where DataTable='Office_Document' Group By CID) R On A.ID=R.CID
        Left Join (Select CID,Count(*) As MyReadNum From Office_ReadLog Where DataTable='Office_Document' And ReadUserID=@UserID Group By CID) MR On A.ID=MR.CID
        Left Join (Select CID,Count(*) As CommentNum From Office_Comment Where TableName='Office_Document' Group By CID) DC On A.ID=DC.CID
        Left Join (
            Select C.CID,Count(*) As NotCommentReadNum From Office_Comment C
            Where C.TableName='Office_Document'
                And Not Exists (Select 1 From Office_ReadLog Where DataTable='Office_Comment' And ReadUserID=@UserID And CID=C.ID)
            Group By C.CID
        ) DCR On A.ID=DCR.CID
        Where A.ID IN (Select ID From #Picked)
        Order By A.SendDate Desc,A.ID Desc
    Drop Table #Picked
END
GO

-- The home page's list of the same documents, with the columns of Document.HomeMyReceive(string, int).
CREATE PROCEDURE Office_Document_HomeSearch
    @UserID bigint,
    @DocCode varchar(2000) = NULL,
    @Title varchar(2000) = NULL,
    @SendOrg varchar(2000) = NULL,
    @ClassID varchar(2000) = NULL
AS
BEGIN
    Declare @MinDate datetime
    IF IsNull((Select Top 1 ParamValue From System_ParamValue Where ParamTypeID='10052002' Order By OrderID),'1')='1'
        Select @MinDate=Max(ChangeDate) From HumanResource_ChangeDetail Where UserID=@UserID
    Select A.*,U.UserName As SendUserName,MR.MyReadNum,P.ParamValueName As ClassName
    From Office_Document A
    Left Join System_ParamValue P On A.ClassID=P.ParamValueID And P.ParamTypeID='10052001'
    Left Join System_Users U On A.CreateUserID=U.UserID
    Left Join (Select CID,Count(*) As MyReadNum From Office_ReadLog Where DataTable='Office_Document' And ReadUserID=@UserID Group By CID) MR On A.ID=MR.CID
    Where A.ID IN (
        Select RelateID From Office_RelateUser
        Where TableName in ('Office_Document_C','Office_Document_M')
            And ((TypeID=1 And CID=@UserID)
                Or (TypeID=2 And CID IN (Select DepartmentID From System_Users Where UserID=@UserID Union Select DepartmentID From System_UserDepartment Where UserID=@UserID)))
    )
    And A.ID Not IN (
        Select CID From Office_UserDelete Where TableName='Office_Document' And UserID=@UserID
        Union
        Select CID From Office_UserDelete Where TableName='Office_Document_Send' And CID Not IN (Select CID From Office_ReadLog Where DataTable='Office_Document' And ReadUserID=@UserID)
    )
    And IsNull(A.Status,0) Not IN (0)
    And (@MinDate Is Null Or IsNull(DateDiff(d,A.SendDate,@MinDate),0)<=0 Or Not Exists (
        Select 1 From Office_RelateUser R Where R.RelateID=A.ID And R.TypeID=2 And R.CID IN (Select DepartmentID From System_Users Where UserID=@UserID)))
    And (@DocCode Is Null Or A.DocCode Like '%'+@DocCode+'%')
    And (@Title Is Null Or A.Title Like '%'+@Title+'%')
    And (@SendOrg Is Null Or A.SendOrg Like '%'+@SendOrg+'%')
    And (@ClassID Is Null Or A.ClassID=@ClassID)
    Order By A.ID Desc
END
GO
