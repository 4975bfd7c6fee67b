-- Stand-in for the host's change log (Name_Log), which wvMultiInstance_Expanded writes when its
-- part logs changes: one row per changed field, by user, about contact ID.
create table Name_Log (
    SEQN int not null auto_increment primary key,
    DATE_TIME datetime not null,
    LOG_TYPE varchar(10) not null default '',
    SUB_TYPE varchar(10) not null default '',
    USER_ID varchar(60) not null default '',
    ID varchar(10) not null default '',
    LOG_TEXT varchar(255) not null default ''
);
