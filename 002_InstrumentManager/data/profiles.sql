-- Profiles database (Constants.Paths.ProfilesDb), read and written by ProfileDb/ProfileContext through
-- EF6. The program adds the "Default Profile" row itself (ProfilesViewModel.CheckProfileExistence).

PRAGMA foreign_keys = ON;

CREATE TABLE "Profiles" (
    "Id" integer NOT NULL PRIMARY KEY AUTOINCREMENT,
    "Name" varchar(50) NOT NULL,
    "Img" varchar(150) NULL,
    "Notes" text NULL,
    "Added" datetime NOT NULL
);

CREATE TABLE "Configurations" (
    "Id" integer NOT NULL PRIMARY KEY AUTOINCREMENT,
    "ProfileId" integer NOT NULL REFERENCES "Profiles" ("Id"),
    "Name" varchar(50) NOT NULL,
    "Instrument" varchar(150) NOT NULL,
    "HWCode" integer NOT NULL,
    "FW" varchar(10) NOT NULL,
    "Program" varchar(150) NOT NULL,
    "Legal" varchar(150) NOT NULL,
    "Added" datetime NOT NULL,
    "LastEdit" datetime NOT NULL,
    "FilePath" varchar(260) NOT NULL,
    "Notes" text NULL
);
