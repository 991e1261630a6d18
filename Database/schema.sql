-- Schema of the back end's database (PostgreSQL). One table per data class: the table is the class name in
-- lower case, its columns the class's properties in lower case (see DataMapping in 011_JalbenoDataClasses).

-- The identifier of this database, sent by clients in the JalbenoDatabaseIdentifier header.
CREATE TABLE ts_databaseidentifier (
    identifier text NOT NULL
);
INSERT INTO ts_databaseidentifier (identifier) VALUES (gen_random_uuid()::text);

-- Users and groups of users (isgroup); password is the SHA-256 hash of the password in hex.
CREATE TABLE ts_datauser (
    userid serial PRIMARY KEY,
    loginname text NOT NULL UNIQUE,
    password text,
    isgroup boolean NOT NULL DEFAULT false
);

CREATE TABLE ts_datausermembership (
    usermembershipid serial PRIMARY KEY,
    userid integer NOT NULL REFERENCES ts_datauser,
    groupid integer NOT NULL REFERENCES ts_datauser
);

CREATE TABLE ts_dataownergroup (
    ownergroupid serial PRIMARY KEY,
    name text NOT NULL
);

CREATE TABLE ts_datapermission (
    permissionid serial PRIMARY KEY,
    userid integer NOT NULL REFERENCES ts_datauser,
    ownergroupid integer NOT NULL REFERENCES ts_dataownergroup,
    permissionarea integer NOT NULL,
    haswritepermission integer NOT NULL DEFAULT 0,
    isinherited boolean NOT NULL DEFAULT false,
    options text
);

CREATE TABLE ts_datasetting (
    settingid serial PRIMARY KEY,
    module text NOT NULL,
    item text NOT NULL,
    owner text NOT NULL,
    value text
);

CREATE TABLE ts_dataseason (
    seasonid serial PRIMARY KEY,
    name text NOT NULL,
    start timestamp NOT NULL,
    ende timestamp NOT NULL
);

-- Data classes several parts use; each part adds the columns it needs.
CREATE TABLE ts_dataactivity (
    activityid serial PRIMARY KEY
);

CREATE TABLE ts_datalocation (
    locationid serial PRIMARY KEY
);

CREATE TABLE ts_dataproduction (
    productionid serial PRIMARY KEY
);

CREATE TABLE ts_dataperson (
    personid serial PRIMARY KEY
);

CREATE TABLE ts_datadutyrosterperiod (
    dutyrosterperiodid serial PRIMARY KEY
);

CREATE TABLE ts_dataresourceobject (
    resourceobjectid serial PRIMARY KEY
);

-- JobService
CREATE TABLE ts_datajob (
    jobid serial PRIMARY KEY,
    name text,
    description text,
    jobtypeid integer NOT NULL,
    jobsettings text,
    triggersettings text,
    isactive boolean NOT NULL DEFAULT false
);

-- Schedules (008)
-- Plans; planartid is ts_DataPlanLayout.PlanLayoutType, the settings columns hold the XML of the settings
-- of the activity-based plans.
CREATE TABLE ts_dataplanlayout (
    planlayoutid serial PRIMARY KEY,
    name text NOT NULL,
    planartid integer NOT NULL,
    plansettingsxml text,
    masterplansettingsxml text,
    activitysettingsxml text
);

-- A plan given for output from start to "end" to a group (userid), or to the public (userid null);
-- publishinweb is SharingStatus (0 hidden, 1 public).
CREATE TABLE ts_dataplanlayoutpermission (
    planlayoutpermissionid serial PRIMARY KEY,
    planlayoutid integer NOT NULL REFERENCES ts_dataplanlayout,
    userid integer REFERENCES ts_datauser,
    publishinweb integer NOT NULL DEFAULT 0,
    start timestamp NOT NULL,
    "end" timestamp NOT NULL
);

-- An activity's start (date and time) and title, listed by the daily schedule documents.
ALTER TABLE ts_dataactivity ADD COLUMN IF NOT EXISTS start timestamp, ADD COLUMN IF NOT EXISTS title text;
