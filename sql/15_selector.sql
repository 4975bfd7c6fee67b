-- wvSelector's database objects, written for MariaDB from their callers (wvSelector DisplayPage,
-- Helper.TargetRecordCanHaveTable). A routine whose return value the code reads is a FUNCTION.

delimiter //

-- Whether a record may get a new page of the page part: the record must exist, and when the page
-- part has a CCW_PAGEMEMBERTYPES row its SUBSTITUTE (comma-separated member types) must list the
-- record's member type. No row: every record may.
create function fr_wv_RecordCanAddPage(paramSubject varchar(10), paramPage varchar(30)) returns bit reads sql data
    return exists (select 1 from Name n
                   where n.ID = paramSubject
                     and not exists (select 1 from Gen_Tables g
                                     where g.TABLE_NAME = 'CCW_PAGEMEMBERTYPES' and g.CODE = paramPage
                                       and find_in_set(n.MEMBER_TYPE, replace(g.SUBSTITUTE, ' ', '')) = 0)) //

-- Records the parent page of a new child item (built-in child types); returns the new DETAIL_KEY.
create procedure pr_wv_InsertSelectorDetail(plPageKey int, psPageCode varchar(30))
begin
    declare detailKey char(36) default uuid();
    insert into tr_wv_SelectorDetail (DETAIL_KEY, PAGE_KEY, PAGE_CODE) values (detailKey, plPageKey, psPageCode);
    select detailKey as DETAIL_KEY;
end //

-- Creates a record of the page part for contact id, under the parent page (currentPageKey of
-- currentPageCode; none: 'default'), with the selector given, and returns its key (SEQN), or:
-- -10 the page part has no primary table it can write, -15 a parent key without its page code,
-- -20 the contact already has a record with that selector. insertLogging writes the host's change
-- log (Name_Log) by byUser. A function cannot run dynamic SQL in MariaDB, so the primary tables it
-- writes are named here: wv_Case.
create function pr_wv_CreateInstance(id varchar(10), pagePart varchar(30), newSelector varchar(50),
    currentPageKey int, currentPageCode varchar(30), debug bit, byUser varchar(60), insertLogging bit)
    returns int modifies sql data
begin
    declare tableName varchar(60) default fr_wv_PagePrimaryTable(pagePart);
    declare parentSelector varchar(50) default 'default';
    declare newKey int;
    if tableName is null or tableName <> 'wv_Case' then return -10; end if;
    if coalesce(currentPageKey, 0) <> 0 then
        if coalesce(currentPageCode, '') = '' then return -15; end if;
        set parentSelector = fr_wv_SeqnToSelector(currentPageKey, currentPageCode);
    end if;
    if exists (select 1 from wv_Case c where c.ID = id and c.SELECTOR_SINGLE = newSelector) then return -20; end if;
    insert into wv_Case (ID, SELECTOR_SINGLE, SELECTOR_PARENT, SUBMISSION_STATUS, OPENED)
        values (id, newSelector, parentSelector, 'DRAFT', curdate());
    set newKey = last_insert_id();
    if insertLogging then
        insert into Name_Log (DATE_TIME, LOG_TYPE, SUB_TYPE, USER_ID, ID, LOG_TEXT)
            values (now(), 'CHANGE', left(pagePart, 10), byUser, id, concat('New ', pagePart, ' ', newKey));
    end if;
    return newKey;
end //

-- As pr_wv_CreateInstance, the selector being the new record's own (fr_wv_SeqnToSelector).
create function pr_wv_CreateInstanceAutoSelector(id varchar(10), pagePart varchar(30),
    currentPageKey int, currentPageCode varchar(30), debug bit, byUser varchar(60), insertLogging bit)
    returns int modifies sql data
begin
    declare newKey int default pr_wv_CreateInstance(id, pagePart, concat('#', uuid()), currentPageKey, currentPageCode, debug, byUser, insertLogging);
    if newKey > 0 then
        update wv_Case c set c.SELECTOR_SINGLE = fr_wv_SeqnToSelector(newKey, pagePart) where c.SEQN = newKey;
    end if;
    return newKey;
end //

delimiter ;
