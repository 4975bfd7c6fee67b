-- Field configuration of the page parts (wvMultiInstance_Expanded, wvMultiInstance_Grid), written for
-- MariaDB from its callers (ConfigurationCache, MultiInstanceTypes, FieldConfig, PageConfig).
-- A page part is a Gen_Tables CCW_PAGEPART row (CODE = page part, DESCRIPTION = its label); its table is
-- the CCW_PAGEPRIMARYTABLE row of the same CODE (SUBSTITUTE = table name); its post-save procedure the
-- CCW_PAGEPART_POSTSAVE row of the same CODE (SUBSTITUTE = procedure and arguments).

-- The layout of a page part: Expanded (one record per selector), Grid (rows per selector) or Simple
-- (one record per contact); a part without a row here is Simple.
create table wv_PagePart (
    PAGEPART varchar(30) not null primary key,
    TABLE_TYPE varchar(30) not null default 'Simple',
    EDIT_TYPES varchar(100) not null default ''
);

-- One row per field of a page part. SEQN keys the row (parameter names @wv<SEQN>); FIELD_TYPE is
-- Char, Number, Int, Money, Date, Time, DateTime or CheckBox; VALIDATION_TYPE is GENTABLE (lookup,
-- VALIDATION_TABLE = the Gen_Tables name, MULTI_SELECT for several), FINDID (VALIDATION_TABLE = the
-- query folder), UPLOAD (VALIDATION_TABLE = the activity type) or SQLFUNCTION (VALIDATION_TABLE = a
-- function of SEQN). ROLES_REQUIRED_* are comma-separated roles (empty: everyone).
create table wv_FieldConfig (
    SEQN int not null auto_increment primary key,
    PAGEPART varchar(30) not null,
    FIELD_NAME varchar(30) not null,
    FIELD_TYPE varchar(10) not null default 'Char',
    FIELD_LENGTH int not null default 0,
    DECIMAL_POSITIONS int not null default 0,
    MULTI_SELECT bit not null default 0,
    FIELD_REQUIRED bit not null default 0,
    PROMPT varchar(255) not null default '',
    DESCRIPTION_BEFORE varchar(2048) not null default '',
    DESCRIPTION_AFTER varchar(2048) not null default '',
    TOOLTIP varchar(255) not null default '',
    ROLES_REQUIRED_VIEW varchar(255) not null default '',
    ROLES_REQUIRED_EDIT varchar(255) not null default '',
    ROLES_REQUIRED_VIEW_NEW varchar(255) not null default '',
    ROLES_REQUIRED_EDIT_NEW varchar(255) not null default '',
    SHOW_IN_GRID bit not null default 0,
    SORT_POSITION int not null default 0,
    NEW_COLUMN bit not null default 0,
    VALIDATION_TYPE varchar(30) not null default '',
    VALIDATION_TABLE varchar(255) not null default '',
    ALLOW_MARKUP bit not null default 0,
    RANGE_MINIMUM varchar(30) not null default '',
    RANGE_MAXIMUM varchar(30) not null default '',
    NUMERIC_INCREMENT decimal(19,4) not null default 0,
    CUSTOM_CSS varchar(100) not null default '',
    key (PAGEPART, SORT_POSITION)
);

delimiter //

-- Three result sets: the page parts (PAGEPART, TABLE_NAME, TABLE_TYPE, POSTSAVE, EDIT_TYPES), their
-- fields in SORT_POSITION order, and the audit columns (WV_UPDATED_BY, WV_UPDATED_DATE) that UD_Field
-- lists for each part's table (PAGEPART, FIELD_NAME).
create procedure pr_wv_GetWvConfiguration()
begin
    select p.CODE 'PAGEPART', t.SUBSTITUTE 'TABLE_NAME', coalesce(w.TABLE_TYPE, 'Simple') 'TABLE_TYPE',
           coalesce(s.SUBSTITUTE, '') 'POSTSAVE', coalesce(w.EDIT_TYPES, '') 'EDIT_TYPES'
    from Gen_Tables p
    join Gen_Tables t on t.TABLE_NAME = 'CCW_PAGEPRIMARYTABLE' and t.CODE = p.CODE
    left join Gen_Tables s on s.TABLE_NAME = 'CCW_PAGEPART_POSTSAVE' and s.CODE = p.CODE
    left join wv_PagePart w on w.PAGEPART = p.CODE
    where p.TABLE_NAME = 'CCW_PAGEPART'
    order by p.CODE;

    select f.* from wv_FieldConfig f order by f.PAGEPART, f.SORT_POSITION, f.SEQN;

    select p.CODE 'PAGEPART', u.FIELD_NAME
    from Gen_Tables p
    join Gen_Tables t on t.TABLE_NAME = 'CCW_PAGEPRIMARYTABLE' and t.CODE = p.CODE
    join UD_Field u on u.TABLE_NAME = t.SUBSTITUTE and u.FIELD_NAME in ('WV_UPDATED_BY', 'WV_UPDATED_DATE')
    where p.TABLE_NAME = 'CCW_PAGEPART';
end //

delimiter ;
