using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace Obrivia.Backend.Tests
{
    /// <summary>
    /// Web API, processes, security, user storage, web hooks and cron jobs (issue 3).
    /// </summary>
    [Collection("server")]
    public class Area3Tests
    {
        private readonly ServerFixture fixture;

        public Area3Tests(ServerFixture fixture) => this.fixture = fixture;

        // A request as admin, as another user, or anonymous (user "").
        private (HttpStatusCode Status, string Text) Send(HttpMethod method, string path, object body = null, string user = "admin")
        {
            var request = new HttpRequestMessage(method, fixture.BaseUrl + path) { Content = body == null ? null : JsonContent.Create(body) };
            if (user != "admin" && user != "") request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", fixture.SignIn(user)["access_token"].ToString());
            var response = (user == "admin" ? fixture.Client : new HttpClient()).SendAsync(request).Result;
            return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }

        private JsonNode Get(string path) => JsonNode.Parse(Send(HttpMethod.Get, path).Text);

        [Fact]
        public void WebApi_ListsSchemasViewsAndContext()
        {
            fixture.Sql("INSERT INTO dbo.ObjectViews VALUES ('Customers', 'A3Cities', 'Cities', 'SELECT Name, City FROM dbo.Customers')");
            var list = Get("/webapi/list/Customer?IsDefined=true&orderBy=Name&pagesize=1&page=1&filter=" + Uri.EscapeDataString("Name IN ('Acme', 'Globex')"));
            Assert.Equal("Globex", list["Rows"].AsArray().Single()["name"].ToString());
            Assert.Null(list["Rows"][0]["createddate"]);
            Assert.Equal(4, Get("/webapi/schema/Customer")["Properties"].AsArray().Count);
            Assert.Contains(Get("/webapi/schema/Customers/A3Cities")["Columns"].AsArray(), c => c["Name"].ToString() == "city");
            Assert.Equal("Valencia", Get("/webapi/list/Customers/A3Cities?filter=" + Uri.EscapeDataString("Name = 'Initech'"))[0]["city"].ToString());
            Assert.Equal("admin", Get("/webapi/context")["UserName"].ToString());
        }

        [Fact]
        public void WebApi_EntityByIdAndByFilter_RequiredField()
        {
            var inserted = JsonNode.Parse(Send(HttpMethod.Post, "/webapi/object/Customer", new { Name = "A3Hooli", City = "Girona" }).Text);
            string id = inserted["customerid"].ToString();
            Assert.Equal("Girona", Get($"/webapi/object/Customer/{id}")["city"].ToString());
            string byName = "?filter=" + Uri.EscapeDataString("Name = 'A3Hooli'");
            Send(HttpMethod.Put, "/webapi/object/Customer" + byName, new { City = "Lleida" });
            Assert.Equal("Lleida", Get("/webapi/object/Customer" + byName)["city"].ToString());
            Send(HttpMethod.Delete, $"/webapi/object/Customer/{id}");
            Assert.Equal(0L, fixture.Sql("SELECT count(*) FROM dbo.Customers WHERE Name = 'A3Hooli'"));

            var missing = Send(HttpMethod.Post, "/webapi/object/Customer", new { City = "Girona" });
            Assert.Equal(HttpStatusCode.BadRequest, missing.Status);
            Assert.Contains("Name", missing.Text);
        }

        [Fact]
        public void Security_RightsOfARole_AreHonouredByTheWebApi()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "/webapi/object/Customer/1", null, "demo").Status);
            fixture.Post("api/backend/Security/SetSecurity", new { SecurityType = "object", SecurityKey = "Customer", SecurityItem = "CanView", SecurityItemValue = true, SecurityId = "user" });
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "/webapi/object/Customer/1", null, "demo").Status);
            Assert.Equal("user", fixture.Post("api/backend/Security/getObjectKey", new { SecurityType = "object", SecurityKey = "Customer" })[0]["securityid"].ToString());

            var refused = Send(HttpMethod.Post, "/api/backend/Security/SetSecurity", new { SecurityType = "object", SecurityKey = "Customer", SecurityItem = "CanDelete", SecurityItemValue = true, SecurityId = "user" }, "demo");
            Assert.Contains("Only administrators", refused.Text);
        }

        [Fact]
        public void Processes_ChainedSqlProcess_ClassProcess_InfoAndErrors()
        {
            fixture.Sql(@"INSERT INTO dbo.Processes (ProcessName, Descrip, TypeId, SQL, NextProcessName) VALUES
                ('A3Move', 'Move', 'sql', 'UPDATE dbo.Customers SET City = @City WHERE CustomerId = {{CustomerId}}', 'A3Report'),
                ('A3Report', 'Report', 'sql', 'SELECT @LastProcessName::text AS Last, City FROM dbo.Customers WHERE Name = ''A3Proc''', NULL);
                INSERT INTO dbo.Processes (ProcessName, TypeId, ClassName, MethodName) VALUES ('A3Log', 'class', 'OBRIVIA.Utilities.General.Util', 'LogWarning');
                INSERT INTO dbo.ProcessParams (ProcessName, ParamName, Descrip, Required) VALUES ('A3Move', 'City', 'City', 1)");
            var id = fixture.Sql("INSERT INTO dbo.Customers (Name, City) VALUES ('A3Proc', 'Reus') RETURNING CustomerId");
            var result = fixture.Post("api/backend/Process/execProcessByName", new { ProcessName = "A3Move", ObjectName = "Customer", ObjectWhere = $"CustomerId = {id}", ProcessParams = new { City = "Sitges" } });
            Assert.Equal("A3Move", result["Data"][0]["last"].ToString());
            Assert.Equal("Sitges", result["Data"][0]["city"].ToString());

            var failed = fixture.Post("api/backend/Process/execProcessByName", new { ProcessName = "A3Move", ObjectName = "Customer", ObjectWhere = $"CustomerId = {id}", ProcessParams = new { } });
            Assert.Contains("City is required", failed["Message"].ToString());

            fixture.Post("api/backend/Process/execProcessByName", new { ProcessName = "A3Log", ProcessParams = new { message = "A3 class process", source = "A3" } });
            Assert.Equal(1L, fixture.Sql("SELECT count(*) FROM dbo.Logs WHERE Message = 'A3 class process'"));

            Assert.Equal("City", fixture.Post("api/backend/Process/getProcessInfoByName", new { ProcessName = "A3Move" })["Params"][0]["paramname"].ToString());
        }

        [Fact]
        public void WebApi_ExecProcessOnARow_LogAndBlackList()
        {
            fixture.Sql(@"INSERT INTO dbo.Processes (ProcessName, TypeId, SQL) VALUES ('A3Echo', 'sql', 'SELECT @Text::text AS Echo, ''{{Name}}'' AS Name');
                UPDATE dbo.Settings SET SettingValue = 'true' WHERE SettingName = 'WebAPILog_Enabled'");
            var exec = Send(HttpMethod.Post, "/webapi/exec/A3Echo/Customer/1", new { Text = "hi" });
            fixture.Sql("UPDATE dbo.Settings SET SettingValue = 'false' WHERE SettingName = 'WebAPILog_Enabled'");
            var result = JsonNode.Parse(exec.Text);
            Assert.Equal("hi", result["Data"][0]["echo"].ToString());
            Assert.Equal("Acme", result["Data"][0]["name"].ToString());
            Assert.Equal(1L, fixture.Sql("SELECT count(*) FROM dbo.WebApiLog WHERE Path = '/webapi/exec/A3Echo/Customer/1' AND StatusCode = 200 AND EndTimeStamp IS NOT NULL"));

            var listed = Send(HttpMethod.Get, "/webapi/list/Customers?filter=" + Uri.EscapeDataString("Name <> 'drop table A3'"));
            Assert.Equal(HttpStatusCode.OK, listed.Status);
            Assert.Equal(1L, fixture.Sql("SELECT count(*) FROM dbo.Logs WHERE Source = 'Sentinel' AND LogType = 'ESCritical' AND Message LIKE '%drop table A3%'"));
        }

        [Fact]
        public void Storage_KeepsPairsPerUser()
        {
            fixture.Post("api/backend/Storage/Save", new { Properties = new { a3theme = "dark" } });
            Assert.Equal("dark", fixture.Post("api/backend/Storage/Load")["a3theme"].ToString());
            Assert.Null(JsonNode.Parse(Send(HttpMethod.Post, "/api/backend/Storage/Load", new { }, "demo").Text)["a3theme"]);
        }

        [Fact]
        public void WebHook_RunsItsProcessWithTheBody_RefusedWithoutAuthorization()
        {
            fixture.Sql(@"INSERT INTO dbo.Processes (ProcessName, TypeId, ObjectName, SQL) VALUES ('A3Hook', 'sql', 'sysWebApiLog', 'INSERT INTO dbo.Logs (Source, Message) VALUES (''A3Hook'', @Body) RETURNING @Order::int AS OrderNum');
                INSERT INTO dbo.WebHooks VALUES ('a3open', 'Open', 'A3Hook', 0), ('a3closed', 'Closed', 'A3Hook', 1)");
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Post, "/webhook/a3closed", new { Order = 7 }, "").Status);
            var open = Send(HttpMethod.Post, "/webhook/a3open", new { Order = 7 }, "");
            Assert.Equal(7, JsonNode.Parse(open.Text)["Data"][0]["ordernum"].GetValue<int>());
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "/webhook/a3closed", new { Order = 8 }).Status);
            Assert.Equal(1L, fixture.Sql("SELECT count(*) FROM dbo.Logs WHERE Source = 'A3Hook' AND Message LIKE '%8%'"));
        }

        [Fact]
        public void CronJob_RunsItsProcessOnSchedule()
        {
            fixture.Sql("INSERT INTO dbo.WebApiLog (Path, StartTimeStamp) VALUES ('/a3/old', now() - interval '40 days')");
            for (int i = 0; i < 30 && (long)fixture.Sql("SELECT count(*) FROM dbo.WebApiLog WHERE Path = '/a3/old'") > 0; i++) Thread.Sleep(1000);
            Assert.Equal(0L, fixture.Sql("SELECT count(*) FROM dbo.WebApiLog WHERE Path = '/a3/old'"));
        }
    }
}
