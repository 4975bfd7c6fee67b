-- Sample data for wvActivity: activity types with prompts and keywords, lookups for some prompts,
-- the types blacklist, module access levels and a stored wvActivity content item.
insert into Product_Type (PROD_TYPE, DESCRIPTION, USER_EDIT, ACCESS_KEYWORDS, SUBTYPE_PROMPT, DESCRIPTION_PROMPT,
    EFF_DATE_PROMPT, SOURCE_PROMPT, TICKLER_PROMPT, ACTION_PROMPT, UNITS_PROMPT, NOTE_PROMPT, UF_4_PROMPT) values
    ('MEETING', 'Meeting', 1, 'STAFF', 'Meeting type', 'Subject', 'Held on', 'Assigned to', 'Follow up by', '', '', 'Minutes', 'Attendees'),
    ('CALL', 'Phone call', 1, '', '', 'Topic', '', 'Caller', '', 'Outcome', 'Minutes', 'Notes', ''),
    ('INTERNAL', 'Internal note', 1, '', '', 'Subject', '', '', '', '', '', 'Note', ''),
    ('DUES', 'Dues payment', 0, '', '', 'Description', '', '', '', '', '', '', '');

insert into Gen_Tables (TABLE_NAME, CODE, SUBSTITUTE, DESCRIPTION) values
    ('MEETING/MEETING TYPE', 'BOARD', '', 'Board meeting'),
    ('MEETING/MEETING TYPE', 'COMMITTEE', '', 'Committee meeting'),
    ('CALL/OUTCOME', 'CALLBACK', '', 'Call back'),
    ('CALL/OUTCOME', 'RESOLVED', '', 'Resolved');

-- Types the part never offers (comma-separated).
insert into SystemConfig (ParameterName, ParameterValue) values
    ('IXREMEX.wvActivity.TypesBlacklist', 'UPLOAD,INTERNAL');

-- Level 4 and up may delete an activity.
insert into UserModuleAccess (UserId, Module, AccessLevel) values
    ('100', 'Activity', 8),
    ('101', 'Activity', 2);

insert into Activity (ID, ACTIVITY_TYPE, TRANSACTION_DATE, DESCRIPTION, ACTION_CODES, UNITS, NOTE) values
    ('101', 'CALL', '2024-03-05', 'Renewal question', 'RESOLVED', 15, 'Explained the renewal steps.');

insert into ContentItem (ContentKey, Part, Title, Settings) values
    ('2e44b136-0000-4000-8000-000000000001', 'wvActivity', 'Activity',
     '<CommonClass xmlns="http://schemas.galsatec.com/2010/07/DataContracts/wvActivity"><IncludeIdOnUrl>true</IncludeIdOnUrl><ReturnURL>~/Default.aspx</ReturnURL></CommonClass>');
