-- Sample data of the host stand-in: contacts, users with roles and keywords, the suite's lookups,
-- system settings and a stored wvHeader content item.
insert into Name (ID, FIRST_NAME, LAST_NAME, FULL_NAME, COMPANY, CO_ID, MEMBER_TYPE) values
    ('100', 'Alice', 'Admin', 'Admin (Alice)', 'Acme Corp', '200', 'STAFF'),
    ('101', 'Bob', 'Member', 'Member (Bob)', 'Acme Corp', '200', 'M'),
    ('102', 'Carol', 'Other', 'Other (Carol)', '', '', 'M'),
    ('200', '', '', 'Acme Corp', 'Acme Corp', '', 'CO');

insert into UserMain (UserId, WebLogin, UserClass, EditTypes) values
    ('100', 'alice', 'Admin', ''),
    ('101', 'bob', 'Member', ''),
    ('102', 'carol', 'Member', '');

insert into RoleMain (RoleKey, RoleName) values
    ('9a0d3c2e-5b7f-4c11-9d2a-0a1b2c3d4e01', 'Administrator'),
    ('9a0d3c2e-5b7f-4c11-9d2a-0a1b2c3d4e02', 'PRIVILEGED'),
    ('9a0d3c2e-5b7f-4c11-9d2a-0a1b2c3d4e03', 'Member'),
    ('4f0f93a9-00ee-40ba-bcbc-99a5beb21179', 'CompanyEditor');

insert into UserRole (UserId, RoleKey) values
    ('100', '9a0d3c2e-5b7f-4c11-9d2a-0a1b2c3d4e01'),
    ('100', '9a0d3c2e-5b7f-4c11-9d2a-0a1b2c3d4e02'),
    ('101', '9a0d3c2e-5b7f-4c11-9d2a-0a1b2c3d4e03'),
    ('102', '9a0d3c2e-5b7f-4c11-9d2a-0a1b2c3d4e03');

insert into UserKeyword (UserId, Keyword) values
    ('100', 'STAFF'),
    ('100', 'UPLOAD'),
    ('101', 'MEMBER');

insert into CompanyAdministrator (UserId, CompanyId) values ('101', '200');

-- Maintenance opens a SqlConnection of its own, which cannot reach MariaDB: interval 0 turns it off.
insert into SystemConfig (ParameterName, ParameterValue) values
    ('IXREMEX.wvUtility.MaintenanceInterval', '0');

insert into Gen_Tables (TABLE_NAME, CODE, SUBSTITUTE, DESCRIPTION) values
    ('CCW_PAGEPART', 'Profile', '', 'Member profile'),
    ('CCW_PAGEPART', 'Contacts', '', 'Contact list'),
    ('CCW_PAGEPRIMARYTABLE', 'CASE', 'wv_Case', 'Cases'),
    ('CCW_PAGEPRIMARYTABLE', 'PROFILE', 'wv_Profile', 'Profiles'),
    ('CCW_SUBMISSION_STATUS_ACCESS', 'DRAFT', 'Edit', 'Edit'),
    ('CCW_SUBMISSION_STATUS_ACCESS', 'SUBMITTED', 'View', 'Edit'),
    ('CCW_SUBMISSION_STATUS_ACCESS', 'CLOSED', 'View', 'View');

insert into wv_PageRequirement (PAGE_CODE, REQUIRED_ACTIVITY_TYPE) values ('CASE', 'UPLOAD');

-- A stored header: its settings as the DataContract of wvHeader's CommonClass.
insert into ContentItem (ContentKey, Part, Title, Settings) values
    ('6f1c1c52-4c1e-4d0a-9d4e-000000000001', 'wvHeader', 'Case header',
     '<CommonClass xmlns="http://schemas.vendor.example/2010/07/DataContracts/wvHeader"><ActionButtonLabel>Submit case</ActionButtonLabel><ActionButtonProcedure>pr_wv_SampleSubmitCase</ActionButtonProcedure><ActionButtonRequiredRole>9a0d3c2e-5b7f-4c11-9d2a-0a1b2c3d4e01</ActionButtonRequiredRole><IncludeIdOnUrl>true</IncludeIdOnUrl><JumpLinks>Always</JumpLinks><PageCode>CASE</PageCode><ReturnPageCode></ReturnPageCode><ReturnURL>~/Default.aspx</ReturnURL><SectionTitle>Case for {0}</SectionTitle></CommonClass>');

-- The sample header's action: refuses without a case, else reports the case submitted.
delimiter //
create procedure pr_wv_SampleSubmitCase(pageKey int, iMISID varchar(10))
begin
    if pageKey = 0 then
        select -1 as RETURN_VALUE, 'No case is selected.' as RETURN_MESSAGE;
    else
        select 1 as RETURN_VALUE, concat('Case ', pageKey, ' submitted by ', iMISID, '.') as RETURN_MESSAGE;
    end if;
end //
delimiter ;
