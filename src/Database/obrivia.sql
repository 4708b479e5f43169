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
    ('00000000-0000-0000-0000-000000000001', 'en-US', 'admin', 'admin', 'ADMIN', 'admin@obrivia.local', 'ADMIN@OBRIVIA.LOCAL', true, 'AKLJewIomydP3nzudfe1GQWPtEPqDtfV522wj7r78YqqtZ5im1W8L88by44kzhs5vA==', 'ADMINSTAMP', 'admin', false, false, false, 0),
    ('00000000-0000-0000-0000-000000000002', 'es-ES', 'user', 'demo', 'DEMO', 'demo@obrivia.local', 'DEMO@OBRIVIA.LOCAL', true, 'AKLJewIomydP3nzudfe1GQWPtEPqDtfV522wj7r78YqqtZ5im1W8L88by44kzhs5vA==', 'DEMOSTAMP', 'demo', false, false, false, 0);
INSERT INTO dbo.Objects VALUES ('Customer', 'Customer', 'dbo.Customers', 'CustomerId', 'DataConnectionString'), ('Customers', 'Customers', 'dbo.Customers', 'CustomerId', 'DataConnectionString'),
    ('sysReports', 'Reports', 'dbo.Reports', 'ReportName', 'ConfConnectionString');
INSERT INTO dbo.ObjectProperties VALUES ('Customer', 'CustomerId', 'Id', 'int', 0, 1), ('Customer', 'Name', 'Name', 'text', 1, 2), ('Customer', 'City', 'City', 'text', 0, 3),
    ('Customer', 'Email', 'Email', 'text', 0, 4);
INSERT INTO dbo.Customers (Name, City, Email) VALUES ('Acme', 'Barcelona', 'info@acme.example'), ('Globex', 'Madrid', 'hello@globex.example'), ('Initech', 'Valencia', NULL);
INSERT INTO dbo.BlackList VALUES ('BlackList', '(?i)\bdrop\s+table\b'), ('BlackList', '(?i)<script'), ('GreyList', '(?i)\bunion\s+select\b');
INSERT INTO dbo.Translations VALUES ('es-ES', 'Error getting data', 'Error obteniendo datos');
INSERT INTO dbo.Reports VALUES ('CustomerList', 'Customer list', 'devexpress',
    '<XtraReportsLayoutSerializer Name="CustomerList"><ComponentStorage><Item1 ObjectType="DevExpress.DataAccess.ObjectBinding.ObjectDataSource" Name="objectDataSource1" DataSource="OBRIVIA.Backend.IApplicationInfoProvider, Obrivia.Backend" /></ComponentStorage></XtraReportsLayoutSerializer>'),
    ('Invoice', 'Invoice', 'crystal', NULL);

-- == issue 3: Web API, processes, security, user storage, web hooks, cron jobs ==

-- == issue 4: pages, navigation, menus, notices ==

-- == issue 5: lists, search, edit forms, views, master tables ==

-- == issue 6: data modules ==

-- == issue 7: boards and calendars ==

-- == issue 8: files, images, documents, uploads, downloads ==

-- == issue 9: chatter, mail, AI assistant, tests runner ==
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

-- == issue 10: system administration and updates ==

