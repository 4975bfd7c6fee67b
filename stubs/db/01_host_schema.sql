-- Stand-in for the host's database tables (MariaDB, database dbo, sql_mode MSSQL): contacts, users,
-- roles, keywords, lookups, user-defined fields, activities, system settings, stored content items
-- and query documents. Only the columns the parts and the stand-ins use.
create table Name (
    ID varchar(10) not null primary key,
    FIRST_NAME varchar(20) not null default '',
    LAST_NAME varchar(30) not null default '',
    FULL_NAME varchar(70) not null default '',
    COMPANY varchar(80) not null default '',
    CO_ID varchar(10) not null default '',
    MEMBER_TYPE varchar(5) not null default '',
    STATUS varchar(5) not null default 'A'
);

create table UserMain (
    UserId varchar(10) not null primary key,
    WebLogin varchar(60) not null,
    UserClass varchar(20) not null default 'Member',
    EditTypes varchar(255) not null default ''
);

create table RoleMain (
    RoleKey char(36) not null primary key,
    RoleName varchar(60) not null
);

create table UserRole (
    UserId varchar(10) not null,
    RoleKey char(36) not null,
    primary key (UserId, RoleKey)
);

create table UserKeyword (
    UserId varchar(10) not null,
    Keyword varchar(60) not null,
    primary key (UserId, Keyword)
);

create table CompanyAdministrator (
    UserId varchar(10) not null,
    CompanyId varchar(10) not null,
    primary key (UserId, CompanyId)
);

create table SystemConfig (
    ParameterName varchar(100) not null primary key,
    ParameterValue varchar(4000) not null default ''
);

create table Gen_Tables (
    TABLE_NAME varchar(60) not null,
    CODE varchar(60) not null,
    SUBSTITUTE varchar(255) not null default '',
    DESCRIPTION varchar(255) not null default '',
    primary key (TABLE_NAME, CODE)
);

create table UD_Field (
    TABLE_NAME varchar(60) not null,
    FIELD_NAME varchar(60) not null,
    primary key (TABLE_NAME, FIELD_NAME)
);

create table Activity (
    SEQN int not null auto_increment primary key,
    ID varchar(10) not null default '',
    ACTIVITY_TYPE varchar(10) not null default '',
    TRANSACTION_DATE datetime null,
    EFFECTIVE_DATE datetime null,
    THRU_DATE datetime null,
    TICKLER_DATE datetime null,
    PRODUCT_CODE varchar(31) not null default '',
    OTHER_CODE varchar(255) not null default '',
    DESCRIPTION varchar(255) not null default '',
    SOURCE_CODE varchar(40) not null default '',
    CATEGORY varchar(15) not null default '',
    AMOUNT decimal(15,2) not null default 0,
    UNITS decimal(15,4) not null default 0,
    ACTION_CODES varchar(255) not null default '',
    PAY_METHOD varchar(50) not null default '',
    NOTE text null,
    NOTE_2 text null,
    CO_ID varchar(10) not null default '',
    OTHER_ID varchar(10) not null default '',
    MEMBER_TYPE varchar(5) not null default '',
    UF_1 varchar(255) not null default '',
    UF_2 varchar(255) not null default '',
    UF_3 varchar(255) not null default '',
    UF_4 decimal(15,2) not null default 0,
    UF_5 decimal(15,2) not null default 0,
    UF_6 datetime null,
    UF_7 datetime null
);

-- A part's stored settings (its CommonClass, DataContract XML) under its content key.
create table ContentItem (
    ContentKey char(36) not null primary key,
    Part varchar(60) not null,
    Title varchar(100) not null default '',
    Settings longtext not null
);

-- Query documents and their folders. A query's SQL names its parameters @name, in the order of
-- ParameterNames (comma-separated).
create table DocumentMain (
    DocumentKey char(36) not null primary key,
    Name varchar(100) not null,
    Path varchar(400) not null,
    FolderPath varchar(400) not null default '',
    DocumentTypeCode varchar(3) not null,
    DocumentStatusCode varchar(20) not null default 'Active',
    OrganizationKey char(36) null,
    QuerySql text null,
    ParameterNames varchar(400) not null default ''
);

-- Activity types and the prompts that label (and turn on) each activity field.
create table Product_Type (
    PROD_TYPE varchar(10) not null primary key,
    DESCRIPTION varchar(50) not null default '',
    USER_EDIT bit not null default 1,
    ACCESS_KEYWORDS varchar(255) not null default '',
    SUBTYPE_PROMPT varchar(40) not null default '',
    DESCRIPTION_PROMPT varchar(40) not null default '',
    EFF_DATE_PROMPT varchar(40) not null default '',
    THRU_DATE_PROMPT varchar(40) not null default '',
    SOURCE_PROMPT varchar(40) not null default '',
    AMOUNT_PROMPT varchar(40) not null default '',
    TICKLER_PROMPT varchar(40) not null default '',
    ACTION_PROMPT varchar(40) not null default '',
    CEU_TYPE_PROMPT varchar(40) not null default '',
    UNITS_PROMPT varchar(40) not null default '',
    FOLLOW_UP_PROMPT varchar(40) not null default '',
    NOTE_PROMPT varchar(40) not null default '',
    UF_1_PROMPT varchar(40) not null default '',
    UF_2_PROMPT varchar(40) not null default '',
    UF_3_PROMPT varchar(40) not null default '',
    UF_4_PROMPT varchar(40) not null default '',
    UF_5_PROMPT varchar(40) not null default '',
    UF_6_PROMPT varchar(40) not null default '',
    UF_7_PROMPT varchar(40) not null default '',
    CO_ID_PROMPT varchar(40) not null default '',
    OTHER_CODE_PROMPT varchar(40) not null default ''
);
