-- Sample data for wvFileUpload: the UPLOAD activity type with its prompts and keywords, its
-- categories and attachment types (codes "category.type"), the upload settings, a case record that
-- uploads are filed under, one stored upload and a stored wvFileUpload content item.
-- Uploaded files (wvFileUpload's and Expanded's) are saved under /tmp/wvsuite-fileupload; the site
-- serves them as ~/Uploads (start.sh links its Uploads folder there). The stored upload's file
-- does not exist: it shows as removed or archived.
insert into Product_Type (PROD_TYPE, DESCRIPTION, ACCESS_KEYWORDS, SUBTYPE_PROMPT, SOURCE_PROMPT, DESCRIPTION_PROMPT,
        UF_1_PROMPT, UF_2_PROMPT, UF_6_PROMPT, UF_7_PROMPT) values
    ('UPLOAD', 'File upload', 'UPLOAD', 'Category', 'Document type', 'Description',
        'Effective year', 'Attachment', 'Effective date', '');

insert into Gen_Tables (TABLE_NAME, CODE, SUBSTITUTE, DESCRIPTION) values
    ('UPLOAD/CATEGORY', 'LEGAL', '', 'Legal'),
    ('UPLOAD/CATEGORY', 'FINANCE', '', 'Finance'),
    ('UPLOAD/ATTACHMENTTYPE', 'LEGAL.CONTRACT', '', 'Contract'),
    ('UPLOAD/ATTACHMENTTYPE', 'LEGAL.LETTER', '', 'Letter'),
    ('UPLOAD/ATTACHMENTTYPE', 'FINANCE.LETTER', '', 'Letter'),
    ('UPLOAD/ATTACHMENTTYPE', 'FINANCE.INVOICE', '', 'Invoice');

insert into SystemConfig (ParameterName, ParameterValue) values
    ('IXREMEX.wvFileUpload.UploadPath', '/tmp/wvsuite-fileupload'),
    ('IXREMEX.wvFileUpload.UploadVirtualPath', '~/Uploads'),
    ('IXREMEX.wvFileUpload.ExtensionBlacklist', '.exe, .bat, .js');

-- Case 7 of page CASE, the parent that a selector's "new upload" link names by this key.
insert into tr_wv_SelectorDetail (DETAIL_KEY, PAGE_KEY, PAGE_CODE) values
    ('0b6f5e2a-3c4d-4e5f-8a9b-000000003007', 7, 'CASE');

insert into Activity (SEQN, ID, ACTIVITY_TYPE, TRANSACTION_DATE, PRODUCT_CODE, DESCRIPTION, SOURCE_CODE, PAY_METHOD,
        CO_ID, OTHER_ID, MEMBER_TYPE, UF_1, UF_2, UF_3, UF_6) values
    (3001, '101', 'UPLOAD', '2024-03-01', 'LEGAL', 'Signed service contract', 'CONTRACT', 'CASE.7',
        '200', '101', 'M', '2024', 'Contract 2024.pdf', '~/Uploads/2024/LEGAL/101/Contract_2024.pdf', '2024-04-01');

-- A stored wvFileUpload: its settings as the DataContract of wvFileUpload's CommonClass. Delete is
-- allowed to Administrators; changes are logged.
insert into ContentItem (ContentKey, Part, Title, Settings) values
    ('6f1c1c52-4c1e-4d0a-9d4e-000000000013', 'wvFileUpload', 'Case documents',
     '<CommonClass xmlns="http://schemas.vendor.example/2010/07/DataContracts/wvFileUpload" xmlns:a="http://schemas.microsoft.com/2003/10/Serialization/Arrays"><ActivityType>UPLOAD</ActivityType><AllowedDeleteRoles><a:string>9a0d3c2e-5b7f-4c11-9d2a-0a1b2c3d4e01</a:string></AllowedDeleteRoles><AllowedUploadRoles /><EnableLogging>true</EnableLogging><IncludeIdOnUrl>true</IncludeIdOnUrl><ReturnPageCode>CASE</ReturnPageCode><ReturnURL>~/Default.aspx</ReturnURL></CommonClass>');
