-- wvRelationship's database objects, written for MariaDB from their callers.

delimiter //

-- Saves a relationship of the selected contact (psId) from its side: a new row when lSeqn is 0,
-- else the row lSeqn. Returns the row's key, or -1 when row lSeqn does not exist, -2 when the
-- relationship type or its reciprocal type is not a known type.
create function pr_wv_SaveRelationship(lSeqn int, sId varchar(10), sRelationType varchar(10), sTargetId varchar(10),
    sTargetName varchar(60), sTargetRelationType varchar(10), sTitle varchar(80), sFunctionalTitle varchar(50),
    sStatus varchar(5), xEffectiveDate datetime, xThruDate datetime, tNote text, sGroupCode varchar(30),
    sUser varchar(15)) returns int modifies sql data
begin
    if not exists (select 1 from Relationship_Types where RELATION_TYPE = sRelationType)
        or not exists (select 1 from Relationship_Types where RELATION_TYPE = sTargetRelationType) then
        return -2;
    end if;
    if coalesce(lSeqn, 0) = 0 then
        insert into Relationship (ID, TARGET_ID, RELATION_TYPE, TARGET_RELATION_TYPE, TARGET_NAME, TITLE, FUNCTIONAL_TITLE,
            STATUS, EFFECTIVE_DATE, THRU_DATE, NOTE, GROUP_CODE, DATE_ADDED, LAST_UPDATED, UPDATED_BY)
        values (sId, coalesce(sTargetId, ''), sRelationType, sTargetRelationType, coalesce(sTargetName, ''),
            coalesce(sTitle, ''), coalesce(sFunctionalTitle, ''), coalesce(sStatus, ''), xEffectiveDate, xThruDate,
            tNote, coalesce(sGroupCode, ''), now(), now(), coalesce(sUser, ''));
        return last_insert_id();
    end if;
    if not exists (select 1 from Relationship where SEQN = lSeqn) then
        return -1;
    end if;
    update Relationship
        set ID = sId, TARGET_ID = coalesce(sTargetId, ''), RELATION_TYPE = sRelationType,
            TARGET_RELATION_TYPE = sTargetRelationType, TARGET_NAME = coalesce(sTargetName, ''),
            TITLE = coalesce(sTitle, ''), FUNCTIONAL_TITLE = coalesce(sFunctionalTitle, ''),
            STATUS = coalesce(sStatus, ''), EFFECTIVE_DATE = xEffectiveDate, THRU_DATE = xThruDate, NOTE = tNote,
            GROUP_CODE = coalesce(sGroupCode, ''), LAST_UPDATED = now(), UPDATED_BY = coalesce(sUser, '')
        where SEQN = lSeqn;
    return lSeqn;
end //

delimiter ;
