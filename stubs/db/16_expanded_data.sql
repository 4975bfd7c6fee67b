-- Sample data of wvMultiInstance_Expanded: page part PROJECT (Expanded) on table wv_Project with one
-- field of each kind, Bob's record of page key 3, the lookups, the find-ID query folder and a stored
-- content item.
insert into Gen_Tables (TABLE_NAME, CODE, SUBSTITUTE, DESCRIPTION) values
    ('CCW_PAGEPART', 'PROJECT', '', 'Project details'),
    ('CCW_PAGEPRIMARYTABLE', 'PROJECT', 'wv_Project', 'Projects'),
    ('CCW_PAGEPART_POSTSAVE', 'PROJECT', 'pr_wv_SampleProjectSaved @id, @seqn', 'Project saved'),
    ('PROJECT_CATEGORY', 'RES', '', 'Research'),
    ('PROJECT_CATEGORY', 'EDU', '', 'Education'),
    ('PROJECT_TAG', 'A', '', 'Alpha'),
    ('PROJECT_TAG', 'B', '', 'Beta'),
    ('PROJECT_TAG', 'C', '', 'Gamma');

insert into wv_PagePart (PAGEPART, TABLE_TYPE, EDIT_TYPES) values ('PROJECT', 'Expanded', '');

-- The part's table: one record per contact (ID) and selector (PROJECT.<page key>).
create table wv_Project (
    SEQN int not null auto_increment primary key,
    ID varchar(10) not null,
    SELECTOR_SINGLE varchar(50) not null default '',
    SELECTOR_PARENT varchar(50) not null default '',
    TITLE varchar(60) null,
    BUDGET decimal(19,4) not null default 0,
    HOURS decimal(10,2) not null default 0,
    STAFF_COUNT int not null default 0,
    START_DATE datetime null,
    START_TIME datetime null,
    REVIEWED_AT datetime null,
    APPROVED bit not null default 0,
    CATEGORY varchar(15) not null default '',
    TAGS varchar(255) not null default '',
    CONTACT_ID varchar(10) not null default '',
    DOCUMENT int not null default 0,
    DAYS_OPEN int not null default 0,
    INTERNAL_NOTE varchar(100) not null default '',
    WV_UPDATED_BY varchar(60) null,
    WV_UPDATED_DATE datetime null
);

insert into UD_Field (TABLE_NAME, FIELD_NAME) values
    ('wv_Project', 'ID'), ('wv_Project', 'SEQN'), ('wv_Project', 'SELECTOR_SINGLE'), ('wv_Project', 'SELECTOR_PARENT'),
    ('wv_Project', 'TITLE'), ('wv_Project', 'BUDGET'), ('wv_Project', 'HOURS'), ('wv_Project', 'STAFF_COUNT'),
    ('wv_Project', 'START_DATE'), ('wv_Project', 'START_TIME'), ('wv_Project', 'REVIEWED_AT'), ('wv_Project', 'APPROVED'),
    ('wv_Project', 'CATEGORY'), ('wv_Project', 'TAGS'), ('wv_Project', 'CONTACT_ID'), ('wv_Project', 'DOCUMENT'),
    ('wv_Project', 'DAYS_OPEN'), ('wv_Project', 'INTERNAL_NOTE'), ('wv_Project', 'WV_UPDATED_BY'), ('wv_Project', 'WV_UPDATED_DATE');

insert into wv_Project (SEQN, ID, SELECTOR_SINGLE, TITLE, BUDGET, HOURS, STAFF_COUNT, START_DATE, START_TIME, REVIEWED_AT,
                        APPROVED, CATEGORY, TAGS, CONTACT_ID, INTERNAL_NOTE) values
    (1, '101', 'PROJECT.3', 'River survey', 1500.5, 12.25, 4, '2026-03-01', '1900-01-01 09:30', '2026-03-02 14:00',
     1, 'RES', 'A,C', '102', 'staff only');

insert into wv_FieldConfig (SEQN, PAGEPART, FIELD_NAME, FIELD_TYPE, FIELD_LENGTH, DECIMAL_POSITIONS, MULTI_SELECT, FIELD_REQUIRED,
    PROMPT, DESCRIPTION_BEFORE, DESCRIPTION_AFTER, TOOLTIP, ROLES_REQUIRED_VIEW, ROLES_REQUIRED_EDIT, SORT_POSITION, NEW_COLUMN,
    VALIDATION_TYPE, VALIDATION_TABLE, RANGE_MINIMUM, RANGE_MAXIMUM, NUMERIC_INCREMENT) values
    (1,  'PROJECT', 'TITLE',         'Char',     60, 0, 0, 1, 'Project title', 'About the project', 'As on the grant', 'The working title', '', '', 10, 0, '', '', '', '', 0),
    (2,  'PROJECT', 'BUDGET',        'Money',     0, 0, 0, 0, 'Budget', '', '', '', '', '', 20, 0, '', '', '0', '100000', 0.5),
    (3,  'PROJECT', 'HOURS',         'Number',   10, 2, 0, 0, 'Hours', '', '', '', '', '', 30, 0, '', '', '', '', 0),
    (4,  'PROJECT', 'STAFF_COUNT',   'Int',       0, 0, 0, 1, 'Staff', '', '', '', '', '', 40, 0, '', '', '1', '50', 1),
    (5,  'PROJECT', 'START_DATE',    'Date',      0, 0, 0, 0, 'Start date', '', '', '', '', '', 50, 1, '', '', '2020-01-01', '2030-12-31', 0),
    (6,  'PROJECT', 'START_TIME',    'Time',      0, 0, 0, 0, 'Start time', '', '', '', '', '', 60, 0, '', '', '', '', 0),
    (7,  'PROJECT', 'REVIEWED_AT',   'DateTime',  0, 0, 0, 0, 'Reviewed', '', '', '', '', '', 70, 0, '', '', '', '', 0),
    (8,  'PROJECT', 'APPROVED',      'CheckBox',  0, 0, 0, 0, 'Approved', '', '', '', 'Member,PRIVILEGED', 'Administrator', 80, 0, '', '', '', '', 0),
    (9,  'PROJECT', 'CATEGORY',      'Char',     15, 0, 0, 0, 'Category', '', '', '', '', '', 90, 1, 'GENTABLE', 'PROJECT_CATEGORY', '', '', 0),
    (10, 'PROJECT', 'TAGS',          'Char',    255, 0, 1, 0, 'Tags', '', '', '', '', '', 100, 0, 'GENTABLE', 'PROJECT_TAG', '', '', 0),
    (11, 'PROJECT', 'CONTACT_ID',    'Char',     10, 0, 0, 0, 'Contact', '', '', '', '', '', 110, 0, 'FINDID', '$/wvSuite/FindContact', '', '', 0),
    (12, 'PROJECT', 'DOCUMENT',      'Int',       0, 0, 0, 1, 'Plan document', '', '', '', '', '', 120, 0, 'UPLOAD', 'PROJDOC', '', '', 0),
    (13, 'PROJECT', 'DAYS_OPEN',     'Int',       0, 0, 0, 0, 'Days open', '', '', '', '', '', 130, 0, 'SQLFUNCTION', 'fr_wv_SampleDaysOpen', '', '', 0),
    (14, 'PROJECT', 'INTERNAL_NOTE', 'Char',    100, 0, 0, 0, 'Internal note', '', '', '', 'PRIVILEGED', 'Administrator', 140, 0, '', '', '', '', 0);

-- The calculation of DAYS_OPEN: days from the record's start date to today.
create function fr_wv_SampleDaysOpen(seqn int) returns int reads sql data
    return (select coalesce(datediff(current_date, START_DATE), 0) from wv_Project p where p.SEQN = seqn);

-- The post-save procedure: notes the save in the change log.
create procedure pr_wv_SampleProjectSaved(id varchar(10), seqn int)
    insert into Name_Log (DATE_TIME, LOG_TYPE, SUB_TYPE, USER_ID, ID, LOG_TEXT)
    values (now(), 'CHANGE', 'SAVED', '', id, concat('wv_Project ', seqn, ' saved'));

-- The find-ID lookup's query folder: contacts by last name.
insert into DocumentMain (DocumentKey, Name, Path, FolderPath, DocumentTypeCode, QuerySql, ParameterNames) values
    ('5e0c1a10-0000-4000-8000-000000000011', 'Contacts by last name', '$/wvSuite/FindContact/Contacts by last name',
     '$/wvSuite/FindContact', 'IQD',
     'select ID ''iMIS ID'', FULL_NAME ''Name'' from Name where LAST_NAME like concat(@lastName, ''%'') order by ID', 'lastName');

insert into ContentItem (ContentKey, Part, Title, Settings) values
    ('6f1c1c52-4c1e-4d0a-9d4e-000000000006', 'wvMultiInstance_Expanded', 'Project details',
     '<CommonClass xmlns="http://schemas.example/2010/07/DataContracts/wvMultiInstance/Expanded"><EnableLogging>true</EnableLogging><PagePart>PROJECT</PagePart><SaveButtonPosition>Both</SaveButtonPosition><SectionTitle>Project of {0}</SectionTitle></CommonClass>');
