-- The program's database (SQLite). Tables and columns are named as the code names them.
-- Applied at each start; every statement keeps what is already there.

CREATE TABLE IF NOT EXISTS tblDevices
(
    Id INTEGER PRIMARY KEY,
    Ip TEXT NOT NULL DEFAULT '127.0.0.1',
    Port INTEGER NOT NULL DEFAULT 0,
    ConnectionPassword INTEGER NOT NULL DEFAULT 0,
    ConnectionProtocol INTEGER NOT NULL DEFAULT 0,
    Type INTEGER NOT NULL DEFAULT 0,
    TemplateType INTEGER NOT NULL DEFAULT 0,
    CardType INTEGER NOT NULL DEFAULT 0,
    CollectMode INTEGER NOT NULL DEFAULT 0,
    LastLogTime TEXT,
    IsActiveMehr INTEGER NOT NULL DEFAULT 0,
    IsActiveFarvardin INTEGER NOT NULL DEFAULT 0,
    IsActivationOK INTEGER NOT NULL DEFAULT 0,
    SyncTimeWithServer INTEGER NOT NULL DEFAULT 0,
    Place TEXT
);

-- Shared own code (devices, users, cards, templates, parts), first needed by the ZKT part.
-- tblDevices columns: every Device_DB member the parts read (Schema.sql is applied to a new database).

CREATE TABLE IF NOT EXISTS tblUsers
(
    User_ID INTEGER PRIMARY KEY,
    User_FPcard TEXT,
    PartID INTEGER NOT NULL DEFAULT 0,
    Name TEXT,
    AdminLevel INTEGER NOT NULL DEFAULT 0,
    securityLevel INTEGER NOT NULL DEFAULT 0,
    accessGroupMask REAL NOT NULL DEFAULT 0,
    authMode INTEGER NOT NULL DEFAULT 0,
    bypassCard INTEGER NOT NULL DEFAULT 0,
    disabled INTEGER NOT NULL DEFAULT 0,
    CardcustomID INTEGER NOT NULL DEFAULT 0,
    startDateTime INTEGER NOT NULL DEFAULT 0,
    expireDateTime INTEGER NOT NULL DEFAULT 0,
    password_string TEXT,
    Pasword_FaceSTtype BLOB,
    headerVersion INTEGER NOT NULL DEFAULT 0,
    reserved TEXT,
    authLimitCount INTEGER NOT NULL DEFAULT 0,
    DuressMask BLOB,
    statusMask INTEGER NOT NULL DEFAULT 0,
    timedAntiPassback INTEGER NOT NULL DEFAULT 0,
    version INTEGER NOT NULL DEFAULT 0,
    CommandCardFlag_BLN INTEGER NOT NULL DEFAULT 0,
    CardFlag_BLN INTEGER NOT NULL DEFAULT 0,
    OPmode_BLN INTEGER NOT NULL DEFAULT 0,
    Dualmode_BLN INTEGER NOT NULL DEFAULT 0,
    Reserved2 TEXT,
    Reserved1 BLOB,
    FingerID_Toosun INTEGER NOT NULL DEFAULT 0,
    AccessRelay_Toosun INTEGER NOT NULL DEFAULT 0,
    AccessRelay_Obvidor INTEGER NOT NULL DEFAULT 0,
    IsActive INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS tblUser_Cards
(
    User_ID INTEGER NOT NULL,
    CardID INTEGER NOT NULL,
    CardType INTEGER NOT NULL DEFAULT 0,
    Brand INTEGER NOT NULL DEFAULT 0,
    IsActive INTEGER NOT NULL DEFAULT 1,
    ByPass INTEGER NOT NULL DEFAULT 0,
    Periority INTEGER NOT NULL DEFAULT 0,
    RegisterDate TEXT NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (User_ID, CardID)
);

-- One template of a user: Kind 0 = finger, 50 = face; TemplateType is an Enums.UserBioMetricFlag.
CREATE TABLE IF NOT EXISTS tblUserFingers
(
    User_ID INTEGER NOT NULL,
    FingerIndex INTEGER NOT NULL,
    Template BLOB NOT NULL,
    CheckSum INTEGER NOT NULL DEFAULT 0,
    Duress INTEGER NOT NULL DEFAULT 0,
    TemplateType INTEGER NOT NULL,
    FingerFlag INTEGER NOT NULL DEFAULT 0,
    Kind INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS tblParts
(
    PartID INTEGER PRIMARY KEY,
    PartName TEXT NOT NULL UNIQUE
);

CREATE TABLE IF NOT EXISTS tblDeviceOperations
(
    DevID INTEGER NOT NULL,
    Operation INTEGER NOT NULL,
    IsSet INTEGER NOT NULL,
    PRIMARY KEY (DevID, Operation)
);

-- Z84 part: the logs read from the devices (DAL.DataTransfer).
-- Suprema (BioStar 1): the logs read from the terminals, a device's status, FaceStation faces.
CREATE TABLE IF NOT EXISTS tblLogs
(
    LogID INTEGER PRIMARY KEY AUTOINCREMENT,
    DeviceID INTEGER NOT NULL,
    UserID INTEGER NOT NULL DEFAULT 0,
    LogDateTime TEXT NOT NULL,
    EventID INTEGER NOT NULL DEFAULT 0,
    DeviceTNA INTEGER NOT NULL DEFAULT 0,
    DevIP TEXT,
    CardNO TEXT,
    DeviceType INTEGER NOT NULL DEFAULT 0,
    RelayActivity INTEGER NOT NULL DEFAULT -1,
    UserLevel INTEGER NOT NULL DEFAULT -1
);

CREATE TABLE IF NOT EXISTS tblDeviceStatus
(
    DevID INTEGER PRIMARY KEY,
    LastReadLogCount INTEGER NOT NULL DEFAULT 0,
    OperationResult INTEGER NOT NULL DEFAULT 0,
    CommunicationStatus INTEGER NOT NULL DEFAULT 0,
    CardIDBitOrder INTEGER NOT NULL DEFAULT 0,
    CardIDByteOrder INTEGER NOT NULL DEFAULT 0,
    CardIDType INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS tblUserFace_StillCut
(
    User_ID INTEGER NOT NULL,
    FaceType INTEGER NOT NULL,
    Image BLOB NOT NULL,
    Length INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS tblUserFace_Template
(
    User_ID INTEGER NOT NULL,
    FaceType INTEGER NOT NULL,
    TemplateNo INTEGER NOT NULL,
    Template BLOB NOT NULL,
    Size INTEGER NOT NULL DEFAULT 0,
    CheckSum INTEGER NOT NULL DEFAULT 0,
    Compressed INTEGER NOT NULL DEFAULT 0,
    UpdatedIndex INTEGER NOT NULL DEFAULT 0
);

-- BioStar 2 (Suprema2): the event codes a device reports live (Device_DB.EventList).
CREATE TABLE IF NOT EXISTS tblDeviceEvents
(
    DeviceID INTEGER NOT NULL,
    EventID INTEGER NOT NULL,
    PRIMARY KEY (DeviceID, EventID)
);

-- One face template of a user: TemplateType FaceSuprema (one row a face) or FaceSupremaF2 (one row a template of a face).
CREATE TABLE IF NOT EXISTS tblUserFaces
(
    User_ID INTEGER NOT NULL,
    FaceIndex INTEGER NOT NULL,
    TemplateIndex INTEGER NOT NULL DEFAULT 0,
    TemplateType INTEGER NOT NULL,
    Flag INTEGER NOT NULL DEFAULT 0,
    NumOfTemplates INTEGER NOT NULL DEFAULT 1,
    IsIR INTEGER NOT NULL DEFAULT 0,
    ImageData BLOB,
    IRImageData BLOB,
    Template BLOB,
    PRIMARY KEY (User_ID, TemplateType, FaceIndex, TemplateIndex)
);
