using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace Obrivia.Backend.Tests
{
    // Mail reads the Dovecot mailbox of .ci/dovecot.sh.
    [Collection("server")]
    public class ChatterMailAITests
    {
        private readonly ServerFixture fixture;

        public ChatterMailAITests(ServerFixture fixture) => this.fixture = fixture;

        private JsonNode Post(string action, object body = null) => fixture.Post("api/backend/" + action, body);

        [Fact]
        public void ChatterMessagesRepliesMentionsAndOwnEdits()
        {
            object Message(int id, string content) => new { MessageId = id, DestinationObjectName = "Customer", DestinationObjectId = 2, DestinationParentMessage = id == 0 ? null : (int?)id, Content = content };
            int id = (int)Post("Chatter/SetMessage", Message(0, "Call Globex"))["messageid"];
            Post("Chatter/SetMessage", Message(id, "Done"));
            var messages = Post("Chatter/GetMessages", new { ObjectName = "Customer", ObjectId = 2 }).AsArray();
            Assert.Equal("admin", Assert.Single(messages)["username"].ToString());
            Assert.Equal("Done", messages[0]["Replies"][0]["content"].ToString());
            Assert.Contains(Post("Chatter/SetMentions", new { ObjectName = "Customer" }).AsArray(), user => user["username"].ToString() == "demo");

            var demo = As("demo");
            Assert.Equal("Only your own messages can be changed", demo("Chatter/UpdateMessage", Message(id, "Mine"))["Message"].ToString());
            Assert.Equal("Only your own messages can be deleted", demo("Chatter/DeleteMessage", Message(id, null))["Message"].ToString());
            Assert.Equal("Call Globex today", Post("Chatter/UpdateMessage", Message(id, "Call Globex today"))["content"].ToString());
            Assert.True((bool)Post("Chatter/DeleteMessage", Message(id, null)));
            Assert.Empty(Post("Chatter/GetMessages", new { ObjectName = "Customer", ObjectId = 2 }).AsArray());
        }

        [Fact]
        public void MailFoldersSearchDownloadHeadersAndBadge()
        {
            var folders = Post("Mail/GetMailFolders").AsArray();
            Assert.Equal(3, (int)folders.First(folder => folder["Name"].ToString() == "INBOX")["Count"]);
            Assert.Equal(2, (int)Post("Mail/GetMailBadgeValue"));
            var config = Post("Mail/GetMailConfig", new { ModuleName = "CustomerMails", ObjectName = "Customer", ObjectWhere = "CustomerId = 1" });
            Assert.Equal("info@acme.example", config["Settings"]["MailAddress"].ToString());

            // The same filters on the server's mails and on the downloaded ones.
            string Subjects(string action, object filter) => string.Join(", ", Post("Mail/" + action, filter).AsArray().Select(mail => mail["Subject"] ?? mail["subject"]));
            foreach (string action in new[] { "GetMails", "GetMailHeaders" })
            {
                if (action == "GetMailHeaders") Assert.Equal(3, (int)Post("Mail/DownloadMails", new { PageSize = 10 }));
                Assert.Equal("Order confirmation, Meeting next week, Invoice 1001", Subjects(action, new { PageSize = 10 }));
                Assert.Equal("Order confirmation, Meeting next week", Subjects(action, new { PageSize = 10, Seen = false }));
                Assert.Equal("Order confirmation, Invoice 1001", Subjects(action, new { PageSize = 10, MailAddress = "acme" }));
                Assert.Equal("Invoice 1001", Subjects(action, new { PageSize = 10, Subject = "invoice" }));
                Assert.Equal("Meeting next week", Subjects(action, new { PageSize = 10, Body = "Tuesday" }));
                Assert.Equal("Order confirmation, Meeting next week", Subjects(action, new { PageSize = 10, MailDateMin = "2026-02-01", MailDateMax = "2026-03-01" }));
            }
            uint newest = (uint)Post("Mail/GetMails", new { PageSize = 1 })[0]["Uid"];
            Assert.Equal("Meeting next week", Subjects("GetMails", new { PageSize = 1, Uid = newest }));

            var page = Post("Mail/GetMailHeaders", new { Page = 2, PageSize = 2 }).AsArray();
            Assert.Equal(3, (int)Assert.Single(page)["total"]);
            Assert.Equal("<pre>Please find invoice 1001 attached.\n</pre>", Post("Mail/GetMail", new { MessageId = (int)page[0]["mailid"], Mode = "html" })["body"].ToString());
        }

        [Fact]
        public void MailTokenExpiredIsRenewed()
        {
            var (endpoint, url) = ServerFixture.StartStandIn("TokenEndpoint");
            var user = As("mailoauth");
            fixture.Sql($"INSERT INTO dbo.EmailAccounts (UserId, ImapHost, AuthType, AccessToken, RefreshToken, TokenExpires, TokenEndpoint) VALUES ('id-mailoauth', '127.0.0.1', 'oauth', 'old', 'refresh-1', '2000-01-01', '{url}/token')");
            try
            {
                Assert.False((bool)user("Mail/checkMailToken", new { }));
                Assert.True((bool)user("Mail/refreshMailToken", new { }));
            }
            finally
            {
                endpoint.Kill();
            }
            Assert.True((bool)user("Mail/checkMailToken", new { }));
            Assert.NotEqual("old", fixture.Sql("SELECT AccessToken FROM dbo.EmailAccounts WHERE UserId = 'id-mailoauth'"));
            Assert.True((bool)Post("Mail/checkMailToken")); // signed in by password: no token
        }

        [Fact]
        public void AssistantRepliesKeepsConversationAndSavesTables()
        {
            var (service, url) = ServerFixture.StartStandIn("ChatCompletion");
            fixture.Sql($"UPDATE dbo.AIAssistantSettings SET Endpoint = '{url}/v1/chat/completions' WHERE SettingId = 'default'");
            string question = "| Name | City |\n| Acme | Barcelona |";
            JsonNode answer;
            try
            {
                answer = Post("AI/RequestChatGPT", new { ConversationId = "CustomerId = 1", ConversationType = "Customer", Chat = new { SettingId = "default" },
                    Messages = JsonSerializer.Serialize(new[] { new { role = "user", content = question } }) });
            }
            finally
            {
                service.Kill();
            }
            Assert.Equal(question, answer["Reply"].ToString());
            Assert.Contains("assistant", fixture.Sql("SELECT Messages FROM dbo.AIConversations WHERE ConversationId = 'CustomerId = 1'").ToString());
            Assert.Equal(question, Post("AI/GetSavedTables", new { ObjectWhere = "CustomerId = 1" })[0]["tabletext"].ToString());
            var setting = Post("AI/GetChatGPTSetting", new { SettingId = "default" });
            Assert.Equal("gpt-4o-mini", setting["Model"].ToString());
            Assert.Null(setting["ApiKey"]);
        }

        [Fact]
        public void TestRunnerReportsPassedAndFailed()
        {
            var test = Post("Test/GetTests").AsArray().First(t => t["testname"].ToString() == "GetMailFolders");
            Assert.True((bool)Post("Test/ExecuteTest", new { TestId = (int)test["testid"] })["Passed"]);
            var failed = As("demo")("Test/ExecuteTest", new { ClassName = "OBRIVIA.UI.Mail", TestName = "GetMailFolders" });
            Assert.False((bool)failed["Passed"]);
            Assert.Equal("You have no mail account", failed["Message"].ToString());
        }

        /// <summary>
        /// Posts as a user, made from demo's row when new.
        /// </summary>
        private Func<string, object, JsonNode> As(string userName)
        {
            fixture.Sql($@"INSERT INTO dbo.AspNetUsers (Id, CultureId, RoleId, UserName, NormalizedUserName, EmailConfirmed, PasswordHash, SecurityStamp, PhoneNumberConfirmed, TwoFactorEnabled, LockoutEnabled, AccessFailedCount)
                SELECT 'id-{userName}', CultureId, RoleId, '{userName}', UPPER('{userName}'), true, PasswordHash, SecurityStamp, false, false, false, 0 FROM dbo.AspNetUsers WHERE UserName = 'demo' ON CONFLICT DO NOTHING");
            var client = fixture.ClientFor(userName, "/api/backend/");
            return (action, body) => JsonNode.Parse(client.PostAsJsonAsync(action, body).Result.Content.ReadAsStringAsync().Result);
        }
    }
}
