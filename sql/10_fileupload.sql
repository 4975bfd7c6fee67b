-- wvFileUpload's database objects, written for MariaDB from their callers in
-- src/wvFileUpload/DisplayPage.aspx.cs (DeleteClick, LogUpdates).

-- Changes made to uploads through wvFileUpload: one row per changed field, or one per deletion.
create table wv_UploadLog (
    LOG_KEY int not null auto_increment primary key,
    SEQN int not null,
    ACTIVITY_TYPE varchar(10) not null,
    ID varchar(10) not null,
    CHANGED_BY varchar(10) not null,
    CHANGED_ON datetime not null default current_timestamp,
    FIELD_NAME varchar(30) not null,
    OLD_VALUE varchar(255) null,
    NEW_VALUE varchar(255) null
);

delimiter //

-- Logs the fields of the upload that the edit is about to change (called before the update).
create procedure pr_wv_LogUploadUpdates(plPageKey int, psImisId varchar(10), psSourceCode varchar(40),
    psDescription varchar(255), psUf1 varchar(255), psActivityType varchar(10),
    pxEffectiveDate datetime, pxThroughDate datetime)
begin
    insert into wv_UploadLog (SEQN, ACTIVITY_TYPE, ID, CHANGED_BY, FIELD_NAME, OLD_VALUE, NEW_VALUE)
    select SEQN, ACTIVITY_TYPE, ID, psImisId, FIELD_NAME, OLD_VALUE, NEW_VALUE
        from (select SEQN, ACTIVITY_TYPE, ID, 'SOURCE_CODE' FIELD_NAME, SOURCE_CODE OLD_VALUE, psSourceCode NEW_VALUE from Activity
              union all select SEQN, ACTIVITY_TYPE, ID, 'DESCRIPTION', DESCRIPTION, psDescription from Activity
              union all select SEQN, ACTIVITY_TYPE, ID, 'UF_1', UF_1, psUf1 from Activity
              union all select SEQN, ACTIVITY_TYPE, ID, 'UF_6', UF_6, pxEffectiveDate from Activity
              union all select SEQN, ACTIVITY_TYPE, ID, 'UF_7', UF_7, pxThroughDate from Activity) c
        where SEQN = plPageKey and ACTIVITY_TYPE = psActivityType and not OLD_VALUE <=> NEW_VALUE;
end //

-- Deletes the upload of that type, first logging it (with its stored file) when logging is on.
create procedure pr_wv_DeleteAndLogUpload(plPagekey int, psImisId varchar(10), psActivityType varchar(10), pbEnableLogging bit)
begin
    if pbEnableLogging then
        insert into wv_UploadLog (SEQN, ACTIVITY_TYPE, ID, CHANGED_BY, FIELD_NAME, OLD_VALUE, NEW_VALUE)
        select SEQN, ACTIVITY_TYPE, ID, psImisId, '(deleted)', UF_3, null
            from Activity where SEQN = plPagekey and ACTIVITY_TYPE = psActivityType;
    end if;
    delete from Activity where SEQN = plPagekey and ACTIVITY_TYPE = psActivityType;
end //

delimiter ;
