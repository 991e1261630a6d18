-- Schema of the back end's database (PostgreSQL). One table per data class: the table is the class name in
-- lower case, its columns the class's properties in lower case (see DataMapping in Jalbeno.DataClasses).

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

-- Data classes several services use; each service adds the columns it needs.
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

-- DepartmentScheduleService: departments with work areas, contracts and their work areas over time,
-- persons' qualifications and communication entries, activities with roles and casts, cast statuses, formulas.
ALTER TABLE ts_dataownergroup ADD COLUMN modul integer NOT NULL DEFAULT 0;

CREATE TABLE ts_datadepartment (
    departmentid serial PRIMARY KEY,
    name text NOT NULL,
    ownergroupid integer NOT NULL REFERENCES ts_dataownergroup,
    isinactive boolean NOT NULL DEFAULT false
);

CREATE TABLE ts_dataworkarea (
    workareaid serial PRIMARY KEY,
    name text NOT NULL,
    sort integer NOT NULL DEFAULT 0,
    departmentid integer NOT NULL REFERENCES ts_datadepartment
);

ALTER TABLE ts_dataperson ADD COLUMN firstname text, ADD COLUMN firstnamecode text, ADD COLUMN keyname text,
    ADD COLUMN lastname text;

CREATE TABLE ts_datacommunicationtype (
    communicationtypeid serial PRIMARY KEY,
    name text NOT NULL,
    medium integer NOT NULL
);

CREATE TABLE ts_datacommunicationentry (
    communicationentryid serial PRIMARY KEY,
    personid integer NOT NULL REFERENCES ts_dataperson,
    communicationtypeid integer NOT NULL REFERENCES ts_datacommunicationtype,
    datavalue text
);

CREATE TABLE ts_datacontracttype (
    contracttypeid serial PRIMARY KEY,
    name text NOT NULL,
    contracttypescategory integer NOT NULL DEFAULT 0
);

CREATE TABLE ts_datacontract (
    contractid serial PRIMARY KEY,
    personid integer NOT NULL REFERENCES ts_dataperson,
    contracttypeid integer NOT NULL REFERENCES ts_datacontracttype,
    start timestamp NOT NULL,
    "end" timestamp NOT NULL
);

CREATE TABLE ts_datacontractdepartment (
    contractdepartmentid serial PRIMARY KEY,
    contractid integer NOT NULL REFERENCES ts_datacontract,
    workareaid integer NOT NULL REFERENCES ts_dataworkarea,
    sortkey integer NOT NULL DEFAULT 0,
    start timestamp NOT NULL,
    "end" timestamp NOT NULL
);

CREATE TABLE ts_dataqualification (
    qualificationid serial PRIMARY KEY,
    name text NOT NULL
);

-- A qualification of a person; with a contractid, one the person is employed for under that contract.
CREATE TABLE ts_datapersonqualification (
    personqualificationid serial PRIMARY KEY,
    personid integer NOT NULL REFERENCES ts_dataperson,
    qualificationid integer NOT NULL REFERENCES ts_dataqualification,
    contractid integer REFERENCES ts_datacontract
);

CREATE TABLE ts_dataaztypen (
    shifttypeid serial PRIMARY KEY,
    name text NOT NULL,
    code text,
    sort integer NOT NULL DEFAULT 0,
    backcolor integer NOT NULL DEFAULT 0,
    blockbackcolor integer NOT NULL DEFAULT 0
);

CREATE TABLE ts_datapersstatus (
    persstatusid serial PRIMARY KEY,
    personid integer NOT NULL REFERENCES ts_dataperson,
    startdatedatetime timestamp NOT NULL,
    enddatedatetime timestamp NOT NULL,
    starttime timestamp,
    endtime timestamp,
    summary text,
    statusstatus integer NOT NULL DEFAULT 0,
    shifttypeid integer NOT NULL REFERENCES ts_dataaztypen
);

CREATE TABLE ts_dataactivitytype (
    activitytypeid serial PRIMARY KEY,
    name text NOT NULL,
    shortname text
);

CREATE TABLE ts_dataactivitystatus (
    activitystatusid serial PRIMARY KEY,
    name text NOT NULL,
    status integer NOT NULL DEFAULT 0
);

ALTER TABLE ts_dataproduction ADD COLUMN title text, ADD COLUMN ismultipart boolean NOT NULL DEFAULT false;
ALTER TABLE ts_datalocation ADD COLUMN name text, ADD COLUMN shortname text, ADD COLUMN sort integer NOT NULL DEFAULT 0;
ALTER TABLE ts_dataactivity ADD COLUMN date timestamp, ADD COLUMN start timestamp, ADD COLUMN "end" timestamp,
    ADD COLUMN title text, ADD COLUMN locationid integer REFERENCES ts_datalocation,
    ADD COLUMN productionid integer REFERENCES ts_dataproduction, ADD COLUMN seasonid integer REFERENCES ts_dataseason,
    ADD COLUMN activitytypeid integer REFERENCES ts_dataactivitytype,
    ADD COLUMN activitystatusid integer REFERENCES ts_dataactivitystatus;

-- Shifts an activity counts for a department (one when there is no row).
CREATE TABLE ts_dataactivitydepartmentinformation (
    activitydepartmentinformationid serial PRIMARY KEY,
    activityid integer NOT NULL REFERENCES ts_dataactivity,
    departmentid integer NOT NULL REFERENCES ts_datadepartment,
    shiftcount double precision NOT NULL
);

-- Roles of a production for a module (modul: 1 Perso, 2 Chor), played by a work area; no season: every season.
CREATE TABLE ts_datarole (
    roleid serial PRIMARY KEY,
    name text NOT NULL,
    productionid integer NOT NULL REFERENCES ts_dataproduction,
    seasonid integer REFERENCES ts_dataseason,
    modul integer NOT NULL,
    workareaid integer REFERENCES ts_dataworkarea
);

-- The qualifications a role needs.
CREATE TABLE ts_datarolequalification (
    roleid integer NOT NULL REFERENCES ts_datarole,
    qualificationid integer NOT NULL REFERENCES ts_dataqualification,
    PRIMARY KEY (roleid, qualificationid)
);

-- caststatus: 0 Free, 1 NotCast, 2 SureCast; forecolor: ARGB.
CREATE TABLE ts_datacaststatus (
    caststatusid serial PRIMARY KEY,
    name text NOT NULL,
    nameshort text,
    sort integer NOT NULL DEFAULT 0,
    forecolor integer NOT NULL DEFAULT 0,
    caststatus integer NOT NULL
);

CREATE TABLE ts_datacast (
    castid serial PRIMARY KEY,
    activityid integer NOT NULL REFERENCES ts_dataactivity,
    roleid integer NOT NULL REFERENCES ts_datarole,
    personid integer NOT NULL REFERENCES ts_dataperson,
    contractid integer REFERENCES ts_datacontract,
    caststatusid integer NOT NULL REFERENCES ts_datacaststatus,
    iscanceled boolean NOT NULL DEFAULT false,
    iscover boolean NOT NULL DEFAULT false,
    creditablevalue double precision,
    changedbyuserid integer REFERENCES ts_datauser
);

-- Formulas of a department (isweb: those for the web client); formulaparameter: the most casts shown normal.
CREATE TABLE ts_dataformulaconfiguration (
    formulaconfigurationid serial PRIMARY KEY,
    departmentid integer NOT NULL REFERENCES ts_datadepartment,
    name text NOT NULL,
    code text,
    formulaparameter text,
    isweb boolean NOT NULL DEFAULT false
);

-- Schedules (Jalbeno.WCF.SchedulesService.Implementations)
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

-- DutyRosterService: duty roster entries of a roster type with up to three work shifts, duty roster
-- periods with their status, print layouts. permissiondataentry: 0 none, 1 own data, 2 all data; colours: ARGB, 0 none.
ALTER TABLE ts_datauser ADD COLUMN personid integer REFERENCES ts_dataperson;
ALTER TABLE ts_datacontract ADD COLUMN ownergroupid integer REFERENCES ts_dataownergroup,
    ADD COLUMN isprimarycontract boolean NOT NULL DEFAULT false;

CREATE TABLE ts_datadutyrosterprintlayout (
    dutyrosterprintlayoutid serial PRIMARY KEY,
    name text NOT NULL,
    monthperiod boolean NOT NULL DEFAULT false
);

ALTER TABLE ts_datadepartment ADD COLUMN permissiondataentry integer NOT NULL DEFAULT 0,
    ADD COLUMN dutyrosterprintlayoutid integer REFERENCES ts_datadutyrosterprintlayout;

CREATE TABLE ts_datarostertype (
    rostertypeid serial PRIMARY KEY,
    name text NOT NULL,
    isarbeitsplan boolean NOT NULL DEFAULT false
);
INSERT INTO ts_datarostertype (name, isarbeitsplan) VALUES ('Arbeitsplan', true);

CREATE TABLE ts_datadutyroster (
    dutyrosterid serial PRIMARY KEY,
    contractid integer NOT NULL REFERENCES ts_datacontract,
    rostertypeid integer NOT NULL REFERENCES ts_datarostertype,
    date timestamp NOT NULL,
    note text
);

-- shift: the slot of the entry, 1 to 3.
CREATE TABLE ts_dataworkshift (
    workshiftid serial PRIMARY KEY,
    dutyrosterid integer NOT NULL REFERENCES ts_datadutyroster,
    shift integer NOT NULL,
    start timestamp,
    "end" timestamp,
    workingminutes integer NOT NULL DEFAULT 0,
    backcolor integer NOT NULL DEFAULT 0,
    forecolor integer NOT NULL DEFAULT 0,
    notebackcolor integer NOT NULL DEFAULT 0,
    noteforecolor integer NOT NULL DEFAULT 0,
    shifttypeid integer REFERENCES ts_dataaztypen,
    note text
);

CREATE TABLE ts_datadutyrosterperiodstatus (
    dutyrosterperiodstatusid serial PRIMARY KEY,
    name text NOT NULL,
    isreleasedstatus boolean NOT NULL DEFAULT false
);

ALTER TABLE ts_datadutyrosterperiod ADD COLUMN departmentid integer REFERENCES ts_datadepartment,
    ADD COLUMN start timestamp, ADD COLUMN "end" timestamp,
    ADD COLUMN dutyrosterperiodstatusid integer REFERENCES ts_datadutyrosterperiodstatus;

-- Attachments: the stored files, the parents they are attached to and the links between them.
-- A file's content lies on disk (see Web/Config/settings.attachmentservice.config), named by attachmentid.
CREATE TABLE ts_dataattachment (
    attachmentid serial PRIMARY KEY,
    attachmentname text,
    originalfilename text,
    filelength bigint NOT NULL DEFAULT 0,
    attachmenttype integer NOT NULL DEFAULT 0,
    createat timestamp NOT NULL DEFAULT now(),
    lastmodified timestamp NOT NULL DEFAULT now()
);

ALTER TABLE ts_datapermission ADD COLUMN optionsflag integer NOT NULL DEFAULT 0;
ALTER TABLE ts_dataperson ADD COLUMN besitzergruppeid integer REFERENCES ts_dataownergroup;
ALTER TABLE ts_dataproduction ADD COLUMN ownergroupid integer REFERENCES ts_dataownergroup;
ALTER TABLE ts_datadutyrosterperiod ADD COLUMN attachmentid integer REFERENCES ts_dataattachment,
    ADD COLUMN createat timestamp NOT NULL DEFAULT now(), ADD COLUMN lastmodified timestamp NOT NULL DEFAULT now();


CREATE TABLE ts_datacontractconfirmation (
    contractconfirmationid serial PRIMARY KEY,
    contractid integer NOT NULL REFERENCES ts_datacontract
);

CREATE TABLE ts_datameasureparticipation (
    measureparticipationid serial PRIMARY KEY
);

CREATE TABLE ts_datameasuretype (
    measuretypeid serial PRIMARY KEY
);

CREATE TABLE ts_datacostcenter (
    costcenterid serial PRIMARY KEY
);

CREATE TABLE ts_datacostcenterownergroup (
    costcenterownergroupid serial PRIMARY KEY,
    costcenterid integer NOT NULL REFERENCES ts_datacostcenter,
    ownergroupid integer NOT NULL REFERENCES ts_dataownergroup
);

CREATE TABLE ts_datacashfund (
    cashfundid serial PRIMARY KEY,
    owneruserid integer NOT NULL REFERENCES ts_datauser
);

CREATE TABLE ts_dataorder (
    orderid serial PRIMARY KEY,
    costcenterid integer REFERENCES ts_datacostcenter,
    cashfundid integer REFERENCES ts_datacashfund
);

CREATE TABLE ts_dataresource (
    resourceid serial PRIMARY KEY,
    ownerid integer NOT NULL REFERENCES ts_dataownergroup
);

ALTER TABLE ts_dataresourceobject ADD COLUMN resourceid integer REFERENCES ts_dataresource;

CREATE TABLE ts_dataresourcecontainer (
    resourcecontainerid serial PRIMARY KEY,
    ownergroupid integer NOT NULL REFERENCES ts_dataownergroup
);

ALTER TABLE ts_datarole ADD COLUMN ownergroupid integer;

-- ispreparationorscenestep: 1 preparation (costume), 2 scene (props).
CREATE TABLE ts_datarolejobstepcategory (
    rolejobstepcategoryid serial PRIMARY KEY,
    ispreparationorscenestep integer NOT NULL
);

CREATE TABLE ts_datarolejobstep (
    rolejobstepid serial PRIMARY KEY,
    roleid integer NOT NULL REFERENCES ts_datarole,
    rolejobstepcategoryid integer NOT NULL REFERENCES ts_datarolejobstepcategory
);

CREATE TABLE ts_datatemplate (
    templateid serial PRIMARY KEY,
    attachmentid integer REFERENCES ts_dataattachment,
    createat timestamp NOT NULL DEFAULT now(),
    lastmodified timestamp NOT NULL DEFAULT now()
);

CREATE TABLE ts_datatour (
    tourid serial PRIMARY KEY
);

CREATE TABLE ts_datatravel (
    travelid serial PRIMARY KEY,
    ownergroupid integer REFERENCES ts_dataownergroup
);

CREATE TABLE ts_datatravelstep (
    travelstepid serial PRIMARY KEY,
    travelid integer REFERENCES ts_datatravel
);

-- The links: each ties one attachment to its parent.
CREATE TABLE ts_dataactivityattachment (
    activityattachmentid serial PRIMARY KEY,
    activityid integer NOT NULL REFERENCES ts_dataactivity,
    attachmentid integer NOT NULL REFERENCES ts_dataattachment,
    note text,
    sort integer NOT NULL DEFAULT 0,
    createat timestamp NOT NULL,
    lastmodified timestamp NOT NULL
);

CREATE TABLE ts_datacontractdocumentattachment (
    contractdocumentattachmentid serial PRIMARY KEY,
    contractconfirmationid integer NOT NULL REFERENCES ts_datacontractconfirmation,
    attachmentid integer NOT NULL REFERENCES ts_dataattachment,
    note text,
    createat timestamp NOT NULL,
    lastmodified timestamp NOT NULL
);

CREATE TABLE ts_datameasureparticipationattachment (
    measureparticipationattachmentid serial PRIMARY KEY,
    measureparticipationid integer NOT NULL REFERENCES ts_datameasureparticipation,
    attachmentid integer NOT NULL REFERENCES ts_dataattachment,
    note text,
    sort integer NOT NULL DEFAULT 0,
    createat timestamp NOT NULL,
    lastmodified timestamp NOT NULL
);

CREATE TABLE ts_datameasuretypeattachment (
    measuretypeattachmentid serial PRIMARY KEY,
    measuretypeid integer NOT NULL REFERENCES ts_datameasuretype,
    attachmentid integer NOT NULL REFERENCES ts_dataattachment,
    note text,
    sort integer NOT NULL DEFAULT 0,
    createat timestamp NOT NULL,
    lastmodified timestamp NOT NULL
);

CREATE TABLE ts_dataorderattachment (
    orderattachmentid serial PRIMARY KEY,
    orderid integer NOT NULL REFERENCES ts_dataorder,
    attachmentid integer NOT NULL REFERENCES ts_dataattachment,
    note text,
    sort integer NOT NULL DEFAULT 0,
    createat timestamp NOT NULL,
    lastmodified timestamp NOT NULL
);

-- category: 1 photo, 2 import; publicpermission: 0 private, 1 public read-only, 2 public read-write.
CREATE TABLE ts_datapersonattachment (
    personattachmentsid serial PRIMARY KEY,
    personid integer NOT NULL REFERENCES ts_dataperson,
    attachmentid integer NOT NULL REFERENCES ts_dataattachment,
    attachmentcategoryid integer,
    category integer,
    note text,
    publicpermission integer NOT NULL DEFAULT 0,
    sort integer NOT NULL DEFAULT 0,
    ownergroupid integer NOT NULL REFERENCES ts_dataownergroup,
    createat timestamp NOT NULL,
    lastmodified timestamp NOT NULL
);

CREATE TABLE ts_dataproductionattachment (
    productionattachmentsid serial PRIMARY KEY,
    productionid integer NOT NULL REFERENCES ts_dataproduction,
    attachmentid integer NOT NULL REFERENCES ts_dataattachment,
    ownergroupid integer REFERENCES ts_dataownergroup,
    productionattachmentcategoryid integer,
    note text,
    sort integer NOT NULL DEFAULT 0,
    createat timestamp NOT NULL,
    lastmodified timestamp NOT NULL
);

CREATE TABLE ts_dataresourceattachment (
    resourceattachmentid serial PRIMARY KEY,
    resourceid integer NOT NULL REFERENCES ts_dataresource,
    attachmentid integer NOT NULL REFERENCES ts_dataattachment,
    note text,
    sort integer NOT NULL DEFAULT 0,
    createat timestamp NOT NULL,
    lastmodified timestamp NOT NULL
);

CREATE TABLE ts_dataresourcecontainerattachment (
    resourcecontainerattachmentid serial PRIMARY KEY,
    resourcecontainerid integer NOT NULL REFERENCES ts_dataresourcecontainer,
    attachmentid integer NOT NULL REFERENCES ts_dataattachment,
    resourceobjectcontainerid integer,
    note text,
    sort integer NOT NULL DEFAULT 0,
    createat timestamp NOT NULL,
    lastmodified timestamp NOT NULL
);

CREATE TABLE ts_dataresourceobjectattachment (
    resourceobjectattachmentid serial PRIMARY KEY,
    resourceobjectid integer NOT NULL REFERENCES ts_dataresourceobject,
    attachmentid integer NOT NULL REFERENCES ts_dataattachment,
    note text,
    sort integer NOT NULL DEFAULT 0,
    createat timestamp NOT NULL,
    lastmodified timestamp NOT NULL
);

CREATE TABLE ts_datarolejobstepattachment (
    rolejobstepattachmentid serial PRIMARY KEY,
    rolejobstepid integer NOT NULL REFERENCES ts_datarolejobstep,
    attachmentid integer NOT NULL REFERENCES ts_dataattachment,
    note text,
    sort integer NOT NULL DEFAULT 0,
    createat timestamp NOT NULL,
    lastmodified timestamp NOT NULL
);

CREATE TABLE ts_datalocationattachment (
    stageattachmentid serial PRIMARY KEY,
    locationid integer NOT NULL REFERENCES ts_datalocation,
    attachmentid integer NOT NULL REFERENCES ts_dataattachment,
    note text,
    sort integer NOT NULL DEFAULT 0,
    createat timestamp NOT NULL,
    lastmodified timestamp NOT NULL
);

CREATE TABLE ts_datatourattachment (
    tourattachmentid serial PRIMARY KEY,
    tourid integer NOT NULL REFERENCES ts_datatour,
    attachmentid integer NOT NULL REFERENCES ts_dataattachment,
    note text,
    sort integer NOT NULL DEFAULT 0,
    createat timestamp NOT NULL,
    lastmodified timestamp NOT NULL
);

CREATE TABLE ts_datatravelstepattachment (
    travelstepattachmentsid serial PRIMARY KEY,
    travelstepid integer NOT NULL REFERENCES ts_datatravelstep,
    attachmentid integer NOT NULL REFERENCES ts_dataattachment,
    note text,
    createat timestamp NOT NULL,
    lastmodified timestamp NOT NULL
);
