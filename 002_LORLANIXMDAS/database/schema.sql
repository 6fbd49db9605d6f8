-- MDAS database schema: the tables and columns the MDAS library reads and writes.

CREATE TABLE dbo.U_AppIDs (
    Code int NOT NULL PRIMARY KEY,
    ModuleName varchar(50) NULL
);

CREATE TABLE dbo.LU_Gender_I (
    Code int NOT NULL PRIMARY KEY,
    UserDescription varchar(50) NULL
);

CREATE TABLE dbo.AB_Main (
    UniversalID int NOT NULL PRIMARY KEY,
    AppID int NULL,
    ChartNumber varchar(20) NULL,
    EncounterNumber varchar(20) NULL,
    RegisterNumber varchar(20) NULL,
    FirstName varchar(50) NULL,
    LastName varchar(50) NULL,
    BirthDate datetime NULL,
    HealthCareNumber varchar(20) NULL,
    Gender int NULL,
    AdmitDate datetime NULL,
    DischargeDate datetime NULL
);

CREATE TABLE dbo.LU_CodeFile (
    Code int NOT NULL PRIMARY KEY,
    LookupID int NOT NULL,
    DisplayCode varchar(20) NULL,
    UserDescription varchar(100) NULL,
    CIHIValue varchar(20) NULL,
    InterfaceIn varchar(50) NULL,
    ValidFrom datetime NULL,
    ValidTo datetime NULL
);

CREATE TABLE dbo.LLU_MDAS_Group_Sensitivity (
    LUCode int NOT NULL PRIMARY KEY,
    SensitivityLevel int NOT NULL
);

CREATE TABLE dbo.U_Users (
    Code int NOT NULL PRIMARY KEY,
    UserName varchar(50) NOT NULL,
    UserDescription varchar(100) NULL,
    DisplayCode varchar(20) NULL,
    RoleID int NOT NULL DEFAULT 0,
    MDASSensitvity varchar(10) NULL,
    PermitDAS int NOT NULL DEFAULT 1,
    PermitMDASLayer int NOT NULL DEFAULT 1,
    PermitMDASPrivacy int NOT NULL DEFAULT 1,
    MDASRecordLock int NOT NULL DEFAULT 0
);

CREATE TABLE dbo.wrSysUFields (
    UserID int NOT NULL,
    AppID int NOT NULL,
    FieldID int NOT NULL,
    FieldOcc int NOT NULL DEFAULT 1,
    SortOrder int NOT NULL,
    HeaderText varchar(50) NULL,
    Header_User varchar(50) NULL,
    Header_CIHI_English varchar(100) NULL,
    CIHI_ID varchar(20) NULL,
    SystemTable varchar(50) NULL,
    SystemTableID int NULL,
    SystemName varchar(50) NULL,
    MultipleIndex int NOT NULL DEFAULT 0,
    DataType int NOT NULL,
    LookupTable varchar(50) NULL,
    FieldSize int NOT NULL DEFAULT 50,
    FieldVisible int NOT NULL DEFAULT 1,
    FieldEnabled int NOT NULL DEFAULT 1,
    FieldChanged int NOT NULL DEFAULT 0,
    MandatoryStatus int NOT NULL DEFAULT 0,
    PRIMARY KEY (UserID, AppID, FieldID, FieldOcc)
);

-- Each user's field names, from the layout the user works with: own rows, or the role's when RoleID is set.
CREATE VIEW dbo.U_UsersFields AS
    SELECT DISTINCT u.Code AS UserID, f.FieldID, f.Header_User FROM dbo.U_Users u
    JOIN dbo.wrSysUFields f ON f.UserID = CASE u.RoleID WHEN 0 THEN u.Code ELSE u.RoleID END;

CREATE TABLE dbo.U_ResourceStrings (
    RecordID int NOT NULL PRIMARY KEY,
    StringE varchar(255) NULL
);

CREATE TABLE dbo.MG_Messages (
    MessageKey int NOT NULL PRIMARY KEY,
    MessageType int NULL,
    MessageText varchar(1000) NULL,
    ResponseType int NULL
);

CREATE TABLE dbo.M_VersionMDASDep (
    DepName varchar(255) NOT NULL PRIMARY KEY
);

CREATE TABLE dbo.LU_Reports (
    ID int NOT NULL PRIMARY KEY,
    AppID int NOT NULL,
    UserDescription varchar(100) NULL,
    ReportPath varchar(255) NULL,
    InstitutionNumber int NULL,
    RoleID int NULL,
    ValidFrom datetime NOT NULL,
    ValidTo datetime NOT NULL
);

CREATE TABLE dbo.W_CustomUserSettingsMDAS (
    UserID int NOT NULL,
    Folder varchar(50) NOT NULL,
    Property varchar(100) NOT NULL,
    Val varchar(255) NULL,
    PRIMARY KEY (UserID, Folder, Property)
);

CREATE TABLE dbo.tMDAS_Record (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    UniversalID int NULL,
    Group1 int NULL,
    Group2 int NULL,
    Group3 int NULL,
    SensitivityLevel int NULL,
    DocumentNote varchar(255) NULL,
    DocumentDatabase varchar(50) NULL,
    DocumentServer varchar(50) NULL,
    ChartNo varchar(20) NULL,
    EncounterNo varchar(20) NULL,
    RegisterNo varchar(20) NULL,
    HealthCareNo varchar(20) NULL,
    AdmitDt datetime NULL,
    DischargeDt datetime NULL,
    AdmitTime varchar(5) NULL,
    DischargeTime varchar(5) NULL,
    LockedBy int NULL,
    LockedDate datetime NULL,
    LockNote varchar(255) NULL
);

CREATE TABLE dbo.tMDAS_Document_Record_Link (
    ID uniqueidentifier NOT NULL,
    Occurrence int NOT NULL,
    DocumentID uniqueidentifier NULL,
    DocumentType int NULL,
    DocumentSize varchar(20) NULL,
    DocumentName varchar(255) NULL,
    DocumentNote varchar(255) NULL,
    PRIMARY KEY (ID, Occurrence)
);

CREATE TABLE dbo.tMDAS_Document_OrphenInfo (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    ScanGroup uniqueidentifier NULL,
    ScanComment varchar(255) NULL
);

CREATE TABLE dbo.tMDAS_Document (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    ImgData varbinary(max) NULL
);

CREATE TABLE dbo.tMDAS_LayerInfo (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    RecordID uniqueidentifier NOT NULL,
    LayerNumber int NOT NULL,
    LayerNote varchar(255) NULL
);

CREATE TABLE dbo.tMDAS_Audit (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    RecordID uniqueidentifier NOT NULL,
    FieldID int NOT NULL,
    Occurrence int NOT NULL,
    UserID int NOT NULL,
    Updated datetime NOT NULL,
    OldValue varchar(1000) NULL,
    NewValue varchar(1000) NULL
);

CREATE TABLE dbo.tMDAS_UpdateHistory (
    ID uniqueidentifier NOT NULL,
    UserID int NOT NULL,
    ActionDate datetime NOT NULL,
    UpdateType int NOT NULL,
    UpdateNote varchar(1000) NULL
);

CREATE TABLE dbo.tMDAS_LU_System (
    Code int NOT NULL PRIMARY KEY,
    DisplayDescription varchar(100) NULL
);

CREATE TABLE dbo.tMDAS_Record_Lock (
    RecordID uniqueidentifier NOT NULL PRIMARY KEY,
    UserID int NOT NULL,
    DateLocked datetime NOT NULL
);

CREATE TABLE dbo.tMDAS_SYS_Login (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    UserID int NOT NULL,
    LoginTime datetime NOT NULL,
    LogoutTime datetime NULL
);

CREATE TABLE dbo.tMDAS_SYS_Docking (
    UserID int NOT NULL PRIMARY KEY,
    DockingData varbinary(max) NULL
);
