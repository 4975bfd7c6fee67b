-- Sample data of wvMultiInstance_Grid: page part AWARDS (Grid) on table wv_Award with one field of
-- each kind the grid shows, Bob's rows under page key 3 (selector AWARDS.3), the AWARD_LEVEL lookup;
-- page part CERTS (Simple) on table wv_Certificate; a stored content item.
insert into Gen_Tables (TABLE_NAME, CODE, SUBSTITUTE, DESCRIPTION) values
    ('CCW_PAGEPART', 'AWARDS', '', 'Awards'),
    ('CCW_PAGEPRIMARYTABLE', 'AWARDS', 'wv_Award', 'Awards'),
    ('CCW_PAGEPART', 'CERTS', '', 'Certificates'),
    ('CCW_PAGEPRIMARYTABLE', 'CERTS', 'wv_Certificate', 'Certificates'),
    ('AWARD_LEVEL', 'GOLD', '', 'Gold'),
    ('AWARD_LEVEL', 'SILVER', '', 'Silver');

insert into wv_PagePart (PAGEPART, TABLE_TYPE, EDIT_TYPES) values ('AWARDS', 'Grid', ''), ('CERTS', 'Simple', '');

create table wv_Award (
    SEQN int not null auto_increment primary key,
    ID varchar(10) not null,
    SELECTOR_MULTI varchar(50) not null default '',
    AWARD_NAME varchar(40) null,
    AMOUNT double null,
    AWARD_LEVEL varchar(10) null,
    AWARDED_ON datetime null,
    CEREMONY_AT datetime null,
    STARTS_AT datetime null,
    VERIFIED bit not null default 0,
    WV_CREATED_BY varchar(10) null,
    WV_CREATED_DATE datetime null,
    WV_UPDATED_BY varchar(10) null
);

create table wv_Certificate (
    SEQN int not null auto_increment primary key,
    ID varchar(10) not null,
    CERT_NAME varchar(40) null,
    EXPIRES datetime null
);

-- WV_UPDATED_DATE is left out: the grid's update sets it with getdate(), which MariaDB lacks.
insert into UD_Field (TABLE_NAME, FIELD_NAME) values
    ('wv_Award', 'ID'), ('wv_Award', 'SEQN'), ('wv_Award', 'SELECTOR_MULTI'), ('wv_Award', 'AWARD_NAME'),
    ('wv_Award', 'AMOUNT'), ('wv_Award', 'AWARD_LEVEL'), ('wv_Award', 'AWARDED_ON'), ('wv_Award', 'CEREMONY_AT'),
    ('wv_Award', 'STARTS_AT'), ('wv_Award', 'VERIFIED'), ('wv_Award', 'WV_CREATED_BY'), ('wv_Award', 'WV_CREATED_DATE'),
    ('wv_Award', 'WV_UPDATED_BY'),
    ('wv_Certificate', 'ID'), ('wv_Certificate', 'SEQN'), ('wv_Certificate', 'CERT_NAME'), ('wv_Certificate', 'EXPIRES');

insert into wv_Award (SEQN, ID, SELECTOR_MULTI, AWARD_NAME, AMOUNT, AWARD_LEVEL, AWARDED_ON, CEREMONY_AT, STARTS_AT, VERIFIED) values
    (1, '101', 'AWARDS.3', 'Best paper', 1234.5, 'GOLD', '2025-05-01', '2025-06-01 18:30', '1900-01-01 09:15', 1),
    (2, '101', 'AWARDS.3', 'Poster prize', 250, 'SILVER', '2025-09-12', null, null, 0),
    (3, '101', 'AWARDS.4', 'Other page', 1, 'GOLD', null, null, null, 0),
    (4, '102', 'AWARDS.3', 'Carol''s award', 2, 'GOLD', null, null, null, 0);

insert into wv_Certificate (ID, CERT_NAME, EXPIRES) values ('101', 'First aid', '2027-01-31');

insert into wv_FieldConfig (PAGEPART, FIELD_NAME, FIELD_TYPE, FIELD_LENGTH, DECIMAL_POSITIONS, FIELD_REQUIRED, PROMPT,
    ROLES_REQUIRED_VIEW, ROLES_REQUIRED_EDIT, SHOW_IN_GRID, SORT_POSITION, VALIDATION_TYPE, VALIDATION_TABLE) values
    ('AWARDS', 'AWARD_NAME',  'Char',     40, 0, 1, 'Award', '', '', 1, 10, '', ''),
    ('AWARDS', 'AMOUNT',      'Number',    0, 2, 0, 'Amount', '', 'NOBODY', 1, 20, '', ''),
    ('AWARDS', 'AWARD_LEVEL', 'Char',     10, 0, 0, 'Level', '', '', 1, 30, 'GENTABLE', 'AWARD_LEVEL'),
    ('AWARDS', 'AWARDED_ON',  'Date',      0, 0, 0, 'Awarded on', '', '', 1, 40, '', ''),
    ('AWARDS', 'CEREMONY_AT', 'DateTime',  0, 0, 0, 'Ceremony', '', '', 1, 50, '', ''),
    ('AWARDS', 'STARTS_AT',   'Time',      0, 0, 0, 'Starts at', '', '', 1, 60, '', ''),
    ('AWARDS', 'VERIFIED',    'CheckBox',  0, 0, 0, 'Verified by the awards committee', '', 'Administrator', 1, 70, '', ''),
    ('CERTS',  'CERT_NAME',   'Char',     40, 0, 1, 'Certificate', '', '', 1, 10, '', ''),
    ('CERTS',  'EXPIRES',     'Date',      0, 0, 0, 'Expires', '', '', 1, 20, '', '');

insert into ContentItem (ContentKey, Part, Title, Settings) values
    ('6f1c1c52-4c1e-4d0a-9d4e-000000000007', 'wvMultiInstance_Grid', 'Awards',
     '<CommonClass xmlns="http://schemas.vendor.example/2010/07/DataContracts/wvMultiInstance/Grid"><PagePart>AWARDS</PagePart><SectionTitle>Awards of {0}</SectionTitle><SimpleMode>false</SimpleMode></CommonClass>');
