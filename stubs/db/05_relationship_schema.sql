-- Stand-in for the host's relationship tables (MariaDB, database dbo): relationship types with
-- their reciprocal type and whether a relationship of the type has a title and dates; a
-- relationship is one row seen from ID's side (RELATION_TYPE) and TARGET_ID's (TARGET_RELATION_TYPE);
-- a one-sided relationship has no TARGET_ID, only TARGET_NAME.
create table Relationship_Types (
    RELATION_TYPE varchar(10) not null primary key,
    DESCRIPTION varchar(60) not null default '',
    RECIPROCAL_TYPE varchar(10) not null default '',
    USE_TITLE bit not null default 0,
    USE_DATES bit not null default 0
);

create table Relationship (
    SEQN int not null auto_increment primary key,
    ID varchar(10) not null default '',
    TARGET_ID varchar(10) not null default '',
    RELATION_TYPE varchar(10) not null default '',
    TARGET_RELATION_TYPE varchar(10) not null default '',
    TARGET_NAME varchar(60) not null default '',
    TITLE varchar(80) not null default '',
    FUNCTIONAL_TITLE varchar(50) not null default '',
    STATUS varchar(5) not null default '',
    EFFECTIVE_DATE datetime null,
    THRU_DATE datetime null,
    NOTE text null,
    GROUP_CODE varchar(30) not null default '',
    DATE_ADDED datetime null,
    LAST_UPDATED datetime null,
    UPDATED_BY varchar(60) not null default ''
);
