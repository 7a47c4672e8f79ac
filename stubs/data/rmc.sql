-- Stand-in for the RMC database (SQL Server in production): the tables the adapters read and
-- write, with a few sample assets, alarms and one open service request. Run once on an empty file.
CREATE TABLE IF NOT EXISTS Asset (
    Id INTEGER PRIMARY KEY,
    Uid TEXT NOT NULL,
    Type TEXT NOT NULL,
    SystemUid TEXT,
    Code TEXT,
    Description TEXT,
    DeviceType TEXT,
    ExternalKey TEXT,
    LastUpdate TEXT NOT NULL,
    Geometry BLOB,
    Parameters TEXT NOT NULL DEFAULT '{}'
);

CREATE TABLE IF NOT EXISTS Alarm (
    AlarmInstanceID INTEGER PRIMARY KEY,
    ObjectID INTEGER NOT NULL,
    ObjectTypeID INTEGER NOT NULL,
    Code TEXT,
    Description TEXT,
    StartTime TEXT,
    EndTime TEXT,
    GenerateServiceRequest INTEGER NOT NULL,
    AlarmCount INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS ServiceRequest (
    ServiceRequestGroupID TEXT PRIMARY KEY,
    ObjectID INTEGER,
    ObjectTypeID INTEGER,
    ObjectAlarmInstanceID INTEGER,
    IncidentID TEXT,
    StatusID TEXT,
    AssetNumber TEXT,
    ExternalDefectCategory TEXT,
    StatusDate TEXT,
    ReportDate TEXT,
    ParametersForUI TEXT
);

CREATE TABLE IF NOT EXISTS EamsGisAlignmentStatus (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    StatusTime TEXT,
    CreatedAt TEXT,
    DeviceType TEXT,
    TotalEamsGisAsset INTEGER,
    TotalOmniaAssets INTEGER,
    AssetToBeChecked INTEGER,
    GisOnly INTEGER,
    Linked INTEGER,
    Lost INTEGER,
    Mismatch INTEGER,
    MultiMatch INTEGER,
    RMCSSOnly INTEGER
);

-- Detection units aligned with the trafficDetectors layer (101 Linked, 102 Mismatch, 103 Lost,
-- 104 MultiMatch, 105 NoMatch, 106 not flagged for EAMS) and the trafficCameras layer (201 Linked).
INSERT INTO Asset (Id, Uid, Type, SystemUid, Code, Description, DeviceType, ExternalKey, LastUpdate, Geometry, Parameters) VALUES
(101, 'c0a80101-0000-4000-8000-000000000101', 'DetectionUnit', '7f1c2d3e-0000-4000-8000-00000000aaaa', 'DU-101', 'Detector North 1', 'Flux', 'e1000000-0000-4000-8000-000000000101', '2026-07-01 08:00:00', X'0101000000A4703D0AD7C349400AD7A3703D4A3940',
 '{"EAMS":"true","GlobalId":"{G-101}","AssetTag":"TD-101","HierarchyId":"H-101","MXASSETNUM":"M-101"}'),
(102, 'c0a80101-0000-4000-8000-000000000102', 'DetectionUnit', '7f1c2d3e-0000-4000-8000-00000000aaaa', 'DU-102', 'Detector North 2', 'Flux', 'e1000000-0000-4000-8000-000000000102', '2026-07-01 08:00:00', X'010100000085EB51B81EC54940CDCCCCCCCC4C3940',
 '{"EAMS":"true","GlobalId":"{G-102}","AssetTag":"TD-102","HierarchyId":"H-102-OLD","MXASSETNUM":"M-102"}'),
(103, 'c0a80101-0000-4000-8000-000000000103', 'DetectionUnit', '7f1c2d3e-0000-4000-8000-00000000aaaa', 'DU-103', 'Detector South 1', 'RTMS', 'e1000000-0000-4000-8000-000000000103', '2026-07-01 08:00:00', X'01010000006666666666C649408FC2F5285C4F3940',
 '{"EAMS":"true","GlobalId":"{G-103}","AssetTag":"TD-103"}'),
(104, 'c0a80101-0000-4000-8000-000000000104', 'DetectionUnit', '7f1c2d3e-0000-4000-8000-00000000aaaa', 'DU-104', 'Detector South 2', 'RTMS', 'e1000000-0000-4000-8000-000000000104', '2026-07-01 08:00:00', X'010100000048E17A14AEC7494052B81E85EB513940',
 '{"EAMS":"true","AssetTag":"TD-104"}'),
(105, 'c0a80101-0000-4000-8000-000000000105', 'DetectionUnit', '7f1c2d3e-0000-4000-8000-00000000aaaa', 'DU-105', 'Detector East 1', 'Iteris', 'e1000000-0000-4000-8000-000000000105', '2026-07-01 08:00:00', NULL,
 '{"EAMS":"true","AssetTag":"TD-105"}'),
(106, 'c0a80101-0000-4000-8000-000000000106', 'DetectionUnit', '7f1c2d3e-0000-4000-8000-00000000aaaa', 'DU-106', 'Detector East 2', 'Iteris', 'e1000000-0000-4000-8000-000000000106', '2026-07-01 08:00:00', NULL,
 '{"EAMS":"false","AssetTag":"TD-106"}'),
(201, 'c0a80101-0000-4000-8000-000000000201', 'DetectionUnit', 'D55B96A5-A4D2-4337-BA46-4125BA49A11B', 'ARH-201', 'Plate camera West 1', 'ARH', 'e1000000-0000-4000-8000-000000000201', '2026-07-01 08:00:00', X'0101000000295C8FC2F5C8494014AE47E17A543940',
 '{"EAMS":"true","GlobalId":"{C-201}","AssetTag":"TC-201","HierarchyId":"HC-201","MXASSETNUM":"MC-201","EAMS_STATUS":"LINKED"}');

-- Cameras raising alarms for the fault adapter (301 with MXASSETNUM, 302 without).
INSERT INTO Asset (Id, Uid, Type, SystemUid, Code, Description, DeviceType, ExternalKey, LastUpdate, Geometry, Parameters) VALUES
(301, '380453d6-219b-4a06-86e0-5bfa3d62b3e7', 'Camera', NULL, 'CAM-301', 'CCTV Ring Road 1', 'PTZ', 'e1000000-0000-4000-8000-000000000301', '2026-07-01 08:00:00', X'01010000000000000000C0494048E17A14AE473940',
 '{"MXASSETNUM":"MX-301"}'),
(302, '380453d6-219b-4a06-86e0-5bfa3d62b302', 'Camera', NULL, 'CAM-302', 'CCTV Ring Road 2', 'PTZ', 'e1000000-0000-4000-8000-000000000302', '2026-07-01 08:00:00', X'0101000000E17A14AE47C1494085EB51B81E453940',
 '{}');

INSERT INTO Alarm (AlarmInstanceID, ObjectID, ObjectTypeID, Code, Description, StartTime, EndTime, GenerateServiceRequest, AlarmCount) VALUES
(133592, 301, 2, 'CAM_VIDEO_LOSS', 'Video signal lost', '2026-07-02 10:00:00', NULL, 1, 1),
(133593, 302, 2, 'CAM_VIDEO_LOSS', 'Video signal lost', '2026-07-02 10:05:00', NULL, 1, 1),
(133594, 301, 2, 'CAM_COMM_FAIL', 'Communication failure, repeated', '2026-07-02 11:00:00', NULL, 1, 2);

-- An open service request of detector 103, which blocks a new one from the alignment.
INSERT INTO ServiceRequest (ServiceRequestGroupID, ObjectID, ObjectTypeID, ObjectAlarmInstanceID, IncidentID, StatusID, AssetNumber, ExternalDefectCategory, StatusDate, ReportDate, ParametersForUI) VALUES
('5a0f0b1e-0000-4000-8000-000000000103', 103, 1, NULL, '5001', 'NEW', NULL, 'GIS', '2026-07-03 09:00:00', '2026-07-03 09:00:00', '{}');
