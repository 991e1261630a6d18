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

-- Attachments (part 001): the stored files, the parents they are attached to and the links between them.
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

CREATE TABLE ts_datacontract (
    contractid serial PRIMARY KEY,
    ownergroupid integer REFERENCES ts_dataownergroup
);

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

CREATE TABLE ts_datarole (
    roleid serial PRIMARY KEY,
    ownergroupid integer NOT NULL REFERENCES ts_dataownergroup
);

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
