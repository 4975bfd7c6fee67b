-- The suite's own database objects that every part reaches, written for MariaDB from their callers.
-- A routine whose return value the code reads is a FUNCTION.

-- Parent records of child items created from a selector (pr_wv_InsertSelectorDetail).
create table tr_wv_SelectorDetail (
    DETAIL_KEY char(36) not null primary key,
    PAGE_KEY int not null,
    PAGE_CODE varchar(30) not null
);

-- Activity types that must be filed under a record of a page before the page is complete.
create table wv_PageRequirement (
    PAGE_CODE varchar(30) not null,
    REQUIRED_ACTIVITY_TYPE varchar(10) not null,
    primary key (PAGE_CODE, REQUIRED_ACTIVITY_TYPE)
);

delimiter //

create function fr_wv_AssemblyFileVersion() returns varchar(20) deterministic
    return '1.2303.1000.21433' //

create function fr_wv_AssemblyDescription() returns varchar(100) deterministic
    return 'Flavor=MariaDB;database objects of sql/' //

-- The primary table of a page part or page code (CCW_PAGEPRIMARYTABLE), or null.
create function fr_wv_PagePrimaryTable(pagePart varchar(30)) returns varchar(60) reads sql data
    return (select SUBSTITUTE from Gen_Tables where TABLE_NAME = 'CCW_PAGEPRIMARYTABLE' and CODE = pagePart) //

-- The selector of a page record: its page code and key, as 'CODE.123'; 'default' without a key.
create function fr_wv_SeqnToSelector(pageKey int, pageCode varchar(30)) returns varchar(50) deterministic
    return case when coalesce(pageKey, 0) = 0 then 'default' else concat(pageCode, '.', pageKey) end //

-- The key of the page record that a selector names, when the selector is of that page code; else 0.
create function fr_wv_SelectorToSeqn(selector varchar(50), pageCode varchar(30), id varchar(10)) returns int deterministic
    return case when selector like concat(pageCode, '.%') then cast(substring(selector, char_length(pageCode) + 2) as integer) else 0 end //

-- True when the record of the page lacks an activity of a type its page requires, filed under it
-- (PAY_METHOD holds the record's selector). A new record has none to check.
create function pr_wv_UnmetRequirements(psLoggedInID varchar(10), psSelectedID varchar(10), psPageCode varchar(30),
    plPageKey int, pbIsNew bit) returns bit reads sql data
    return case when pbIsNew then 0 else exists (
        select 1 from wv_PageRequirement r
        where r.PAGE_CODE = psPageCode
          and not exists (select 1 from Activity a
                          where a.ID = psSelectedID and a.ACTIVITY_TYPE = r.REQUIRED_ACTIVITY_TYPE
                            and a.PAY_METHOD = fr_wv_SeqnToSelector(plPageKey, psPageCode))) end //

delimiter ;
