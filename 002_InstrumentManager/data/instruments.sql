-- Instruments database (Constants.Paths.InstrumentsDb), read by Context/IContext through EF6.
-- Table and column names are those IContext maps: entity names pluralised by EF's convention, and
-- the decimal texts of the Module calls where IContext names a table or column explicitly.
-- Declared types follow the entity properties: integer = long, int = int, bit = bool, real = double.
-- Data: the SIM-150 in two firmware ranges and a four-channel instrument (see README), enough to
-- be listed, created, connected and shown.

PRAGMA foreign_keys = ON;

CREATE TABLE "HWCodes" (
    "Code" integer NOT NULL PRIMARY KEY,
    "ModelCodeName" text NOT NULL,
    "DisplayName" text NOT NULL,
    "Fieldbus" integer NULL,
    "FirmwarePrefix" varchar(50) NOT NULL
);

CREATE TABLE "Instruments" (
    "Id" integer NOT NULL PRIMARY KEY,
    "Name" text NOT NULL,
    "FWFrom" text NOT NULL,
    "FWTo" text NOT NULL,
    "IsHidden" bit NOT NULL,
    "IsLegacy" integer NOT NULL,
    "uC" text NULL,
    "REG_FlagMetrico" integer NOT NULL,
    "REG_InOut" integer NOT NULL,
    "REG_Mvv" integer NOT NULL,
    "REG_CalibPointIndex" integer NOT NULL,
    "REG_CalibWeight" integer NOT NULL,
    "REG_PwdSeed" integer NOT NULL,
    "REG_PwdUser" integer NOT NULL,
    "REG_Echo" integer NOT NULL,
    "REG_weighte10" integer NOT NULL,
    "COM_AddPointCalib" integer NOT NULL,
    "COM_DelPointCalib" integer NOT NULL,
    "COM_ResetCalib" integer NOT NULL
);

CREATE TABLE "Programs" (
    "Code" integer NOT NULL PRIMARY KEY
);

CREATE TABLE "Legals" (
    "Legal" text NOT NULL PRIMARY KEY
);

CREATE TABLE "Tabs" (
    "Id" integer NOT NULL PRIMARY KEY,
    "Name" text NOT NULL,
    "Index" integer NOT NULL,
    "CustomUploadInterface" text NULL
);

CREATE TABLE "Parameters" (
    "Id" integer NOT NULL PRIMARY KEY,
    "Name" text NOT NULL,
    "Comment" text NULL,
    "SevenSegment" text NULL,
    "UnitOfMeasurement" text NULL,
    "DefaultVal" real NOT NULL,
    "MinVal" real NULL,
    "MaxVal" real NULL,
    "MinPar" integer NULL REFERENCES "Parameters" ("Id"),
    "MaxPar" integer NULL REFERENCES "Parameters" ("Id"),
    "GroupName" text NULL,
    "GroupIndex" integer NULL,
    "IsHidden" integer NOT NULL,
    "IsReadOnly" integer NOT NULL,
    "IsProtected" bit NOT NULL
);

CREATE TABLE "Options" (
    "Id" integer NOT NULL PRIMARY KEY,
    "Name" varchar NOT NULL,
    "Notes" text NULL,
    "LinkedParameterId" integer NOT NULL REFERENCES "Parameters" ("Id"),
    "ActiveValue" integer NOT NULL
);

CREATE TABLE "ParameterTypes" (
    "Id" integer NOT NULL PRIMARY KEY,
    "ParameterId" integer NOT NULL REFERENCES "Parameters" ("Id"),
    "Type" varchar NOT NULL,
    "FwValue" int NULL,
    "ComboDisplay" varchar NULL,
    "IsProtected" bit NOT NULL
);

CREATE TABLE "Lcdmessages" (
    "Id" integer NOT NULL PRIMARY KEY,
    "English" text NULL,
    "MaxLen" int NOT NULL
);

CREATE TABLE "Charsets" (
    "Id" integer NOT NULL PRIMARY KEY,
    "Name" text NULL,
    "Filename" text NULL,
    "Code" text NULL,
    "EncodingCode" integer NOT NULL
);

-- DBVersion (IContext: ToTable(Module.rg<string>(167194351))).
CREATE TABLE "167194351" (
    "VersionString" text NOT NULL PRIMARY KEY,
    "Custom" varchar NOT NULL
);

-- Fcfilter (ToTable(Module.ri<string>(-1515016230))).
CREATE TABLE "-1515016230" (
    "Id" integer NOT NULL PRIMARY KEY,
    "LabelValue" text NULL,
    "FwValue" integer NOT NULL,
    "InstrumentId" integer NOT NULL REFERENCES "Instruments" ("Id")
);

-- WpsFilter (ToTable(Module.rh<string>(1455029095))).
CREATE TABLE "1455029095" (
    "Id" integer NOT NULL PRIMARY KEY,
    "LabelValue" text NULL,
    "FwValue" integer NOT NULL,
    "InstrumentId" integer NOT NULL REFERENCES "Instruments" ("Id")
);

-- WpsFcMatch: the last of IContext's ToTable calls for it wins (Module.rk<string>(-1165265156));
-- columns WpsId = Module.rk<string>(261898692), FcId = Module.rk<string>(-1170318563).
CREATE TABLE "-1165265156" (
    "261898692" integer NOT NULL REFERENCES "1455029095" ("Id"),
    "-1170318563" integer NOT NULL REFERENCES "-1515016230" ("Id"),
    PRIMARY KEY ("261898692", "-1170318563")
);

-- InstrumentsLcdmessage: the last ToTable wins (Module.rj<string>(2119428754)); columns
-- IdInstrument = Module.ri<string>(-1807065067), IdMessage = Module.rj<string>(-960124354).
CREATE TABLE "2119428754" (
    "-1807065067" integer NOT NULL REFERENCES "Instruments" ("Id"),
    "-960124354" integer NOT NULL REFERENCES "Lcdmessages" ("Id"),
    PRIMARY KEY ("-1807065067", "-960124354")
);

CREATE TABLE "InstrumentHWCodes" (
    "InstrumentId" integer NOT NULL REFERENCES "Instruments" ("Id"),
    "HWCode" integer NOT NULL REFERENCES "HWCodes" ("Code"),
    PRIMARY KEY ("InstrumentId", "HWCode")
);

CREATE TABLE "InstrumentLegals" (
    "InstrumentId" integer NOT NULL REFERENCES "Instruments" ("Id"),
    "LegalId" text NOT NULL REFERENCES "Legals" ("Legal"),
    PRIMARY KEY ("InstrumentId", "LegalId")
);

CREATE TABLE "InstrumentOptions" (
    "InstrumentId" integer NOT NULL REFERENCES "Instruments" ("Id"),
    "OptionId" integer NOT NULL REFERENCES "Options" ("Id"),
    PRIMARY KEY ("InstrumentId", "OptionId")
);

CREATE TABLE "InstrumentPrograms" (
    "InstrumentId" integer NOT NULL REFERENCES "Instruments" ("Id"),
    "ProgramId" integer NOT NULL REFERENCES "Programs" ("Code"),
    PRIMARY KEY ("InstrumentId", "ProgramId")
);

CREATE TABLE "InstrumentTabs" (
    "InstrumentId" integer NOT NULL REFERENCES "Instruments" ("Id"),
    "TabId" integer NOT NULL REFERENCES "Tabs" ("Id"),
    PRIMARY KEY ("InstrumentId", "TabId")
);

CREATE TABLE "TabParameters" (
    "TabId" integer NOT NULL REFERENCES "Tabs" ("Id"),
    "ParameterId" integer NOT NULL REFERENCES "Parameters" ("Id"),
    PRIMARY KEY ("TabId", "ParameterId")
);

CREATE TABLE "OptionHWCodes" (
    "OptionId" integer NOT NULL REFERENCES "Options" ("Id"),
    "HWCode" integer NOT NULL,
    PRIMARY KEY ("OptionId", "HWCode")
);

CREATE TABLE "OptionInfluences" (
    "OptionId" integer NOT NULL REFERENCES "Options" ("Id"),
    "InfOptionId" integer NOT NULL,
    "AppliedValue" integer NOT NULL,
    PRIMARY KEY ("OptionId", "InfOptionId")
);

CREATE TABLE "OptionLegals" (
    "OptionId" integer NOT NULL REFERENCES "Options" ("Id"),
    "LegalId" text NOT NULL,
    PRIMARY KEY ("OptionId", "LegalId")
);

CREATE TABLE "OptionPrograms" (
    "OptionId" integer NOT NULL REFERENCES "Options" ("Id"),
    "ProgramId" integer NOT NULL,
    PRIMARY KEY ("OptionId", "ProgramId")
);

CREATE TABLE "ParameterEnableds" (
    "Id" integer NOT NULL PRIMARY KEY,
    "ParameterId" integer NOT NULL REFERENCES "Parameters" ("Id"),
    "IfParameter" integer NOT NULL REFERENCES "Parameters" ("Id"),
    "IsValue" integer NULL,
    "IsNotValue" integer NULL
);

CREATE TABLE "ParameterHWCodes" (
    "ParameterId" integer NOT NULL REFERENCES "Parameters" ("Id"),
    "HWCodeCode" integer NOT NULL REFERENCES "HWCodes" ("Code"),
    PRIMARY KEY ("ParameterId", "HWCodeCode")
);

CREATE TABLE "ParameterLegals" (
    "ParameterId" integer NOT NULL REFERENCES "Parameters" ("Id"),
    "LegalId" text NOT NULL REFERENCES "Legals" ("Legal"),
    PRIMARY KEY ("ParameterId", "LegalId")
);

CREATE TABLE "ParameterOptions" (
    "ParameterId" integer NOT NULL REFERENCES "Parameters" ("Id"),
    "OptionId" integer NOT NULL REFERENCES "Options" ("Id"),
    PRIMARY KEY ("ParameterId", "OptionId")
);

CREATE TABLE "ParameterPrograms" (
    "ParameterId" integer NOT NULL REFERENCES "Parameters" ("Id"),
    "ProgramId" integer NOT NULL REFERENCES "Programs" ("Code"),
    PRIMARY KEY ("ParameterId", "ProgramId")
);

CREATE TABLE "ParameterTypesLegals" (
    "ParameterTypeID" integer NOT NULL REFERENCES "ParameterTypes" ("Id") ON DELETE CASCADE,
    "LegalParameterID" integer NOT NULL REFERENCES "Parameters" ("Id"),
    PRIMARY KEY ("ParameterTypeID", "LegalParameterID")
);

-- The data.

-- Client of custom-conf.json.
INSERT INTO "167194351" ("VersionString", "Custom") VALUES ('1.0.0', 'Service');

-- Register 1 of the instrument; a Tlb-type code (IMUtilities.TypeFromCode).
INSERT INTO "HWCodes" ("Code", "ModelCodeName", "DisplayName", "Fieldbus", "FirmwarePrefix")
VALUES (150, 'SIM150', 'SIM-150', NULL, 'SIM150');

-- Firmware 1.02.03 (register 0 = 10203) lies in 1.0.0 .. 1.99.99. IsLegacy 1: the approval flag is
-- read from REG_FlagMetrico.
INSERT INTO "Instruments" ("Id", "Name", "FWFrom", "FWTo", "IsHidden", "IsLegacy", "uC",
    "REG_FlagMetrico", "REG_InOut", "REG_Mvv", "REG_CalibPointIndex", "REG_CalibWeight",
    "REG_PwdSeed", "REG_PwdUser", "REG_Echo", "REG_weighte10",
    "COM_AddPointCalib", "COM_DelPointCalib", "COM_ResetCalib")
VALUES (1, 'SIM-150', '1.0.0', '1.99.99', 0, 1, 'AVR',
    59, 16, 18, 28, 29,
    26, 27, 20, 22,
    101, 105, 104);

-- The SIM-150 of firmware 2.x: a configuration of this range uploaded to a 1.x instrument is
-- migrated (ConnectionWindow.UploadConfiguration compares the ranges).
INSERT INTO "Instruments" ("Id", "Name", "FWFrom", "FWTo", "IsHidden", "IsLegacy", "uC",
    "REG_FlagMetrico", "REG_InOut", "REG_Mvv", "REG_CalibPointIndex", "REG_CalibWeight",
    "REG_PwdSeed", "REG_PwdUser", "REG_Echo", "REG_weighte10",
    "COM_AddPointCalib", "COM_DelPointCalib", "COM_ResetCalib")
VALUES (2, 'SIM-150', '2.0.0', '2.99.99', 0, 1, 'AVR',
    59, 16, 18, 28, 29,
    26, 27, 20, 22,
    101, 105, 104);

-- The four-channel instrument of stubs/Instrument/multichannel.json (a Multichannel HW code).
INSERT INTO "HWCodes" ("Code", "ModelCodeName", "DisplayName", "Fieldbus", "FirmwarePrefix")
VALUES (620, 'MC620', 'MC-620', NULL, 'MC620');
INSERT INTO "Instruments" ("Id", "Name", "FWFrom", "FWTo", "IsHidden", "IsLegacy", "uC",
    "REG_FlagMetrico", "REG_InOut", "REG_Mvv", "REG_CalibPointIndex", "REG_CalibWeight",
    "REG_PwdSeed", "REG_PwdUser", "REG_Echo", "REG_weighte10",
    "COM_AddPointCalib", "COM_DelPointCalib", "COM_ResetCalib")
VALUES (3, 'MC-620', '1.0.0', '1.99.99', 0, 1, 'AVR',
    59, 16, 18, 28, 29,
    26, 27, 20, 22,
    101, 105, 104);

INSERT INTO "InstrumentHWCodes" ("InstrumentId", "HWCode") VALUES (1, 150), (2, 150), (3, 620);

-- Program 0 (BASE), register 4. The SIM-150 1.x also offers the programs of its custom tabs
-- (1 setpoints, 2 LCD messages, 3 printer header, 4 weight filters, 15 formulas).
INSERT INTO "Programs" ("Code") VALUES (0), (1), (2), (3), (4), (15);
INSERT INTO "InstrumentPrograms" ("InstrumentId", "ProgramId") VALUES (1, 0), (1, 1), (1, 2), (1, 3), (1, 4), (1, 15), (2, 0), (3, 0);

-- Approval code Module.rk<string>(687640695): flag 0 in Constants.Collections.ExistingApprovalStates.
INSERT INTO "Legals" ("Legal") VALUES ('687640695');
INSERT INTO "InstrumentLegals" ("InstrumentId", "LegalId") VALUES (1, '687640695'), (2, '687640695'), (3, '687640695');

INSERT INTO "Tabs" ("Id", "Name", "Index", "CustomUploadInterface") VALUES (1, 'tab_Gen', 0, NULL);
INSERT INTO "Tabs" ("Id", "Name", "Index", "CustomUploadInterface") VALUES (2, 'tab_Com', 1, NULL);
INSERT INTO "Tabs" ("Id", "Name", "Index", "CustomUploadInterface") VALUES (3, 'tab_MultiCh', 2, NULL);
INSERT INTO "InstrumentTabs" ("InstrumentId", "TabId") VALUES (1, 1), (1, 2), (2, 1), (2, 2), (3, 1), (3, 2), (3, 3);

-- The SIM-150's custom tabs, one per service (Tab.CustomUploadInterface, Type.GetType on the
-- full name). Each shows when its STATN parameter is shown: the STATN of the program chosen.
INSERT INTO "Tabs" ("Id", "Name", "Index", "CustomUploadInterface")
VALUES
    (4, 'tab_SetPoints', 2, 'InstrumentManager.Services.SetpointsUploadService'),
    (5, 'tab_JollyLanguage', 2, 'InstrumentManager.Services.JollyLanguageService'),
    (6, 'tab_Printer', 2, 'InstrumentManager.Services.PrinterHeaderService'),
    (7, 'tab_WeightFilters', 2, 'InstrumentManager.Services.WeightFiltersService'),
    (8, 'tab_Formulas', 2, 'InstrumentManager.Services.FormulasUploadService');
INSERT INTO "InstrumentTabs" ("InstrumentId", "TabId") VALUES (1, 4), (1, 5), (1, 6), (1, 7), (1, 8);

-- Names are the 4-character tags of the instrument's configuration sector.
INSERT INTO "Parameters" ("Id", "Name", "Comment", "SevenSegment", "UnitOfMeasurement", "DefaultVal", "MinVal", "MaxVal",
    "MinPar", "MaxPar", "GroupName", "GroupIndex", "IsHidden", "IsReadOnly", "IsProtected")
VALUES
    (1, 'FSCA', 'Full scale', 'FSCA', NULL, 10000, 1, 999999, NULL, NULL, NULL, NULL, 0, 0, 0),
    (2, 'DIVI', 'Division', 'DIVI', NULL, 0, 0, 2, NULL, NULL, NULL, NULL, 0, 0, 0),
    (3, 'ZERO', 'Zero offset', 'ZERO', NULL, 0, -100, 100, NULL, NULL, NULL, NULL, 0, 0, 0),
    (4, 'ADDR', 'Address', 'ADDR', NULL, 1, 1, 99, NULL, NULL, NULL, NULL, 0, 0, 0),
    (5, 'ABIL', 'Setpoint enable', 'ABIL', NULL, 0, 0, 1, NULL, NULL, NULL, NULL, 0, 0, 0),
    (6, 'SETP', 'Setpoint', 'SETP', NULL, 50, 0, 1000, NULL, NULL, NULL, NULL, 0, 0, 0);

-- What the multichannel window reads (hidden): RF1_ON opens it (MainWindow.ShowMultichannelWindow),
-- ChannelSelectionUC sets Modbus_state on Auto and ActiveA_Num on Manual.
INSERT INTO "Parameters" ("Id", "Name", "Comment", "SevenSegment", "UnitOfMeasurement", "DefaultVal", "MinVal", "MaxVal",
    "MinPar", "MaxPar", "GroupName", "GroupIndex", "IsHidden", "IsReadOnly", "IsProtected")
VALUES
    (7, 'RF1_ON', 'Channel selection', NULL, NULL, 0, 0, 1, NULL, NULL, NULL, NULL, 1, 0, 0),
    (8, 'Modbus_state', 'Automatic channel search', NULL, NULL, 0, 0, 1, NULL, NULL, NULL, NULL, 1, 0, 0),
    (9, 'ActiveA_Num', 'Active channels', NULL, NULL, 0, 0, 15, NULL, NULL, NULL, NULL, 1, 0, 0);

-- STATN, one per custom tab, each of one program: Parser.RemoveDoubleParameters keeps the one of
-- the program chosen and takes the others out of their tabs. Read-only: its editor is a label.
INSERT INTO "Parameters" ("Id", "Name", "Comment", "SevenSegment", "UnitOfMeasurement", "DefaultVal", "MinVal", "MaxVal",
    "MinPar", "MaxPar", "GroupName", "GroupIndex", "IsHidden", "IsReadOnly", "IsProtected")
VALUES
    (10, 'STATN', 'Station', NULL, NULL, 0, 0, 9, NULL, NULL, NULL, NULL, 0, 1, 0),
    (11, 'STATN', 'Station', NULL, NULL, 0, 0, 9, NULL, NULL, NULL, NULL, 0, 1, 0),
    (12, 'STATN', 'Station', NULL, NULL, 0, 0, 9, NULL, NULL, NULL, NULL, 0, 1, 0),
    (13, 'STATN', 'Station', NULL, NULL, 0, 0, 9, NULL, NULL, NULL, NULL, 0, 1, 0),
    (14, 'STATN', 'Station', NULL, NULL, 0, 0, 9, NULL, NULL, NULL, NULL, 0, 1, 0);
INSERT INTO "ParameterPrograms" ("ParameterId", "ProgramId") VALUES (10, 1), (11, 2), (12, 3), (13, 4), (14, 15);

-- What WeightFiltersService reads: the scale and the FC and WPS values its pair buttons set
-- (hidden, so without type rows they start at 0; scale 0 needs no pair).
INSERT INTO "Parameters" ("Id", "Name", "Comment", "SevenSegment", "UnitOfMeasurement", "DefaultVal", "MinVal", "MaxVal",
    "MinPar", "MaxPar", "GroupName", "GroupIndex", "IsHidden", "IsReadOnly", "IsProtected")
VALUES
    (15, 'FilterScale', 'Filter scale', NULL, NULL, 0, 0, 9, NULL, NULL, NULL, NULL, 1, 0, 0),
    (16, 'FC Filters', 'FC filter', NULL, NULL, 0, 0, 99, NULL, NULL, NULL, NULL, 1, 0, 0),
    (17, 'WPS Filters', 'WPS filter', NULL, NULL, 0, 0, 99, NULL, NULL, NULL, NULL, 1, 0, 0);

-- One real-calibration point (ParameterHelper.PopulateRealCalibrationPoints): its display value,
-- its flag and its mV/V. The P55 names ending in 0 (P5500, P55300) give room for two points, the
-- zero and one more. Hidden, as the calibration tab hides its parameters; that tab (tab_Cal) is not shipped:
-- RealCalibPlotCreator names its chart and grid with the hidden texts, which WPF refuses.
INSERT INTO "Parameters" ("Id", "Name", "Comment", "SevenSegment", "UnitOfMeasurement", "DefaultVal", "MinVal", "MaxVal",
    "MinPar", "MaxPar", "GroupName", "GroupIndex", "IsHidden", "IsReadOnly", "IsProtected")
VALUES
    (18, 'P5500', 'Calibration point 1 value', NULL, NULL, 0, NULL, NULL, NULL, NULL, NULL, NULL, 1, 0, 0),
    (19, 'P55300', 'Calibration point 1 set', NULL, NULL, 0, 0, 1, NULL, NULL, NULL, NULL, 1, 0, 0),
    (20, 'P4A00', 'Calibration point 1 mV/V', NULL, NULL, 0, NULL, NULL, NULL, NULL, NULL, NULL, 1, 0, 0);

INSERT INTO "TabParameters" ("TabId", "ParameterId") VALUES (1, 1), (1, 2), (1, 3), (2, 4), (2, 5), (2, 6), (3, 7), (3, 8), (3, 9),
    (4, 10), (5, 11), (6, 12), (7, 13), (7, 15), (7, 16), (7, 17), (8, 14), (1, 18), (1, 19), (1, 20);

-- Type rows count only from two rows on (Parser): a combo (105), a bool (101), the decimals
-- 2 and 1 of ZERO and SETP, and 0 decimals for FSCA and ADDR.
INSERT INTO "ParameterTypes" ("Id", "ParameterId", "Type", "FwValue", "ComboDisplay", "IsProtected")
VALUES
    (1, 2, '105', 0, '1', 0),
    (2, 2, '105', 1, '2', 0),
    (3, 2, '105', 2, '5', 0),
    (4, 5, '101', 0, 'Off', 0),
    (5, 5, '101', 1, 'On', 0),
    (6, 3, '2', 0, NULL, 0),
    (7, 3, '2', 1, NULL, 0),
    (8, 6, '1', 0, NULL, 0),
    (9, 6, '1', 1, NULL, 0),
    (10, 1, '0', 0, NULL, 0),
    (11, 1, '0', 1, NULL, 0),
    (12, 4, '0', 0, NULL, 0),
    (13, 4, '0', 1, NULL, 0);

-- Option OPZ1 sets ABIL to 1; SETP is shown only while ABIL equals 1.
INSERT INTO "Options" ("Id", "Name", "Notes", "LinkedParameterId", "ActiveValue") VALUES (1, 'OPZ1', NULL, 5, 1);
INSERT INTO "InstrumentOptions" ("InstrumentId", "OptionId") VALUES (1, 1), (2, 1), (3, 1);
INSERT INTO "ParameterOptions" ("ParameterId", "OptionId") VALUES (6, 1);

-- LCD messages and the charsets they are written in (JollyLanguageService): register 78 of the
-- instrument holds the active charset id; each charset's file lies in Paths.Charsets.
-- MaxLen: a message's record on the instrument is 17 bytes.
INSERT INTO "Lcdmessages" ("Id", "English", "MaxLen") VALUES (1, 'ZERO', 17), (2, 'TARE', 17), (3, 'OVERLOAD', 17);
INSERT INTO "Charsets" ("Id", "Name", "Filename", "Code", "EncodingCode")
VALUES
    (1, 'Western European', 'latin1.chr', 'ISO-8859-1', 28591),
    (2, 'Cyrillic', 'cyrillic.chr', 'ISO-8859-5', 28595);

-- Weight filters (WeightFiltersService): the FC and WPS filter values of the instrument and the
-- pairs of them it accepts.
INSERT INTO "-1515016230" ("Id", "LabelValue", "FwValue", "InstrumentId") VALUES (1, 'FC 1', 1, 1), (2, 'FC 2', 2, 1);
INSERT INTO "1455029095" ("Id", "LabelValue", "FwValue", "InstrumentId") VALUES (1, 'WPS 1', 1, 1), (2, 'WPS 2', 2, 1);
INSERT INTO "-1165265156" ("261898692", "-1170318563") VALUES (1, 1), (2, 2);
