-- Row creation of wvMultiInstance_Grid, written for MariaDB from its caller (the grid's insert,
-- `exec @seqn = dbo.pr_wv_CreateMultiInstance @id, @pagepart, @selector, 0, @loggedInId`): a new row
-- of the page part's table (CCW_PAGEPRIMARYTABLE) for the contact, whose SEQN the caller reads.
-- A MariaDB function cannot run the insert into a table named at run time (no dynamic SQL in
-- functions), so these are procedures whose one-row result is the new SEQN.
-- The fourth argument is passed as 0 by the only caller, which gives it no other meaning: unused.

delimiter //

-- Grid parts: one more row under the selector; WV_CREATED_BY/WV_CREATED_DATE are set where UD_Field
-- lists them for the table.
create procedure pr_wv_CreateMultiInstance(id varchar(10), pagepart varchar(30), selector varchar(50),
    reserved int, loggedInId varchar(10))
begin
    set @wv_table = fr_wv_PagePrimaryTable(pagepart);
    set @wv_sql = concat('insert into [', @wv_table, '] (ID, SELECTOR_MULTI) values (?, ?)');
    prepare wv_create from @wv_sql;
    execute wv_create using id, selector;
    deallocate prepare wv_create;
    set @wv_seqn = last_insert_id();
    call pr_wv_MarkCreated(@wv_table, @wv_seqn, loggedInId);
    select @wv_seqn 'SEQN';
end //

-- Simple parts: one more row for the contact, without a selector.
create procedure pr_wv_CreateSimpleMultiInstance(id varchar(10), pagepart varchar(30), reserved int,
    loggedInId varchar(10))
begin
    set @wv_table = fr_wv_PagePrimaryTable(pagepart);
    set @wv_sql = concat('insert into [', @wv_table, '] (ID) values (?)');
    prepare wv_create from @wv_sql;
    execute wv_create using id;
    deallocate prepare wv_create;
    set @wv_seqn = last_insert_id();
    call pr_wv_MarkCreated(@wv_table, @wv_seqn, loggedInId);
    select @wv_seqn 'SEQN';
end //

-- Who created a row and when, for a table whose UD_Field rows list WV_CREATED_BY.
create procedure pr_wv_MarkCreated(tableName varchar(60), seqn int, loggedInId varchar(10))
begin
    if exists (select 1 from UD_Field where TABLE_NAME = tableName and FIELD_NAME = 'WV_CREATED_BY') then
        set @wv_sql = concat('update [', tableName, '] set WV_CREATED_BY = ?, WV_CREATED_DATE = now() where SEQN = ?');
        prepare wv_mark from @wv_sql;
        execute wv_mark using loggedInId, seqn;
        deallocate prepare wv_mark;
    end if;
end //

delimiter ;
