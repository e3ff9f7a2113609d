-- SQL Server schema of SQLHelper and TMeasureMSSQLDAL
CREATE TABLE TMeasureResult (
    Id int IDENTITY(1,1) PRIMARY KEY,
    CarID nvarchar(50),
    CarType nvarchar(50),
    SumMeasureItems int,
    GoodMeasureItems int,
    NoGoodMeasureItems int,
    RejectMeasureItems int,
    FPY nvarchar(20),
    MeasureDate datetime,
    Result int,
    Remark nvarchar(200)
);

CREATE TABLE TMeasureData (
    Id int IDENTITY(1,1) PRIMARY KEY,
    CarID nvarchar(50),
    CarType nvarchar(50),
    MeasPointName nvarchar(50),
    DimensionName nvarchar(20),
    NormalValue nvarchar(20),
    LowerTolVal nvarchar(20),
    UpperTolVal nvarchar(20),
    MeasureValue nvarchar(20),
    MeasureItemResult nvarchar(20),
    MeasureDate datetime,
    Remark nvarchar(200)
);

CREATE TABLE TTolerance (
    Id int IDENTITY(1,1) PRIMARY KEY,
    CarType nvarchar(50),
    MeasurePointName nvarchar(50),
    DimensionName nvarchar(20),
    TolLower float,
    TolUpper float,
    CreateTime datetime,
    Remark nvarchar(200)
);

CREATE TABLE TRange (
    Id int IDENTITY(1,1) PRIMARY KEY,
    CarType nvarchar(50),
    RangeName nvarchar(50),
    RangePoint nvarchar(50),
    RangeLower float,
    RangeUpper float,
    CreateTime datetime,
    Remark nvarchar(200)
);

CREATE TABLE TRangeData (
    Id int IDENTITY(1,1) PRIMARY KEY,
    CarID nvarchar(50),
    RangeName nvarchar(50),
    RangeValue nvarchar(20),
    RangeLowUpp nvarchar(50),
    Result int,
    CreateTime datetime,
    Remark nvarchar(200)
);

CREATE TABLE MaintenanceInfo (
    Id int PRIMARY KEY,
    Station1PartID nvarchar(50),
    Station2PartID nvarchar(50),
    Station3PartID nvarchar(50),
    Station4PartID nvarchar(50),
    Station5PartID nvarchar(50),
    Station6PartID nvarchar(50),
    Station7PartID nvarchar(50)
);

INSERT INTO MaintenanceInfo (Id, Station1PartID, Station2PartID, Station3PartID, Station4PartID, Station5PartID, Station6PartID, Station7PartID)
VALUES (1, 'empty', 'empty', 'empty', 'empty', 'empty', 'empty', 'empty');

CREATE TABLE TTempSaveVIN (
    Id int IDENTITY(1,1) PRIMARY KEY,
    CarVIN nvarchar(50)
);

CREATE TABLE IOTUploadLog (
    Id int IDENTITY(1,1) PRIMARY KEY,
    CarID nvarchar(50),
    Content nvarchar(4000),
    CreateTime datetime,
    IsUploaded int,
    FPY nvarchar(20)
);

CREATE TABLE CsvReportUploadLog (
    Id int IDENTITY(1,1) PRIMARY KEY,
    CarID nvarchar(50),
    TargetPath nvarchar(260),
    BackupPath nvarchar(260),
    CreateTime datetime,
    IsUploaded int
);

CREATE TABLE PlcCarStationLog (
    Id int IDENTITY(1,1) PRIMARY KEY,
    CarID nvarchar(50),
    ArriveTime datetime,
    StartMeasureTime datetime,
    LeaveTime datetime,
    MeasureStatus nvarchar(20)
);

CREATE TABLE TWorkpieceList (
    Id int IDENTITY(1,1) PRIMARY KEY,
    WorkpieceID nvarchar(50),
    DrawerID nvarchar(50),
    WorkpieceType nvarchar(50),
    TrayType nvarchar(50),
    WorkpieceStatus nvarchar(50),
    WorkpiecePos nvarchar(50)
);
