using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace Obrivia.Backend.Tests
{
    [Collection("server")]
    public class WebApiProcessesTests(ServerFixture fixture)
    {
        // GET, or POST with a body, as admin, another user, or anonymous (user "").
        private (HttpStatusCode Status, string Text) Send(string path, object body = null, string user = "admin", string method = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method ?? (body == null ? "GET" : "POST")), fixture.BaseUrl + path) { Content = body == null ? null : JsonContent.Create(body) };
            if (user != "admin" && user != "") request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", fixture.SignIn(user)["access_token"].ToString());
            var response = (user == "admin" ? fixture.Client : new HttpClient()).SendAsync(request).Result;
            return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }

        private JsonNode Json(string path, object body = null, string user = "admin") => JsonNode.Parse(Send(path, body, user).Text);

        private JsonNode Exec(object body) => fixture.Post("api/backend/Process/execProcessByName", body);

        [Fact]
        public void WebApi_ListsSchemasViewsAndContext()
        {
            fixture.Sql("INSERT INTO dbo.ObjectViews VALUES ('Customers', 'A3Cities', 'Cities', 'SELECT Name, City FROM dbo.Customers')");
            var list = Json("/webapi/list/Customer?IsDefined=true&orderBy=Name&pagesize=1&page=1&filter=Name IN ('Acme', 'Globex')")["Rows"].AsArray();
            Assert.Equal("Globex", list.Single()["name"].ToString());
            Assert.Null(list[0]["createddate"]);
            Assert.Equal(4, Json("/webapi/schema/Customer")["Properties"].AsArray().Count);
            Assert.Equal("city", Json("/webapi/schema/Customers/A3Cities")["Columns"][1]["Name"].ToString());
            Assert.Equal("Valencia", Json("/webapi/list/Customers/A3Cities?filter=Name IN ('Initech', 'Acme (Spain)')")[0]["city"].ToString());
            Assert.Single(Json("/webapi/list/Customers/A3Cities?pagesize=1").AsArray());
            Assert.Equal((HttpStatusCode.BadRequest, "Invalid condition CustomerId IN (SELECT 1)"), Send("/webapi/list/Customers?filter=CustomerId IN (SELECT 1)"));
            Assert.Equal("admin", Json("/webapi/context")["UserName"].ToString());
        }

        [Fact]
        public void WebApi_EntityByIdAndByFilter_RequiredField()
        {
            string id = Json("/webapi/object/Customer", new { Name = "A3Hooli", City = "Girona" })["customerid"].ToString();
            Assert.Equal("Girona", Json($"/webapi/object/Customer/{id}")["city"].ToString());
            string byName = "/webapi/object/Customer?filter=Name='A3Hooli'";
            Send(byName, new { City = "Lleida" }, method: "PUT");
            Assert.Equal("Lleida", Json(byName)["city"].ToString());
            Send($"/webapi/object/Customer/{id}", method: "DELETE");
            Assert.Equal(0L, fixture.Sql("SELECT count(*) FROM dbo.Customers WHERE Name = 'A3Hooli'"));
            Assert.Equal((HttpStatusCode.BadRequest, "Name is required"), Send("/webapi/object/Customer", new { City = "Girona" }));
        }

        [Fact]
        public void Security_RightsOfARole_AreHonouredByTheWebApi()
        {
            var right = new { SecurityType = "object", SecurityKey = "Customer", SecurityItem = "CanView", SecurityItemValue = true, SecurityId = "user" };
            Assert.Equal(HttpStatusCode.Unauthorized, Send("/webapi/object/Customer/1", user: "demo").Status);
            fixture.Post("api/backend/Security/SetSecurity", right);
            Assert.Equal(HttpStatusCode.OK, Send("/webapi/object/Customer/1", user: "demo").Status);
            Assert.Equal("user", fixture.Post("api/backend/Security/getObjectKey", right)[0]["securityid"].ToString());
            Assert.Contains("Only administrators", Send("/api/backend/Security/SetSecurity", right, "demo").Text);
        }

        [Fact]
        public void Processes_ChainedSqlProcess_ClassProcess_InfoAndErrors()
        {
            fixture.Sql(@"INSERT INTO dbo.Processes (ProcessName, TypeId, SQL, NextProcessName, ClassName, MethodName) VALUES
                ('A3Move', 'sql', 'UPDATE dbo.Customers SET City = @City WHERE CustomerId = {{CustomerId}}', 'A3Report', NULL, NULL),
                ('A3Report', 'sql', 'SELECT @LastProcessName::text AS Last, City FROM dbo.Customers WHERE Name = ''A3Proc''', NULL, NULL, NULL),
                ('A3Blank', 'class', NULL, NULL, 'OBRIVIA.Utilities.General.Util', 'IsBlank');
                INSERT INTO dbo.ProcessParams (ProcessName, ParamName, Required) VALUES ('A3Move', 'City', 1)");
            string where = "CustomerId = " + fixture.Sql("INSERT INTO dbo.Customers (Name) VALUES ('A3Proc') RETURNING CustomerId");
            var result = Exec(new { ProcessName = "A3Move", ObjectName = "Customer", ObjectWhere = where, ProcessParams = new { City = "Sitges" } })["Data"][0];
            Assert.Equal("A3Move Sitges", $"{result["last"]} {result["city"]}");
            Assert.Contains("City is required", Exec(new { ProcessName = "A3Move", ObjectName = "Customer", ObjectWhere = where })["Message"].ToString());
            Assert.True(Exec(new { ProcessName = "A3Blank", ProcessParams = new { value = " " } })["Data"].GetValue<bool>());
            Assert.Equal("City", fixture.Post("api/backend/Process/getProcessInfoByName", new { ProcessName = "A3Move" })["Params"][0]["paramname"].ToString());
        }

        [Fact]
        public void WebApi_ExecProcessOnARow_LogAndBlackList()
        {
            fixture.Sql(@"INSERT INTO dbo.Processes (ProcessName, SQL) VALUES ('A3Echo', 'SELECT @Text::text AS Echo, ''{{Name}}'' AS Name'), ('A3Name', 'SELECT ''{{Name}}'' AS Name');
                UPDATE dbo.Settings SET SettingValue = 'true' WHERE SettingName = 'WebAPILog_Enabled'");
            var result = Json("/webapi/exec/A3Echo/Customer/1", new { Text = "hi" })["Data"][0];
            Assert.Equal("hi Acme", $"{result["echo"]} {result["name"]}");
            Assert.Contains("\"name\":\"Acme\"", Send("/webapi/exec/A3Name/Customer/1", method: "POST").Text);
            var unknown = Send("/webapi/object/A3None/1");
            fixture.Sql("UPDATE dbo.Settings SET SettingValue = 'false' WHERE SettingName = 'WebAPILog_Enabled'");
            Assert.Equal((HttpStatusCode.BadRequest, "Object A3None not found"), unknown);
            Assert.Equal(1L, fixture.Sql("SELECT count(*) FROM dbo.WebApiLog WHERE Path LIKE '%A3Echo%' AND StatusCode = 200 AND EndTimeStamp IS NOT NULL"));
            Assert.Equal(400, fixture.Sql("SELECT StatusCode FROM dbo.WebApiLog WHERE Path LIKE '%A3None%'"));
            Assert.Equal(HttpStatusCode.OK, Send("/webapi/list/Customers?filter=Name <> 'drop table A3'").Status);
            Assert.Equal(1L, fixture.Sql("SELECT count(*) FROM dbo.Logs WHERE Source = 'Sentinel' AND LogType = 'ESCritical' AND Message LIKE '%drop table A3%'"));
        }

        [Fact]
        public void Storage_KeepsPairsPerUser()
        {
            fixture.Post("api/backend/Storage/Save", new { Properties = new { a3theme = "dark" } });
            Assert.Equal("dark", fixture.Post("api/backend/Storage/Load")["a3theme"].ToString());
            Assert.DoesNotContain("a3theme", Send("/api/backend/Storage/Load", new { }, "demo").Text);
        }

        [Fact]
        public void WebHook_RunsItsProcessWithTheBody_RefusedWithoutAuthorization()
        {
            fixture.Sql(@"INSERT INTO dbo.Processes (ProcessName, SQL) VALUES ('A3Hook', 'SELECT @Order::int AS OrderNum, @Body::text AS Body');
                INSERT INTO dbo.WebHooks VALUES ('a3open', 'Open', 'A3Hook', 0), ('a3closed', 'Closed', 'A3Hook', 1)");
            Assert.Equal(HttpStatusCode.Unauthorized, Send("/webhook/a3closed", new { Order = 7 }, "").Status);
            Assert.Equal(7, Json("/webhook/a3open", new { Order = 7 }, "")["Data"][0]["ordernum"].GetValue<int>());
            Assert.Equal("{\"order\":8}", Json("/webhook/a3closed", new { Order = 8 })["Data"][0]["body"].ToString());
        }

        [Fact]
        public void CronJob_RunsItsProcessOnSchedule()
        {
            string old = "SELECT count(*) FROM dbo.WebApiLog WHERE Path = '/a3/old'";
            fixture.Sql("INSERT INTO dbo.WebApiLog (Path, StartTimeStamp) VALUES ('/a3/old', now() - interval '40 days')");
            for (int i = 0; i < 30 && (long)fixture.Sql(old) > 0; i++) Thread.Sleep(1000);
            Assert.Equal(0L, fixture.Sql(old));
        }
    }
}
