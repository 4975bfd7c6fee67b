-- Sample data for wvRelationship: relationship types, the lookups of its form, relationships of the
-- sample contacts, a query folder for finding the target contact, and a stored content item.
insert into Relationship_Types (RELATION_TYPE, DESCRIPTION, RECIPROCAL_TYPE, USE_TITLE, USE_DATES) values
    ('EMPLOYEE', 'Employee', 'EMPLOYER', 1, 1),
    ('EMPLOYER', 'Employer', 'EMPLOYEE', 1, 1),
    ('MENTEE', 'Mentee', 'MENTOR', 0, 1),
    ('MENTOR', 'Mentor', 'MENTEE', 0, 1),
    ('SPOUSE', 'Spouse', 'SPOUSE', 0, 0);

-- Other parts may list some of these lookups too.
insert ignore into Gen_Tables (TABLE_NAME, CODE, DESCRIPTION) values
    ('TITLE', 'DIR', 'Director'),
    ('TITLE', 'MGR', 'Manager'),
    ('FUNC_TITLE', 'ACCT', 'Accounting'),
    ('FUNC_TITLE', 'SALES', 'Sales'),
    ('MEMBER_STATUS', 'A', 'Active'),
    ('MEMBER_STATUS', 'I', 'Inactive'),
    ('GROUP_CODE', 'BOARD', 'Board'),
    ('GROUP_CODE', 'STAFF', 'Staff');

-- 1: Bob works for Acme; 2: Carol mentors Bob (seen from Bob's side: Bob is the mentee of Carol);
-- 3: a one-sided relationship of Bob with someone who is no contact.
insert into Relationship (SEQN, ID, TARGET_ID, RELATION_TYPE, TARGET_RELATION_TYPE, TARGET_NAME, TITLE, FUNCTIONAL_TITLE,
        STATUS, EFFECTIVE_DATE, THRU_DATE, NOTE, GROUP_CODE, DATE_ADDED, LAST_UPDATED, UPDATED_BY) values
    (1, '101', '200', 'EMPLOYEE', 'EMPLOYER', '', 'MGR', 'ACCT', 'A', '2020-01-01', null, 'Hired as manager', 'STAFF',
        '2020-01-02', '2021-03-04 10:30:00', 'alice'),
    (2, '102', '101', 'MENTOR', 'MENTEE', '', '', '', 'A', '2022-05-01', '2023-05-01', '', '', '2022-05-01', null, 'alice'),
    (3, '101', '', 'SPOUSE', 'SPOUSE', 'Dan Outside', '', '', 'I', null, null, '', '', null, null, '');

-- The folder of queries that find a target contact; each lists an 'iMIS ID' column.
insert into DocumentMain (DocumentKey, Name, Path, FolderPath, DocumentTypeCode, DocumentStatusCode, QuerySql, ParameterNames) values
    ('5e1a7c00-0000-4000-8000-000000000001', 'Find Contact', '$/wvRelationship/Find Contact', '$/wvRelationship', 'FOL', 'Active', null, ''),
    ('5e1a7c00-0000-4000-8000-000000000002', 'By Company', '$/wvRelationship/Find Contact/By Company',
        '$/wvRelationship/Find Contact', 'IQD', 'Active',
        'select ID ''iMIS ID'', FULL_NAME ''Name'', COMPANY ''Company'' from dbo.Name where COMPANY like concat(''%'', @Company, ''%'') order by FULL_NAME',
        'Company'),
    ('5e1a7c00-0000-4000-8000-000000000003', 'By Last Name', '$/wvRelationship/Find Contact/By Last Name',
        '$/wvRelationship/Find Contact', 'IQD', 'Active',
        'select ID ''iMIS ID'', FULL_NAME ''Name'', COMPANY ''Company'' from dbo.Name where LAST_NAME like concat(@LastName, ''%'') order by FULL_NAME',
        'LastName');

insert into ContentItem (ContentKey, Part, Title, Settings) values
    ('6f1c1c52-4c1e-4d0a-9d4e-000000000005', 'wvRelationship', 'Relationship detail',
     '<CommonClass xmlns="http://schemas.example/2010/07/DataContracts/wvRelationship"><AllowOneSided>false</AllowOneSided><IQAFolder>$/wvRelationship/Find Contact</IQAFolder><IncludeIdOnUrl>true</IncludeIdOnUrl><ReturnURL>~/Default.aspx</ReturnURL></CommonClass>');
