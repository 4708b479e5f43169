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
            fixture.Sql("INSERT INTO dbo.ObjectViews VALUES ('Customers', 'TestCities', 'Cities', 'SELECT Name, City FROM dbo.Customers')");
            var list = Json("/webapi/list/Customer?IsDefined=true&orderBy=Name&pagesize=1&page=1&filter=Name IN ('Acme', 'Globex')")["Rows"].AsArray();
            Assert.Equal("Globex", list.Single()["name"].ToString());
            Assert.Null(list[0]["createddate"]);
            Assert.Equal(4, Json("/webapi/schema/Customer")["Properties"].AsArray().Count);
            Assert.Equal("city", Json("/webapi/schema/Customers/TestCities")["Columns"][1]["Name"].ToString());
            Assert.Equal("Valencia", Json("/webapi/list/Customers/TestCities?filter=Name IN ('Initech', 'Acme (Spain)')")[0]["city"].ToString());
            Assert.Single(Json("/webapi/list/Customers/TestCities?pagesize=1").AsArray());
            Assert.Equal((HttpStatusCode.BadRequest, "Invalid condition CustomerId IN (SELECT 1)"), Send("/webapi/list/Customers?filter=CustomerId IN (SELECT 1)"));
            Assert.Equal("admin", Json("/webapi/context")["UserName"].ToString());
        }

        [Fact]
        public void WebApi_EntityByIdAndByFilter_RequiredField()
        {
            string id = Json("/webapi/object/Customer", new { Name = "TestHooli", City = "Girona" })["customerid"].ToString();
            Assert.Equal("Girona", Json($"/webapi/object/Customer/{id}")["city"].ToString());
            string byName = "/webapi/object/Customer?filter=Name='TestHooli'";
            Send(byName, new { City = "Lleida" }, method: "PUT");
            Assert.Equal("Lleida", Json(byName)["city"].ToString());
            Send($"/webapi/object/Customer/{id}", method: "DELETE");
            Assert.Equal(0L, fixture.Sql("SELECT count(*) FROM dbo.Customers WHERE Name = 'TestHooli'"));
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
                ('TestMove', 'sql', 'UPDATE dbo.Customers SET City = @City WHERE CustomerId = {{CustomerId}}', 'TestReport', NULL, NULL),
                ('TestReport', 'sql', 'SELECT @LastProcessName::text AS Last, City FROM dbo.Customers WHERE Name = ''TestProc''', NULL, NULL, NULL),
                ('TestBlank', 'class', NULL, NULL, 'OBRIVIA.Utilities.General.Util', 'IsBlank');
                INSERT INTO dbo.ProcessParams (ProcessName, ParamName, Required) VALUES ('TestMove', 'City', 1)");
            string where = "CustomerId = " + fixture.Sql("INSERT INTO dbo.Customers (Name) VALUES ('TestProc') RETURNING CustomerId");
            var result = Exec(new { ProcessName = "TestMove", ObjectName = "Customer", ObjectWhere = where, ProcessParams = new { City = "Sitges" } })["Data"][0];
            Assert.Equal("TestMove Sitges", $"{result["last"]} {result["city"]}");
            Assert.Contains("City is required", Exec(new { ProcessName = "TestMove", ObjectName = "Customer", ObjectWhere = where })["Message"].ToString());
            Assert.True(Exec(new { ProcessName = "TestBlank", ProcessParams = new { value = " " } })["Data"].GetValue<bool>());
            Assert.Equal("City", fixture.Post("api/backend/Process/getProcessInfoByName", new { ProcessName = "TestMove" })["Params"][0]["paramname"].ToString());
            fixture.Sql("DELETE FROM dbo.Customers WHERE Name = 'TestProc'");
        }

        [Fact]
        public void WebApi_ExecProcessOnARow_LogAndBlackList()
        {
            fixture.Sql(@"INSERT INTO dbo.Processes (ProcessName, SQL) VALUES ('TestEcho', 'SELECT @Text::text AS Echo, ''{{Name}}'' AS Name'), ('TestName', 'SELECT ''{{Name}}'' AS Name');
                UPDATE dbo.Settings SET SettingValue = 'true' WHERE SettingName = 'WebAPILog_Enabled'");
            var result = Json("/webapi/exec/TestEcho/Customer/1", new { Text = "hi" })["Data"][0];
            Assert.Equal("hi Acme", $"{result["echo"]} {result["name"]}");
            Assert.Contains("\"name\":\"Acme\"", Send("/webapi/exec/TestName/Customer/1", method: "POST").Text);
            var unknown = Send("/webapi/object/TestNone/1");
            fixture.Sql("UPDATE dbo.Settings SET SettingValue = 'false' WHERE SettingName = 'WebAPILog_Enabled'");
            Assert.Equal((HttpStatusCode.BadRequest, "Object TestNone not found"), unknown);
            Assert.Equal(1L, fixture.Sql("SELECT count(*) FROM dbo.WebApiLog WHERE Path LIKE '%TestEcho%' AND StatusCode = 200 AND EndTimeStamp IS NOT NULL"));
            Assert.Equal(400, fixture.Sql("SELECT StatusCode FROM dbo.WebApiLog WHERE Path LIKE '%TestNone%'"));
            Assert.Equal(HttpStatusCode.OK, Send("/webapi/list/Customers?filter=Name <> 'drop table Test'").Status);
            Assert.Equal(1L, fixture.Sql("SELECT count(*) FROM dbo.Logs WHERE Source = 'Sentinel' AND LogType = 'ESCritical' AND Message LIKE '%drop table Test%'"));
        }

        [Fact]
        public void Storage_KeepsPairsPerUser()
        {
            fixture.Post("api/backend/Storage/Save", new { Properties = new { testtheme = "dark" } });
            Assert.Equal("dark", fixture.Post("api/backend/Storage/Load")["testtheme"].ToString());
            Assert.DoesNotContain("testtheme", Send("/api/backend/Storage/Load", new { }, "demo").Text);
        }

        [Fact]
        public void WebHook_RunsItsProcessWithTheBody_RefusedWithoutAuthorization()
        {
            fixture.Sql(@"INSERT INTO dbo.Processes (ProcessName, SQL) VALUES ('TestHook', 'SELECT @Order::int AS OrderNum, @Body::text AS Body');
                INSERT INTO dbo.WebHooks VALUES ('testopen', 'Open', 'TestHook', 0), ('testclosed', 'Closed', 'TestHook', 1)");
            Assert.Equal(HttpStatusCode.Unauthorized, Send("/webhook/testclosed", new { Order = 7 }, "").Status);
            Assert.Equal(7, Json("/webhook/testopen", new { Order = 7 }, "")["Data"][0]["ordernum"].GetValue<int>());
            Assert.Equal("{\"order\":8}", Json("/webhook/testclosed", new { Order = 8 })["Data"][0]["body"].ToString());
        }

        [Fact]
        public void CronJob_RunsItsProcessOnSchedule()
        {
            string old = "SELECT count(*) FROM dbo.WebApiLog WHERE Path = '/test/old'";
            fixture.Sql("INSERT INTO dbo.WebApiLog (Path, StartTimeStamp) VALUES ('/test/old', now() - interval '40 days')");
            for (int i = 0; i < 30 && (long)fixture.Sql(old) > 0; i++) Thread.Sleep(1000);
            Assert.Equal(0L, fixture.Sql(old));
        }
    }
}
