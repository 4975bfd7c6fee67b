-- wvSelector sample data: a page-part table of cases (page part CASE, primary table wv_Case), the
-- member types that may add cases, a query listing the selected contact's cases (one parameter, ID)
-- and a stored selector over it.
create table wv_Case (
    SEQN int not null auto_increment primary key,
    ID varchar(10) not null,
    SELECTOR_SINGLE varchar(50) null,
    SELECTOR_PARENT varchar(50) null,
    SUBMISSION_STATUS varchar(30) not null default 'DRAFT',
    OPENED date null,
    USER_EDIT boolean not null default 1,
    ACCESS_KEYWORDS varchar(255) not null default ''
);

insert into wv_Case (SEQN, ID, SELECTOR_SINGLE, SELECTOR_PARENT, SUBMISSION_STATUS, OPENED, USER_EDIT, ACCESS_KEYWORDS) values
    (1, '101', 'Roof leak', 'default', 'DRAFT', '2024-03-01', 1, ''),
    (2, '101', 'Water damage', 'default', 'SUBMITTED', '2024-04-15', 0, ''),
    (3, '101', 'Staff review', 'default', 'CLOSED', '2024-05-20', 1, 'STAFF'),
    (4, '102', 'Broken window', 'default', 'DRAFT', '2024-06-02', 1, '');

-- Persons (not companies) may add cases.
insert into Gen_Tables (TABLE_NAME, CODE, SUBSTITUTE, DESCRIPTION) values
    ('CCW_PAGEMEMBERTYPES', 'CASE', 'M,STAFF', 'Member types that may add cases');

insert into DocumentMain (DocumentKey, Name, Path, FolderPath, DocumentTypeCode, DocumentStatusCode, OrganizationKey, QuerySql, ParameterNames) values
    ('5e1ec708-0000-4000-8000-000000000001', 'SelectorPage', '$/IXREMEXCustomizations/iParts/SelectorPage',
     '$/IXREMEXCustomizations/iParts', 'FOL', 'Active', null, null, ''),
    ('5e1ec708-0000-4000-8000-000000000002', 'Cases', '$/IXREMEXCustomizations/iParts/SelectorPage/Cases',
     '$/IXREMEXCustomizations/iParts/SelectorPage', 'IQD', 'Active', null,
     'select c.SEQN as `Key`, c.SELECTOR_SINGLE as `Case`, c.SUBMISSION_STATUS as `Status`, c.OPENED as `Opened`,
        c.USER_EDIT as USEREDIT, c.ACCESS_KEYWORDS as ACCESSKEYWORDS
      from wv_Case c where c.ID = @ID order by c.SEQN', 'ID');

-- The stored selector: the selected contact's cases (parameter 0 = the selected ID), linked to the case
-- header page, filterable on Status, Opened as a short date.
insert into ContentItem (ContentKey, Part, Title, Settings) values
    ('5e1ec708-0000-4000-8000-0000000000c1', 'wvSelector', 'Cases of the selected contact',
     '<CommonClass xmlns="http://schemas.vendor.example/2010/07/DataContracts/wvSelector"><AddTooltip>Create a new case</AddTooltip><AllowAdd>true</AllowAdd><ChildPageType>CASE</ChildPageType><ColumnFormats>Opened|1|{0:d}
</ColumnFormats><CurrentPageCode></CurrentPageCode><EnableLogging>false</EnableLogging><FilterColumns>Status|</FilterColumns><IQAQuery>$/IXREMEXCustomizations/iParts/SelectorPage/Cases</IQAQuery><IQASettings>0|2|1
</IQASettings><IncludeIdOnUrl>true</IncludeIdOnUrl><Instructions>Choose a case to open it.</Instructions><LockWithParent>false</LockWithParent><MaxItemsText>You have too many open cases.</MaxItemsText><MaxPrivilege>0</MaxPrivilege><MaxUnprivilege>0</MaxUnprivilege><NavigationURLs>Case|||0|0:0
</NavigationURLs><SectionTitle>Cases for {0}</SectionTitle><TargetPage>~/Part.aspx?key=6f1c1c52-4c1e-4d0a-9d4e-000000000001</TargetPage><UserAssignSelector>true</UserAssignSelector></CommonClass>');
