using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace Obrivia.Backend.Tests
{
    /// <summary>
    /// Chatter, mail (against .ci/dovecot.sh's Dovecot and the stand-in token endpoint), the AI assistant (against the stand-in
    /// chat-completion service) and the tests runner.
    /// </summary>
    [Collection("server")]
    public class ChatterMailAITests
    {
        private readonly ServerFixture fixture;

        public ChatterMailAITests(ServerFixture fixture) => this.fixture = fixture;

        [Fact]
        public void ChatterMessagesRepliesMentionsAndOwnEdits()
        {
            var target = new { DestinationObjectName = "Customer", DestinationObjectId = 2 };
            int id = (int)fixture.Post("api/backend/Chatter/SetMessage", new { target.DestinationObjectName, target.DestinationObjectId, Content = "Call Globex", Mentions = "demo" })["messageid"];
            fixture.Post("api/backend/Chatter/SetMessage", new { target.DestinationObjectName, target.DestinationObjectId, DestinationParentMessage = id, Content = "Done" });
            var messages = fixture.Post("api/backend/Chatter/GetMessages", new { ObjectName = "Customer", ObjectId = 2 }).AsArray();
            Assert.Equal("admin", Assert.Single(messages)["username"].ToString());
            Assert.Equal("Done", messages[0]["Replies"][0]["content"].ToString());
            Assert.Contains(fixture.Post("api/backend/Chatter/SetMentions", new { ObjectName = "Customer" }).AsArray(), user => user["username"].ToString() == "demo");

            var demo = As("demo");
            Assert.Equal("Only your own messages can be changed", demo("api/backend/Chatter/UpdateMessage", new { MessageId = id, target.DestinationObjectName, target.DestinationObjectId, Content = "Mine" })["Message"].ToString());
            Assert.Equal("Only your own messages can be deleted", demo("api/backend/Chatter/DeleteMessage", new { MessageId = id, target.DestinationObjectName, target.DestinationObjectId })["Message"].ToString());
            Assert.Equal("Call Globex today", fixture.Post("api/backend/Chatter/UpdateMessage", new { MessageId = id, target.DestinationObjectName, target.DestinationObjectId, Content = "Call Globex today" })["content"].ToString());
            Assert.True((bool)fixture.Post("api/backend/Chatter/DeleteMessage", new { MessageId = id, target.DestinationObjectName, target.DestinationObjectId }));
            Assert.Empty(fixture.Post("api/backend/Chatter/GetMessages", new { ObjectName = "Customer", ObjectId = 2 }).AsArray());
        }

        [Fact]
        public void MailFoldersSearchDownloadHeadersAndBadge()
        {
            var folders = fixture.Post("api/backend/Mail/GetMailFolders").AsArray();
            Assert.Equal(3, (int)folders.First(folder => folder["Name"].ToString() == "INBOX")["Count"]);
            Assert.Equal(1, (int)folders.First(folder => folder["Name"].ToString() == "Archive")["Count"]);
            Assert.Equal(2, (int)fixture.Post("api/backend/Mail/GetMailBadgeValue"));
            var config = fixture.Post("api/backend/Mail/GetMailConfig", new { ModuleName = "CustomerMails", ObjectName = "Customer", ObjectWhere = "CustomerId = 1" });
            Assert.Equal("info@acme.example", config["Settings"]["MailAddress"].ToString());

            string[] Subjects(string action, object filter) => fixture.Post("api/backend/Mail/" + action, filter).AsArray().Select(mail => (mail["Subject"] ?? mail["subject"]).ToString()).ToArray();
            foreach (string action in new[] { "GetMails", "GetMailHeaders" })
            {
                if (action == "GetMailHeaders") Assert.Equal(3, (int)fixture.Post("api/backend/Mail/DownloadMails", new { Folder = "INBOX", PageSize = 10 }));
                Assert.Equal(new[] { "Order confirmation", "Meeting next week", "Invoice 1001" }, Subjects(action, new { Folder = "INBOX", PageSize = 10 }));
                Assert.Equal(new[] { "Order confirmation", "Meeting next week" }, Subjects(action, new { Folder = "INBOX", PageSize = 10, Seen = false }));
                Assert.Equal(new[] { "Order confirmation", "Invoice 1001" }, Subjects(action, new { Folder = "INBOX", PageSize = 10, MailAddress = "acme" }));
                Assert.Equal(new[] { "Invoice 1001" }, Subjects(action, new { Folder = "INBOX", PageSize = 10, Subject = "invoice" }));
                Assert.Equal(new[] { "Meeting next week" }, Subjects(action, new { Folder = "INBOX", PageSize = 10, Body = "Tuesday" }));
                Assert.Equal(new[] { "Order confirmation", "Meeting next week" }, Subjects(action, new { Folder = "INBOX", PageSize = 10, MailDateMin = "2026-02-01", MailDateMax = "2026-03-01" }));
            }
            uint newest = (uint)fixture.Post("api/backend/Mail/GetMails", new { Folder = "INBOX", PageSize = 1 })[0]["Uid"];
            Assert.Equal(new[] { "Meeting next week" }, Subjects("GetMails", new { Folder = "INBOX", PageSize = 1, Uid = newest }));

            var page = fixture.Post("api/backend/Mail/GetMailHeaders", new { Folder = "INBOX", Page = 2, PageSize = 2 }).AsArray();
            Assert.Equal(3, (int)Assert.Single(page)["total"]);
            var mail = fixture.Post("api/backend/Mail/GetMail", new { MessageId = (int)page[0]["mailid"], Mode = "html" });
            Assert.Equal("<pre>Please find invoice 1001 attached.\n</pre>", mail["body"].ToString());
        }

        [Fact]
        public void MailTokenExpiredIsRenewed()
        {
            var (endpoint, url) = StartStandIn("TokenEndpoint");
            try
            {
                var user = As("mailoauth");
                fixture.Sql($"INSERT INTO dbo.EmailAccounts (UserId, ImapHost, AuthType, AccessToken, RefreshToken, TokenExpires, TokenEndpoint) VALUES ('id-mailoauth', '127.0.0.1', 'oauth', 'old', 'refresh-1', '2000-01-01', '{url}/token')");
                Assert.False((bool)user("api/backend/Mail/checkMailToken", new { }));
                Assert.True((bool)user("api/backend/Mail/refreshMailToken", new { }));
                Assert.True((bool)user("api/backend/Mail/checkMailToken", new { }));
                Assert.NotEqual("old", fixture.Sql("SELECT AccessToken FROM dbo.EmailAccounts WHERE UserId = 'id-mailoauth'"));
                Assert.True((bool)fixture.Post("api/backend/Mail/checkMailToken"));
            }
            finally
            {
                endpoint.Kill();
            }
        }

        [Fact]
        public void AssistantRepliesKeepsConversationAndSavesTables()
        {
            var (service, url) = StartStandIn("ChatCompletion");
            try
            {
                fixture.Sql($"UPDATE dbo.AIAssistantSettings SET Endpoint = '{url}/v1/chat/completions' WHERE SettingId = 'default'");
                string question = "| Name | City |\n| Acme | Barcelona |";
                var answer = fixture.Post("api/backend/AI/RequestChatGPT", new { ConversationId = "CustomerId = 1", ConversationType = "Customer", Chat = new { SettingId = "default" },
                    Messages = JsonSerializer.Serialize(new[] { new { role = "user", content = question } }) });
                Assert.Equal(question, answer["Reply"].ToString());
                Assert.Contains("assistant", fixture.Sql("SELECT Messages FROM dbo.AIConversations WHERE ConversationId = 'CustomerId = 1'").ToString());
                Assert.Equal(question, fixture.Post("api/backend/AI/GetSavedTables", new { ObjectWhere = "CustomerId = 1" })[0]["tabletext"].ToString());
                var setting = fixture.Post("api/backend/AI/GetChatGPTSetting", new { SettingId = "default" });
                Assert.Equal("gpt-4o-mini", setting["Model"].ToString());
                Assert.Null(setting["ApiKey"]);
            }
            finally
            {
                service.Kill();
            }
        }

        [Fact]
        public void TestRunnerReportsPassedAndFailed()
        {
            var test = fixture.Post("api/backend/Test/GetTests").AsArray().First(t => t["testname"].ToString() == "GetMailFolders");
            Assert.True((bool)fixture.Post("api/backend/Test/ExecuteTest", new { TestId = (int)test["testid"] })["Passed"]);
            var failed = As("demo")("api/backend/Test/ExecuteTest", new { ClassName = "OBRIVIA.UI.Mail", TestName = "GetMailFolders" });
            Assert.False((bool)failed["Passed"]);
            Assert.Equal("You have no mail account", failed["Message"].ToString());
        }

        /// <summary>
        /// Posts as a user, made from demo's row when new.
        /// </summary>
        private Func<string, object, JsonNode> As(string userName)
        {
            fixture.Sql($@"INSERT INTO dbo.AspNetUsers (Id, CultureId, RoleId, UserName, NormalizedUserName, Email, EmailConfirmed, PasswordHash, SecurityStamp, PhoneNumberConfirmed, TwoFactorEnabled, LockoutEnabled, AccessFailedCount)
                SELECT 'id-{userName}', CultureId, RoleId, '{userName}', UPPER('{userName}'), Email, true, PasswordHash, SecurityStamp, false, false, false, 0 FROM dbo.AspNetUsers WHERE UserName = 'demo' ON CONFLICT DO NOTHING");
            var client = new HttpClient { BaseAddress = new Uri(fixture.BaseUrl) };
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", fixture.SignIn(userName)["access_token"].ToString());
            return (path, body) => JsonNode.Parse(client.PostAsJsonAsync(path, body).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Starts a stand-in program of stubs/ on a free port; its process and URL.
        /// </summary>
        private static (Process, string) StartStandIn(string name)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string configuration = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
            var process = Process.Start("dotnet", $"{ServerFixture.Root}/stubs/{name}/bin/{configuration}/net10.0/{name}.dll --urls http://127.0.0.1:{port}");
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Dispose();
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
            return (process, $"http://127.0.0.1:{port}");
        }
    }
}
