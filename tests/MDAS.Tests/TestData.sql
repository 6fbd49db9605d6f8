-- Test data: users, layout, visits, lookups and records (loaded after the schema and reference data).


INSERT INTO dbo.U_AppIDs (Code, ModuleName) VALUES (1, 'Inpatient');

INSERT INTO dbo.LU_Gender_I (Code, UserDescription) VALUES (1, 'Male'), (2, 'Female');

INSERT INTO dbo.U_Users (Code, UserName, UserDescription, DisplayCode, RoleID, MDASSensitvity, PermitDAS, PermitMDASLayer, PermitMDASPrivacy, MDASRecordLock) VALUES
(1, 'admin', 'Admin User', 'ADM', 0, '200409', 6, 4, 4, 1),
(2, 'clerk', 'Clerk User', 'CLK', 1, '200404', 3, 2, 2, 0),
(3, 'guest', 'Guest', 'GST', 0, '', 1, 1, 1, 0);

INSERT INTO dbo.wrSysUFields (UserID, AppID, FieldID, SortOrder, HeaderText, Header_User, Header_CIHI_English, CIHI_ID, SystemTable, SystemTableID, SystemName, MultipleIndex, DataType, LookupTable, FieldSize, FieldVisible) VALUES
(1, 1, 4800, 10, 'Visit', 'Visit', 'Visit', 'C4800', 'tMDAS_Record', 1, 'UniversalID', 0, 80, 'AB_Main', 50, 1),
(1, 1, 202, 20, 'Visit', 'Health Card', 'Health Card', 'C202', 'tMDAS_Record', 1, 'HealthCareNo', 0, 98, NULL, 20, 2),
(1, 1, 4801, 30, 'Visit', 'Chart', 'Chart', 'C4801', 'tMDAS_Record', 1, 'ChartNo', 0, 98, NULL, 20, 2),
(1, 1, 4802, 40, 'Visit', 'Encounter', 'Encounter', 'C4802', 'tMDAS_Record', 1, 'EncounterNo', 0, 98, NULL, 20, 2),
(1, 1, 4803, 50, 'Visit', 'Admit Date', 'Admit Date', 'C4803', 'tMDAS_Record', 1, 'AdmitDt', 0, 11, NULL, 10, 2),
(1, 1, 4815, 60, 'Visit', 'Admit Time', 'Admit Time', 'C4815', 'tMDAS_Record', 1, 'AdmitTime', 0, 15, NULL, 5, 2),
(1, 1, 4804, 70, 'Visit', 'Discharge Date', 'Discharge Date', 'C4804', 'tMDAS_Record', 1, 'DischargeDt', 0, 11, NULL, 10, 2),
(1, 1, 4816, 80, 'Visit', 'Discharge Time', 'Discharge Time', 'C4816', 'tMDAS_Record', 1, 'DischargeTime', 0, 15, NULL, 5, 2),
(1, 1, 4805, 90, 'Visit', 'Register', 'Register', 'C4805', 'tMDAS_Record', 1, 'RegisterNo', 0, 98, NULL, 20, 2),
(1, 1, 4806, 100, 'Document', 'Note', 'Note', 'C4806', 'tMDAS_Record', 1, 'DocumentNote', 0, 98, NULL, 255, 1),
(1, 1, 4807, 110, 'Document', 'Group', 'Group', 'C4807', 'tMDAS_Record', 1, 'Group1', 0, 26, '71', 50, 1),
(1, 1, 4820, 120, 'Document', 'Privacy', 'Privacy', 'C4820', 'tMDAS_Record', 1, 'SensitivityLevel', 0, 26, '74', 50, 1),
(1, 1, 4810, 130, 'Document', 'Document Database', 'Document Database', 'C4810', 'tMDAS_Record', 1, 'DocumentDatabase', 0, 98, NULL, 50, 2),
(1, 1, 4811, 140, 'Document', 'Document Server', 'Document Server', 'C4811', 'tMDAS_Record', 1, 'DocumentServer', 0, 98, NULL, 50, 2),
(1, 1, 4812, 150, 'Document', 'Document', 'Document', 'C4812', 'tMDAS_Document_Record_Link', 2, 'DocumentID', 1, 98, NULL, 36, 2),
(1, 1, 4813, 160, 'Document', 'Document Type', 'Document Type', 'C4813', 'tMDAS_Document_Record_Link', 2, 'DocumentType', 1, 98, NULL, 5, 2),
(1, 1, 4819, 170, 'Document', 'Attachment', 'Attachment', 'C4819', 'tMDAS_Document_Record_Link', 2, 'DocumentName', 1, 98, NULL, 255, 2),
(1, 1, 4814, 180, 'Document', 'Attachment Size', 'Attachment Size', 'C4814', 'tMDAS_Document_Record_Link', 2, 'DocumentSize', 1, 98, NULL, 20, 2),
(1, 1, 4817, 190, 'Scan', 'Scan Group', 'Scan Group', 'C4817', 'tMDAS_Document_OrphenInfo', 3, 'ScanGroup', 0, 98, NULL, 36, 2),
(1, 1, 4818, 200, 'Scan', 'Scanning Note', 'Scanning Note', 'C4818', 'tMDAS_Document_OrphenInfo', 3, 'ScanComment', 0, 98, NULL, 255, 2),
(1, 1, 4821, 210, 'Lock', 'Locked By', 'Locked By', 'C4821', 'tMDAS_Record', 1, 'LockedBy', 0, 26, 'U_Users', 50, 2),
(1, 1, 4822, 220, 'Lock', 'Locked Date', 'Locked Date', 'C4822', 'tMDAS_Record', 1, 'LockedDate', 0, 11, NULL, 10, 2),
(1, 1, 4823, 230, 'Lock', 'Lock Note', 'Lock Note', 'C4823', 'tMDAS_Record', 1, 'LockNote', 0, 98, NULL, 255, 2);

INSERT INTO dbo.AB_Main (UniversalID, AppID, ChartNumber, EncounterNumber, RegisterNumber, FirstName, LastName, BirthDate, HealthCareNumber, Gender, AdmitDate, DischargeDate) VALUES
(1001, 1, 'C100', 'E100', 'R100', 'John', 'Smith', '1970-02-03 00:00:00.000', 'HCN100', 1, '2024-01-05 00:00:00.000', '2024-01-10 00:00:00.000'),
(1002, 1, 'C100', 'E101', 'R101', 'John', 'Smith', '1970-02-03 00:00:00.000', 'HCN100', 1, '2024-03-01 00:00:00.000', '2024-03-04 00:00:00.000'),
(1003, 1, 'C200', 'E200', 'R200', 'Mary', 'Jones', '1985-06-07 00:00:00.000', 'HCN200', 2, '2024-02-02 00:00:00.000', '2024-02-05 00:00:00.000'),
(1004, 1, 'C300', 'E300', 'R300', 'Bob', 'Brown', '1990-09-09 00:00:00.000', 'HCN300', 1, '2024-04-01 00:00:00.000', '2024-04-02 00:00:00.000');

INSERT INTO dbo.LU_CodeFile (Code, LookupID, DisplayCode, UserDescription, CIHIValue, InterfaceIn, ValidFrom, ValidTo) VALUES
(7101, 71, 'LAB', 'Laboratory', 'L', 'GRP-LAB', '2000-01-01 00:00:00.000', '2099-12-31 00:00:00.000'),
(7102, 71, 'RAD', 'Radiology', 'R', 'GRP-RAD', '2000-01-01 00:00:00.000', '2099-12-31 00:00:00.000'),
(7103, 71, 'RADX', 'Radiology Extra', 'RX', 'GRP-RADX', '2000-01-01 00:00:00.000', '2099-12-31 00:00:00.000'),
(7104, 71, 'CONS', 'Consent', 'C', 'GRP-CONS', '2000-01-01 00:00:00.000', '2099-12-31 00:00:00.000'),
(200404, 74, 'GEN', 'General', 'G', '', '2000-01-01 00:00:00.000', '2099-12-31 00:00:00.000'),
(200405, 74, 'LOW', 'Low', '1', '', '2000-01-01 00:00:00.000', '2099-12-31 00:00:00.000'),
(200406, 74, 'MED', 'Medium', '2', '', '2000-01-01 00:00:00.000', '2099-12-31 00:00:00.000'),
(200407, 74, 'HIGH', 'High', '3', '', '2000-01-01 00:00:00.000', '2099-12-31 00:00:00.000'),
(200408, 74, 'VIP', 'Very Important', '4', '', '2000-01-01 00:00:00.000', '2099-12-31 00:00:00.000'),
(200409, 74, 'STAFF', 'Staff', '5', '', '2000-01-01 00:00:00.000', '2099-12-31 00:00:00.000');

INSERT INTO dbo.LLU_MDAS_Group_Sensitivity (LUCode, SensitivityLevel) VALUES (7101, 200404), (7102, 200407), (7104, 200406);

INSERT INTO dbo.tMDAS_Record (ID, UniversalID, Group1, SensitivityLevel, DocumentNote, AdmitDt, AdmitTime, DischargeTime) VALUES
('aaaaaaaa-0000-0000-0000-000000000001', 1001, 7101, 200404, 'Admission form', '2024-01-05 00:00:00.000', '08:30', '14:45'),
('aaaaaaaa-0000-0000-0000-000000000002', 1001, 7102, 200408, 'Chest x-ray', NULL, NULL, NULL),
('aaaaaaaa-0000-0000-0000-000000000003', 0, NULL, 200404, '', NULL, NULL, NULL),
('aaaaaaaa-0000-0000-0000-000000000004', 1003, 7104, 200404, 'Consent', NULL, NULL, NULL),
('aaaaaaaa-0000-0000-0000-000000000005', 0, NULL, 200404, '', NULL, NULL, NULL);

INSERT INTO dbo.tMDAS_Document_OrphenInfo (ID, ScanGroup, ScanComment) VALUES ('aaaaaaaa-0000-0000-0000-000000000003', 'bbbbbbbb-0000-0000-0000-000000000001', 'Unknown patient scan'), ('aaaaaaaa-0000-0000-0000-000000000005', 'bbbbbbbb-0000-0000-0000-000000000001', 'Unknown patient scan');

INSERT INTO dbo.tMDAS_Document_Record_Link (ID, Occurrence, DocumentID, DocumentType, DocumentSize, DocumentName) VALUES
('aaaaaaaa-0000-0000-0000-000000000001', 1, 'dddddddd-0000-0000-0000-000000000001', 22, '68 Bytes', 'scan.png'),
('aaaaaaaa-0000-0000-0000-000000000001', 2, 'dddddddd-0000-0000-0000-000000000002', 21, NULL, 'layer.nxp');

INSERT INTO dbo.tMDAS_Document (ID, ImgData) VALUES ('dddddddd-0000-0000-0000-000000000001', X'89504e470d0a1a0a0000000d49484452000000010000000108060000001f15c4890000000b49444154789c6360000200000500017a5eab3f0000000049454e44ae426082');

INSERT INTO dbo.tMDAS_UpdateHistory (ID, UserID, ActionDate, UpdateType) VALUES
('aaaaaaaa-0000-0000-0000-000000000001', 1, '2024-01-06 09:00:00.000', 1),
('aaaaaaaa-0000-0000-0000-000000000002', 1, '2024-01-07 09:00:00.000', 1),
('aaaaaaaa-0000-0000-0000-000000000003', 1, '2024-01-08 09:00:00.000', 1),
('aaaaaaaa-0000-0000-0000-000000000004', 1, '2024-01-09 09:00:00.000', 1),
('aaaaaaaa-0000-0000-0000-000000000005', 1, '2024-01-09 10:00:00.000', 1);

INSERT INTO dbo.tMDAS_Audit (ID, RecordID, FieldID, Occurrence, UserID, Updated, OldValue, NewValue) VALUES ('eeeeeeee-0000-0000-0000-000000000001', 'aaaaaaaa-0000-0000-0000-000000000001', 4806, 1, 1, '2024-01-06 10:00:00.000', 'Admission', 'Admission form');

INSERT INTO dbo.LU_Reports (ID, AppID, UserDescription, ReportPath, InstitutionNumber, RoleID, ValidFrom, ValidTo) VALUES
(1, 1, 'Record summary', 'summary.rpt', NULL, NULL, '2000-01-01 00:00:00.000', '2099-12-31 00:00:00.000'),
(2, 1, 'Expired report', 'old.rpt', NULL, NULL, '2000-01-01 00:00:00.000', '2001-01-01 00:00:00.000'),
(3, 1, 'Other institution', 'other.rpt', 5, NULL, '2000-01-01 00:00:00.000', '2099-12-31 00:00:00.000'),
(4, 1, 'Role 7 report', 'role7.rpt', NULL, 7, '2000-01-01 00:00:00.000', '2099-12-31 00:00:00.000');

INSERT INTO dbo.W_CustomUserSettingsMDAS (UserID, Folder, Property, Val) VALUES (1, 'Settings', 'MDAS_M20Grid_grdMainGrid_Field_CW', '180');
