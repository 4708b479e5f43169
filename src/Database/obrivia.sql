-- Obrivia database (PostgreSQL): configuration metadata, identity store and seed.
-- Everything lives in schema dbo with unquoted names; connection strings carry "Search Path=dbo".
DROP SCHEMA IF EXISTS dbo CASCADE;
CREATE SCHEMA dbo;
SET search_path = dbo;

CREATE TABLE dbo.Settings (SettingName varchar(100) PRIMARY KEY, SettingValue text);
CREATE TABLE dbo.DbConnectionStrings (ConnStringId varchar(100) PRIMARY KEY, Descrip varchar(200), Active integer NOT NULL DEFAULT 1,
    PackageId varchar(200), NugetUrl varchar(500), PreReleaseVersions integer NOT NULL DEFAULT 0);
CREATE FUNCTION dbo.fNet_GetCurrentVersion() RETURNS varchar LANGUAGE sql AS $$ SELECT SettingValue FROM dbo.Settings WHERE SettingName = 'CurrentVersion' $$;
CREATE TABLE dbo.Objects (ObjectName varchar(100) PRIMARY KEY, Descrip varchar(200), TableName varchar(200) NOT NULL, KeyFields varchar(200) NOT NULL,
    ConnStringId varchar(100) NOT NULL DEFAULT 'DataConnectionString');
CREATE TABLE dbo.ObjectProperties (ObjectName varchar(100) NOT NULL, PropertyName varchar(100) NOT NULL, Descrip varchar(200), Type varchar(50) NOT NULL DEFAULT 'text',
    Required integer NOT NULL DEFAULT 0, OrderNum integer NOT NULL DEFAULT 0, PRIMARY KEY (ObjectName, PropertyName));
CREATE TABLE dbo.ObjectViews (ObjectName varchar(100) NOT NULL, ViewName varchar(100) NOT NULL, Descrip varchar(200), SQL text NOT NULL, PRIMARY KEY (ObjectName, ViewName));
CREATE TABLE dbo.Modules (ModuleName varchar(100) PRIMARY KEY, TypeId varchar(50) NOT NULL, ObjectName varchar(100), Title varchar(200), SQL text, Template text, Settings text);
CREATE TABLE dbo.Pages (PageName varchar(100) PRIMARY KEY, ObjectName varchar(100), TypeId varchar(50), Title varchar(200));
CREATE TABLE dbo.PageModules (PageName varchar(100) NOT NULL, ModuleName varchar(100) NOT NULL, Position varchar(50), OrderNum integer NOT NULL DEFAULT 0, PRIMARY KEY (PageName, ModuleName));
CREATE TABLE dbo.Processes (ProcessName varchar(100) PRIMARY KEY, Descrip varchar(200), TypeId varchar(50) NOT NULL DEFAULT 'sql', ObjectName varchar(100), SQL text, ClassName varchar(300), MethodName varchar(100));
CREATE TABLE dbo.ProcessParams (ProcessName varchar(100) NOT NULL, ParamName varchar(100) NOT NULL, Descrip varchar(200), Type varchar(50) NOT NULL DEFAULT 'text',
    Required integer NOT NULL DEFAULT 0, DefaultValue text, OrderNum integer NOT NULL DEFAULT 0, PRIMARY KEY (ProcessName, ParamName));
CREATE TABLE dbo.ObjectRelations (RelationName varchar(100) PRIMARY KEY, ParentObjectName varchar(100) NOT NULL, ChildObjectName varchar(100) NOT NULL,
    ParentKey varchar(100) NOT NULL, ChildKey varchar(100) NOT NULL, Descrip varchar(200));
-- Saved searches of an object: a where condition; UserId null for everyone's.
CREATE TABLE dbo.SavedFilters (FilterId serial PRIMARY KEY, ObjectName varchar(100) NOT NULL, FilterName varchar(200) NOT NULL, UserId varchar(100), FilterSQL text NOT NULL);
CREATE TABLE dbo.Translations (CultureId varchar(20) NOT NULL, Text varchar(500) NOT NULL, Translation text NOT NULL, PRIMARY KEY (CultureId, Text));
CREATE TABLE dbo.BlackList (ListName varchar(50) NOT NULL, Pattern varchar(500) NOT NULL, PRIMARY KEY (ListName, Pattern));
CREATE TABLE dbo.Logs (LogId serial PRIMARY KEY, LogDate timestamp NOT NULL DEFAULT now(), LogType varchar(50), Source varchar(200), Message text, UserName varchar(256), UserId varchar(100));
CREATE TABLE dbo.ApiTokens (TokenId varchar(100) PRIMARY KEY, UserId varchar(100) NOT NULL, RefreshToken varchar(200) NOT NULL UNIQUE, Expires timestamp NOT NULL, Revoked integer NOT NULL DEFAULT 0);
CREATE TABLE dbo.DataProtectionKeys (KeyId serial PRIMARY KEY, FriendlyName varchar(200), Xml text NOT NULL);
CREATE TABLE dbo.Reports (ReportName varchar(100) PRIMARY KEY, ReportDescrip varchar(200), TypeId varchar(50) NOT NULL, Layout text);
CREATE TABLE dbo.CronJobs (CronJobId varchar(100) PRIMARY KEY, CronExpression varchar(100) NOT NULL, ProcessName varchar(100), Active integer NOT NULL DEFAULT 1);
-- A business table of the seed.
CREATE TABLE dbo.Customers (CustomerId serial PRIMARY KEY, Name varchar(200) NOT NULL, City varchar(100), Email varchar(200), CreatedDate timestamp DEFAULT now());

CREATE TABLE dbo.aspnetroles (
    id text NOT NULL,
    name character varying(256),
    normalizedname character varying(256),
    concurrencystamp text,
    CONSTRAINT "PK_aspnetroles" PRIMARY KEY (id)
);
CREATE TABLE dbo.aspnetusers (
    id text NOT NULL,
    cultureid text,
    roleid text,
    username character varying(256),
    normalizedusername character varying(256),
    email character varying(256),
    normalizedemail character varying(256),
    emailconfirmed boolean NOT NULL,
    passwordhash text,
    securitystamp text,
    concurrencystamp text,
    phonenumber text,
    phonenumberconfirmed boolean NOT NULL,
    twofactorenabled boolean NOT NULL,
    lockoutend timestamp with time zone,
    lockoutenabled boolean NOT NULL,
    accessfailedcount integer NOT NULL,
    CONSTRAINT "PK_aspnetusers" PRIMARY KEY (id)
);
CREATE TABLE dbo.roles (
    roleid text NOT NULL,
    descrip text,
    isadmin boolean NOT NULL,
    CONSTRAINT "PK_roles" PRIMARY KEY (roleid)
);
CREATE TABLE dbo.aspnetroleclaims (
    id integer GENERATED BY DEFAULT AS IDENTITY,
    roleid text NOT NULL,
    claimtype text,
    claimvalue text,
    CONSTRAINT "PK_aspnetroleclaims" PRIMARY KEY (id),
    CONSTRAINT "FK_aspnetroleclaims_aspnetroles_roleid" FOREIGN KEY (roleid) REFERENCES dbo.aspnetroles (id) ON DELETE CASCADE
);
CREATE TABLE dbo.aspnetuserclaims (
    id integer GENERATED BY DEFAULT AS IDENTITY,
    userid text NOT NULL,
    claimtype text,
    claimvalue text,
    CONSTRAINT "PK_aspnetuserclaims" PRIMARY KEY (id),
    CONSTRAINT "FK_aspnetuserclaims_aspnetusers_userid" FOREIGN KEY (userid) REFERENCES dbo.aspnetusers (id) ON DELETE CASCADE
);
CREATE TABLE dbo.aspnetuserlogins (
    loginprovider text NOT NULL,
    providerkey text NOT NULL,
    providerdisplayname text,
    userid text NOT NULL,
    CONSTRAINT "PK_aspnetuserlogins" PRIMARY KEY (loginprovider, providerkey),
    CONSTRAINT "FK_aspnetuserlogins_aspnetusers_userid" FOREIGN KEY (userid) REFERENCES dbo.aspnetusers (id) ON DELETE CASCADE
);
CREATE TABLE dbo.aspnetuserroles (
    userid text NOT NULL,
    roleid text NOT NULL,
    CONSTRAINT "PK_aspnetuserroles" PRIMARY KEY (userid, roleid),
    CONSTRAINT "FK_aspnetuserroles_aspnetroles_roleid" FOREIGN KEY (roleid) REFERENCES dbo.aspnetroles (id) ON DELETE CASCADE,
    CONSTRAINT "FK_aspnetuserroles_aspnetusers_userid" FOREIGN KEY (userid) REFERENCES dbo.aspnetusers (id) ON DELETE CASCADE
);
CREATE TABLE dbo.aspnetusertokens (
    userid text NOT NULL,
    loginprovider text NOT NULL,
    name text NOT NULL,
    value text,
    CONSTRAINT "PK_aspnetusertokens" PRIMARY KEY (userid, loginprovider, name),
    CONSTRAINT "FK_aspnetusertokens_aspnetusers_userid" FOREIGN KEY (userid) REFERENCES dbo.aspnetusers (id) ON DELETE CASCADE
);
CREATE INDEX "IX_aspnetroleclaims_roleid" ON dbo.aspnetroleclaims (roleid);
CREATE UNIQUE INDEX "RoleNameIndex" ON dbo.aspnetroles (normalizedname);
CREATE INDEX "IX_aspnetuserclaims_userid" ON dbo.aspnetuserclaims (userid);
CREATE INDEX "IX_aspnetuserlogins_userid" ON dbo.aspnetuserlogins (userid);
CREATE INDEX "IX_aspnetuserroles_roleid" ON dbo.aspnetuserroles (roleid);
CREATE INDEX "EmailIndex" ON dbo.aspnetusers (normalizedemail);
CREATE UNIQUE INDEX "UserNameIndex" ON dbo.aspnetusers (normalizedusername);

INSERT INTO dbo.Settings VALUES ('WebAPI_Enabled', 'true'), ('WebAPI_Origins', '*'), ('WebAPILog_Enabled', 'false'), ('StackTraceEnabled', 'true'),
    ('CurrentVersion', '1.0.0.0'), ('TokenExpirationMinutes', '60');
INSERT INTO dbo.DbConnectionStrings VALUES ('ConfConnectionString', 'Configuration', 1, 'Obrivia.Conf', NULL, 0), ('DataConnectionString', 'Data', 1, NULL, NULL, 0);
INSERT INTO dbo.Roles VALUES ('admin', 'Administrators', true), ('user', 'Users', false);
-- Users admin and demo; first password of both: Obrivia#2026
INSERT INTO dbo.AspNetUsers (Id, CultureId, RoleId, UserName, NormalizedUserName, Email, NormalizedEmail, EmailConfirmed, PasswordHash, SecurityStamp, ConcurrencyStamp,
    PhoneNumberConfirmed, TwoFactorEnabled, LockoutEnabled, AccessFailedCount) VALUES
    ('00000000-0000-0000-0000-000000000001', 'en-US', 'admin', 'admin', 'ADMIN', 'admin@obrivia.local', 'ADMIN@OBRIVIA.LOCAL', true, 'AKLJewIomydP3nzudfe1GQWPtEPqDtfV522wj7r78YqqtZ5im1W8L88by44kzhs5vA==', 'ADMINSTAMP', 'admin', false, false, true, 0),
    ('00000000-0000-0000-0000-000000000002', 'es-ES', 'user', 'demo', 'DEMO', 'demo@obrivia.local', 'DEMO@OBRIVIA.LOCAL', true, 'AKLJewIomydP3nzudfe1GQWPtEPqDtfV522wj7r78YqqtZ5im1W8L88by44kzhs5vA==', 'DEMOSTAMP', 'demo', false, false, true, 0);
INSERT INTO dbo.Objects VALUES ('Customer', 'Customer', 'dbo.Customers', 'CustomerId', 'DataConnectionString'), ('Customers', 'Customers', 'dbo.Customers', 'CustomerId', 'DataConnectionString'),
    ('sysReports', 'Reports', 'dbo.Reports', 'ReportName', 'ConfConnectionString');
INSERT INTO dbo.ObjectProperties VALUES ('Customer', 'CustomerId', 'Id', 'int', 0, 1), ('Customer', 'Name', 'Name', 'text', 1, 2), ('Customer', 'City', 'City', 'text', 0, 3),
    ('Customer', 'Email', 'Email', 'text', 0, 4);
INSERT INTO dbo.Customers (Name, City, Email) VALUES ('Acme', 'Barcelona', 'info@acme.example'), ('Globex', 'Madrid', 'hello@globex.example'), ('Initech', 'Valencia', NULL);
INSERT INTO dbo.BlackList VALUES ('BlackList', '(?i)\bdrop\s+table\b'), ('BlackList', '(?i)<script'), ('GreyList', '(?i)\bunion\s+select\b');
INSERT INTO dbo.Translations VALUES ('es-ES', 'Error getting HTML', 'Error obteniendo el HTML');
INSERT INTO dbo.Reports VALUES ('CustomerList', 'Customer list', 'devexpress',
    '<XtraReportsLayoutSerializer Name="CustomerList"><ComponentStorage><Item1 ObjectType="DevExpress.DataAccess.ObjectBinding.ObjectDataSource" Name="objectDataSource1" DataSource="Microsoft.Extensions.Configuration.IConfiguration, Microsoft.Extensions.Configuration.Abstractions" /></ComponentStorage></XtraReportsLayoutSerializer>'),
    ('Invoice', 'Invoice', 'crystal', NULL);

-- == Web API, processes, security, user storage, web hooks, cron jobs ==
-- A process may chain to the next one.
ALTER TABLE dbo.Processes ADD COLUMN NextProcessName varchar(100);
-- Permissions: a right (SecurityItem, e.g. CanView, CanInsert, CanUpdate, CanDelete, CanExecute) of a role or user (SecurityId) on an object, process, report, page or module.
CREATE TABLE dbo.Security (SecurityType varchar(20) NOT NULL, SecurityKey varchar(100) NOT NULL, SecurityKey2 varchar(100) NOT NULL DEFAULT '', SecurityKey3 varchar(100) NOT NULL DEFAULT '',
    SecurityId varchar(100) NOT NULL, SecurityItem varchar(50) NOT NULL, SecurityItemValue integer NOT NULL DEFAULT 1,
    PRIMARY KEY (SecurityType, SecurityKey, SecurityKey2, SecurityKey3, SecurityId, SecurityItem));
CREATE TABLE dbo.UserStorage (UserId varchar(100) NOT NULL, StorageKey varchar(200) NOT NULL, StorageValue text, PRIMARY KEY (UserId, StorageKey));
CREATE TABLE dbo.WebHooks (WebHookId varchar(100) PRIMARY KEY, Descrip varchar(200), ProcessName varchar(100) NOT NULL, RequiresAuthorization integer NOT NULL DEFAULT 1);
CREATE TABLE dbo.WebApiLog (LogId serial PRIMARY KEY, Path varchar(500), Method varchar(10), Arguments text, UserName varchar(256), StartTimeStamp timestamp NOT NULL DEFAULT now(),
    EndTimeStamp timestamp, StatusCode integer, Exception text);
INSERT INTO dbo.Objects VALUES ('sysWebApiLog', 'Web API log', 'dbo.WebApiLog', 'LogId', 'ConfConnectionString');
INSERT INTO dbo.Processes (ProcessName, Descrip, TypeId, ObjectName, SQL) VALUES
    ('PurgeWebApiLog', 'Purge the web API log older than 30 days', 'sql', 'sysWebApiLog', 'DELETE FROM dbo.WebApiLog WHERE StartTimeStamp < now() - interval ''30 days''');
INSERT INTO dbo.CronJobs VALUES ('PurgeWebApiLog', '0/10 * * * * ?', 'PurgeWebApiLog', 1);

-- == Pages, navigation, menus, notices ==
ALTER TABLE dbo.Pages ADD COLUMN LayoutName varchar(100), ADD COLUMN Defaults text;
CREATE TABLE dbo.ModuleViewers (ModuleName varchar(100) NOT NULL, ObjectName varchar(100) NOT NULL DEFAULT '', ObjectWhere text NOT NULL DEFAULT '', UserId varchar(100) NOT NULL,
    ViewDate timestamp NOT NULL DEFAULT now(), PRIMARY KEY (ModuleName, ObjectName, ObjectWhere, UserId));
CREATE TABLE dbo.NavigationNodes (NodeId varchar(100) PRIMARY KEY, ParentNodeId varchar(100), Title varchar(200) NOT NULL, TypeId varchar(50) NOT NULL DEFAULT 'page',
    PageName varchar(100), Url varchar(500), SQL text, OrderNum integer NOT NULL DEFAULT 0);
CREATE TABLE dbo.Menus (MenuId serial PRIMARY KEY, AppName varchar(100) NOT NULL, ParentMenuId integer, Title varchar(200) NOT NULL, PageName varchar(100), OrderNum integer NOT NULL DEFAULT 0);
CREATE TABLE dbo.Notices (NoticeId serial PRIMARY KEY, UserId varchar(100) NOT NULL, Title varchar(200) NOT NULL, Body text, CreatedDate timestamp NOT NULL DEFAULT now(), IsRead integer NOT NULL DEFAULT 0);
CREATE TABLE dbo.HelpTexts (HelpId varchar(100) NOT NULL, CultureId varchar(20) NOT NULL, Title varchar(200), Body text, PRIMARY KEY (HelpId, CultureId));
CREATE TABLE dbo.ExternalApps (AppName varchar(100) NOT NULL, UserId varchar(100), Url varchar(500), LoginName varchar(200), Password varchar(200));
INSERT INTO dbo.Modules VALUES ('pgCustomerInfo', 'html', 'Customer', 'Customer {{Name}}', NULL, NULL, NULL), ('pgCustomerNotes', 'html', 'Customer', 'Notes of {{Name}}', NULL, NULL, NULL),
    ('pgCustomerTabs', 'tab', 'Customer', 'Tabs', NULL, NULL, '{"Modules":["pgCustomerNotes","pgCustomerInfo"]}');
INSERT INTO dbo.Pages VALUES ('CustomersListPage', 'Customers', 'list', 'Customers', 'one-column', NULL),
    ('CustomerViewPage', 'Customer', 'view', 'Customer {{Name}}', 'two-columns', NULL),
    ('CustomerEditPage', 'Customer', 'edit', 'Edit {{Name}}', 'one-column', '{"City":"{{City}}","Email":"{{UserName}}@obrivia.local"}');
INSERT INTO dbo.PageModules VALUES ('CustomerViewPage', 'pgCustomerInfo', 'left', 1), ('CustomerViewPage', 'pgCustomerTabs', 'right', 2);
INSERT INTO dbo.NavigationNodes VALUES ('home', NULL, 'Home', 'page', 'CustomersListPage', NULL, NULL, 1), ('sales', NULL, 'Sales', 'area', NULL, NULL, NULL, 2),
    ('customers', 'sales', 'Customers', 'page', 'CustomersListPage', NULL, 'SELECT ''customer-'' || CustomerId AS NodeId, Name AS Title FROM dbo.Customers ORDER BY Name', 1),
    ('quote', 'sales', 'Quote', 'process', NULL, NULL, NULL, 2), ('order', 'sales', 'Order', 'process', NULL, NULL, NULL, 3),
    ('invoice', 'sales', 'Invoice', 'process', NULL, NULL, NULL, 4);
INSERT INTO dbo.Menus (AppName, ParentMenuId, Title, PageName, OrderNum) VALUES ('Obrivia', NULL, 'Customers', 'CustomersListPage', 1), ('Obrivia', 1, 'New customer', 'CustomerEditPage', 1);
INSERT INTO dbo.Notices (UserId, Title) VALUES ('00000000-0000-0000-0000-000000000001', 'Welcome'), ('00000000-0000-0000-0000-000000000002', 'Welcome');
INSERT INTO dbo.HelpTexts VALUES ('customers', 'en-US', 'Customers', 'The list of customers.'), ('customers', 'es-ES', 'Clientes', 'La lista de clientes.');
INSERT INTO dbo.ExternalApps VALUES ('Grafana', NULL, 'http://127.0.0.1:3000', '{{UserName}}', NULL);

-- == Lists, search, edit forms, views, master tables ==
-- Form layout, combos, validation and dependency rules (JSON [{"PropertyName", "ValueSQL", "VisibleSQL", "ComboSQL"}]).
ALTER TABLE dbo.ObjectProperties ADD DefaultValue text, ADD Searchable int DEFAULT 1, ADD Detached int DEFAULT 0;
DO $$ BEGIN FOR i IN 1..2 LOOP EXECUTE 'ALTER TABLE dbo.' || (ARRAY['ObjectProperties', 'ProcessParams'])[i] || ' ADD PositionX int DEFAULT 0, ADD PositionY int DEFAULT 0,
    ADD Width int DEFAULT 12, ADD Height int DEFAULT 1, ADD SQL text, ADD ValueField text, ADD DisplayField text, ADD ValidatorSQL text, ADD Dependencies text'; END LOOP; END $$;
CREATE TABLE dbo.ReportParams (LIKE dbo.ProcessParams INCLUDING ALL);
ALTER TABLE dbo.ReportParams RENAME ProcessName TO ReportName;
-- Search form dependencies (SearchId '' when none), templates, bags.
CREATE TABLE dbo.FilterDependencies (SearchId text, ObjectName text, PropertyName text, Dependencies text, PRIMARY KEY (SearchId, ObjectName, PropertyName));
CREATE TABLE dbo.ObjectTemplates (ObjectName text, TemplateId text, Template text NOT NULL, PRIMARY KEY (ObjectName, TemplateId));
CREATE TABLE dbo.Bags (UserId text, ObjectName text, KeyValue text, PRIMARY KEY (UserId, ObjectName, KeyValue));
-- Master tables (schema dbo) edited row by row.
CREATE TABLE dbo.MasterTables (TableName text PRIMARY KEY, Descrip text, KeyFields text NOT NULL, ConnStringId text DEFAULT 'DataConnectionString', Settings text);
INSERT INTO dbo.ObjectTemplates VALUES ('Customer', 'view', '<h1>{{Name}}</h1><p>{{City}}</p>'), ('Customers', 'card', '<li>{{Name}} ({{City}})</li>');

-- == Data modules ==
-- Named chart settings; the kinds of timeline items; notes of customers (timeline and relations); positions of cities (map).
CREATE TABLE dbo.ChartSettings (ChartSettingName varchar(100) PRIMARY KEY, Settings text NOT NULL);
CREATE TABLE dbo.TimelineItems (ItemType varchar(50) PRIMARY KEY, Descrip varchar(200), Icon varchar(100), Color varchar(20), OrderNum integer NOT NULL DEFAULT 0);
CREATE TABLE dbo.CustomerNotes (NoteId serial PRIMARY KEY, CustomerId integer NOT NULL, NoteDate timestamp NOT NULL DEFAULT now(), ItemType varchar(50), Note text);
CREATE TABLE dbo.Cities (City varchar(100) PRIMARY KEY, Latitude numeric(9,6) NOT NULL, Longitude numeric(9,6) NOT NULL);
INSERT INTO dbo.Cities VALUES ('Barcelona', 41.3874, 2.1686), ('Madrid', 40.4168, -3.7038), ('Valencia', 39.4699, -0.3763);
INSERT INTO dbo.Settings VALUES ('ReleaseFeedUrl', 'http://127.0.0.1:8090/releases.xml');
INSERT INTO dbo.Objects VALUES ('CustomerNote', 'Customer note', 'dbo.CustomerNotes', 'NoteId', 'DataConnectionString');
INSERT INTO dbo.ObjectRelations VALUES ('CustomerNotes', 'Customer', 'CustomerNote', 'CustomerId', 'CustomerId', 'Notes');
INSERT INTO dbo.CustomerNotes (CustomerId, NoteDate, ItemType, Note) VALUES (1, '2026-01-10', 'call', 'First call'), (1, '2026-02-01', 'mail', 'Offer sent'), (2, '2026-03-05', 'note', 'Visit planned');
INSERT INTO dbo.ChartSettings VALUES ('Bars', '{"type":"bar"}'), ('Lines', '{"type":"line","fill":false}');
INSERT INTO dbo.TimelineItems VALUES ('note', 'Note', 'flx-icon icon-note', '#3a87ad', 1), ('call', 'Call', 'flx-icon icon-phone', '#5cb85c', 2), ('mail', 'Mail', 'flx-icon icon-mail', '#f0ad4e', 3);
INSERT INTO dbo.Modules VALUES ('CustomerCard', 'html', 'Customer', 'Customer', NULL, '<h3>{{Name}}</h3><p>{{City}}</p>', NULL),
    ('CustomersByCity', 'chart', 'Customers', 'Customers by city', 'SELECT City, count(*) AS "Customers" FROM dbo.Customers GROUP BY City ORDER BY City', NULL, '{"ChartSettingName":"Bars"}'),
    ('NotesFunnel', 'funnel', 'Customers', 'Notes by kind', 'SELECT ItemType, count(*) FROM dbo.CustomerNotes GROUP BY ItemType ORDER BY 2 DESC, 1', NULL, NULL),
    ('NotesSparkLine', 'sparkline', 'Customers', 'Notes a month', 'SELECT count(*) FROM dbo.CustomerNotes GROUP BY date_trunc(''month'', NoteDate) ORDER BY date_trunc(''month'', NoteDate)', NULL, NULL),
    ('NotesEasyLine', 'easyline', 'Customers', 'Notes a month', 'SELECT to_char(NoteDate, ''YYYY-MM''), count(*) FROM dbo.CustomerNotes GROUP BY 1 ORDER BY 1', NULL, NULL),
    ('CustomersWithEmail', 'easypie', 'Customers', 'Customers with e-mail', 'SELECT count(Email) AS Value, count(*) AS Total FROM dbo.Customers', '{{Value}} of {{Total}}', NULL),
    ('CustomersMap', 'map', 'Customers', 'Customers', 'SELECT Latitude, Longitude, Name AS Title, c.City FROM dbo.Customers c JOIN dbo.Cities USING (City) ORDER BY CustomerId', '<b>{{Title}}</b> {{City}}', NULL),
    ('ProductNews', 'rss', NULL, 'News', NULL, '<a href="{{link}}">{{title}}</a>', '{"Url":"http://127.0.0.1:8090/news.xml"}'),
    ('CustomerList', 'sqlfeed', 'Customers', 'Customers', 'SELECT Name, City FROM dbo.Customers WHERE Name <> ''{{Name}}'' ORDER BY Name', '<li>{{Name}} ({{City}})</li>', NULL),
    ('CustomerTimeline', 'timeline', 'Customer', 'Activity', 'SELECT NoteDate AS Date, ItemType, Note FROM dbo.CustomerNotes WHERE CustomerId::text = ''{{CustomerId}}'' ORDER BY NoteDate DESC', '{{Note}}', NULL),
    ('CustomerNetwork', 'network', 'Customer', 'Network', NULL, NULL, '{"Customer":"{{Name}}","CustomerNote":"{{Note}}"}'),
    ('CustomerRelations', 'objectrelations', 'Customer', 'Related', NULL, '<a>{{Descrip}} ({{Count}})</a>', '{"list":"<li>{{Descrip}}: {{Count}}</li>"}');

-- == Boards and calendars ==
-- Holidays of the year views (ModuleName null: every view's).
CREATE TABLE dbo.Holidays (HolidayId serial PRIMARY KEY, ModuleName varchar(100), HolidayDate date NOT NULL, Descrip varchar(200));
INSERT INTO dbo.Holidays (HolidayDate, Descrip) VALUES ('2026-01-01', 'New Year''s Day'), ('2026-12-25', 'Christmas Day');
-- Tasks of the customers on a kanban, a scheduler (and year view) and a planner.
CREATE TABLE dbo.Tasks (TaskId serial PRIMARY KEY, Title varchar(200) NOT NULL, Status varchar(20) NOT NULL DEFAULT 'todo', CustomerId integer,
    StartDate timestamp, EndDate timestamp, AllDay integer NOT NULL DEFAULT 0, UserId varchar(100));
INSERT INTO dbo.Objects VALUES ('Task', 'Task', 'dbo.Tasks', 'TaskId', 'DataConnectionString'), ('Tasks', 'Tasks', 'dbo.Tasks', 'TaskId', 'DataConnectionString');
INSERT INTO dbo.Tasks (Title, Status, CustomerId, StartDate, EndDate, AllDay) VALUES ('Call Acme', 'todo', 1, '2026-12-07 10:00', '2026-12-07 11:00', 0),
    ('Visit Globex', 'doing', 2, '2026-12-09 09:00', NULL, 0), ('Send offer', 'done', 3, '2026-12-10', NULL, 1), ('Plan 2027', 'todo', NULL, NULL, NULL, 0);
INSERT INTO dbo.Modules (ModuleName, TypeId, ObjectName, Title, SQL, Template, Settings) VALUES
    ('TasksKanban', 'kanban', 'Tasks', 'Tasks', 'SELECT * FROM dbo.Tasks ORDER BY StartDate', '{{Title}}',
        '{"ColumnField": "Status", "Columns": [{"Id": "todo", "Title": "To do"}, {"Id": "doing", "Title": "Doing"}, {"Id": "done", "Title": "Done"}]}'),
    ('TasksScheduler', 'scheduler', 'Tasks', 'Tasks', NULL, '{{Title}}', '{"StartDate": "StartDate", "EndDate": "EndDate", "Duration": "60", "AllDayField": "AllDay", "Color": "#3a87ad"}'),
    ('TasksPlanner', 'planner', 'Tasks', 'Tasks by customer', 'SELECT CustomerId, Name FROM dbo.Customers ORDER BY Name', '{{Title}}',
        '{"DateField": "StartDate", "GroupField": "CustomerId", "OrderBy": "StartDate"}');

-- == Files, images, documents, uploads, downloads ==
CREATE TABLE dbo.Downloads (Token varchar(50) PRIMARY KEY, Path text NOT NULL, Name varchar(260), ExpiredDate timestamp, DeleteAfterDownload boolean NOT NULL DEFAULT false);
CREATE TABLE dbo.ImageClassifications (ImageClassId varchar(50) PRIMARY KEY, Descrip varchar(200));
CREATE TABLE dbo.Images (ImageId serial PRIMARY KEY, ImageSet varchar(20) NOT NULL, ObjectName varchar(100) NOT NULL, ObjectId varchar(100) NOT NULL, Name varchar(260) NOT NULL,
    Descrip varchar(500), ImageClassId varchar(50), MainImage boolean NOT NULL DEFAULT false, OrderNumber integer NOT NULL DEFAULT 0, Token varchar(50), CreatedBy varchar(100), CreatedDate timestamp NOT NULL DEFAULT now());
CREATE TABLE dbo.DocumentCategories (CategoryId varchar(50) PRIMARY KEY, Descrip varchar(200), ObjectName varchar(100));
CREATE TABLE dbo.Documents (DocGuid varchar(50) PRIMARY KEY, Name varchar(260) NOT NULL, Descrip text, DocumentType varchar(100), CategoryId varchar(50), Token varchar(50),
    CloudId varchar(200), CloudLink text, DownloadLink text, CreatedBy varchar(100), CreatedDate timestamp NOT NULL DEFAULT now());
CREATE TABLE dbo.DocumentObjects (DocGuid varchar(50) NOT NULL REFERENCES dbo.Documents ON DELETE CASCADE, ObjectName varchar(100) NOT NULL, ObjectId varchar(100) NOT NULL,
    PRIMARY KEY (DocGuid, ObjectName, ObjectId));
CREATE TABLE dbo.DriveTokens (UserId varchar(100) PRIMARY KEY, AccessToken text NOT NULL, RefreshToken text, Expires timestamp NOT NULL);
INSERT INTO dbo.Settings VALUES ('FilesFolder', 'files'), ('DriveTokenUrl', 'http://127.0.0.1:7120/token');
INSERT INTO dbo.ImageClassifications VALUES ('general', 'General'), ('product', 'Product');
INSERT INTO dbo.DocumentCategories VALUES ('general', 'General', NULL), ('contract', 'Contracts', 'Customer');
INSERT INTO dbo.Modules (ModuleName, TypeId, Title, Settings) VALUES ('CustomerUploads', 'upload', 'Uploads', '{"Folder": "uploads", "Extensions": "pdf,png,txt"}');

-- == Chatter, mail, AI assistant, tests runner ==
CREATE TABLE dbo.ChatterMessages (MessageId serial PRIMARY KEY, ObjectName varchar(100) NOT NULL, ObjectId varchar(200) NOT NULL, ParentMessageId integer REFERENCES dbo.ChatterMessages ON DELETE CASCADE,
    UserId varchar(100) NOT NULL, Content text NOT NULL, ContentMarked text, Attachments text, Mentions text, ChatterLink text, CreatedDate timestamp NOT NULL DEFAULT now(), ModifiedDate timestamp);
-- A user's mail account: AuthType 'password' (UserName, Password) or 'oauth' (tokens renewed at TokenEndpoint).
CREATE TABLE dbo.EmailAccounts (UserId varchar(100) PRIMARY KEY, Email varchar(200), ImapHost varchar(200) NOT NULL, ImapPort integer NOT NULL DEFAULT 993, UseSsl boolean NOT NULL DEFAULT true,
    UserName varchar(200), Password varchar(200), AuthType varchar(20) NOT NULL DEFAULT 'password', AccessToken text, RefreshToken text, TokenExpires timestamp, TokenEndpoint varchar(500), ClientId varchar(200), ClientSecret varchar(200));
CREATE TABLE dbo.Mails (MailId serial PRIMARY KEY, UserId varchar(100) NOT NULL, Folder varchar(200) NOT NULL, Uid bigint NOT NULL, FromAddress text, ToAddress text, Subject text, Body text, HtmlBody text,
    MailDate timestamp, Seen boolean NOT NULL DEFAULT false, UNIQUE (UserId, Folder, Uid));
CREATE TABLE dbo.AIAssistantSettings (SettingId varchar(100) PRIMARY KEY, Descrip varchar(200), Endpoint varchar(500) NOT NULL, ApiKey varchar(200), Model varchar(100), SystemPrompt text);
CREATE TABLE dbo.AIConversations (UserId varchar(100) NOT NULL, ConversationId varchar(500) NOT NULL, ConversationType varchar(100), Messages text NOT NULL, UpdatedDate timestamp NOT NULL DEFAULT now(),
    PRIMARY KEY (UserId, ConversationId));
CREATE TABLE dbo.AISavedTables (TableId serial PRIMARY KEY, UserId varchar(100), ConversationId varchar(500) NOT NULL, ConversationType varchar(100), TableText text NOT NULL, CreatedDate timestamp NOT NULL DEFAULT now());
CREATE TABLE dbo.Tests (TestId serial PRIMARY KEY, TestName varchar(100) NOT NULL, ClassName varchar(300) NOT NULL, Descrip varchar(200));
-- admin reads the test mailbox of .ci/dovecot.sh; the assistant asks the stand-in of stubs/ChatCompletion.
INSERT INTO dbo.EmailAccounts (UserId, Email, ImapHost, ImapPort, UseSsl, UserName, Password) VALUES ('00000000-0000-0000-0000-000000000001', 'obrivia@obrivia.local', '127.0.0.1', 1143, false, 'obrivia', 'obrivia');
INSERT INTO dbo.Modules (ModuleName, TypeId, ObjectName, Title, Settings) VALUES ('CustomerMails', 'mail', 'Customer', 'Mails', '{"Folder": "INBOX", "MailAddress": "{{Email}}", "PageSize": 20}');
INSERT INTO dbo.AIAssistantSettings VALUES ('default', 'Assistant', 'http://127.0.0.1:7130/v1/chat/completions', 'local-key', 'gpt-4o-mini', 'You are the assistant of Obrivia.');
INSERT INTO dbo.Tests (TestName, ClassName, Descrip) VALUES ('GetMailFolders', 'OBRIVIA.UI.Mail', 'The user''s mail account answers over IMAP');

-- == System administration and updates ==
-- Searchable objects (the text is looked for in SearchFields), each user's order and choice of them; saved skin variables.
CREATE TABLE dbo.ObjectSearches (SearchId text PRIMARY KEY, ObjectName text NOT NULL, Descrip text, SearchFields text NOT NULL, OrderNum integer);
CREATE TABLE dbo.UserSearchSettings (UserId text, SearchId text, OrderNum integer, Checked integer, PRIMARY KEY (UserId, SearchId));
CREATE TABLE dbo.SkinVars (SkinId text, VarName text, VarValue text, PRIMARY KEY (SkinId, VarName));
INSERT INTO dbo.ObjectSearches VALUES ('Customers', 'Customers', 'Customers', 'Name,City,Email', 1);
-- The application's feed and the file where the updater reads its requests (under the application's folder).
INSERT INTO dbo.Settings VALUES ('ProjectName', 'Obrivia'), ('AutoUpdatePackageId', 'Obrivia.Backend'), ('AutoUpdateURL', 'http://127.0.0.1:7140/v3/index.json'),
    ('UpdaterRequestPath', 'updater/request.json');
