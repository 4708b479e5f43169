using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Text;
using Xunit;

namespace Obrivia.Backend.Tests
{
    [Collection("server")]
    public class CoreTests
    {
        private readonly ServerFixture fixture;

        public CoreTests(ServerFixture fixture) => this.fixture = fixture;

        [Fact]
        public void StartsWritesItsConfigurationAndServesSwaggerAndScalar()
        {
            Assert.True(File.Exists(Path.Combine(fixture.WorkDir, "conf/appsettings.json")));
            Assert.Contains("Obrivia Backend Controllers", fixture.Client.GetStringAsync("/swagger/v1/swagger.json").Result);
            Assert.Contains("/openapi/v1.json`", fixture.Client.GetStringAsync("/scalar").Result);
            Assert.Contains("/webapi/object/{ObjectName}", fixture.Client.GetStringAsync("/openapi/v1.json").Result);
        }

        [Fact]
        public void SignsInRefreshesAndRefusesWrongPasswordAndOldRefreshToken()
        {
            var token = fixture.SignIn("admin");
            Assert.Equal(3600, (int)token["expires_in"]);
            var renewed = Refresh(token["refresh_token"].ToString());
            Assert.Equal(HttpStatusCode.OK, renewed.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Refresh(token["refresh_token"].ToString()).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Status(token["access_token"].ToString()));
            Assert.Equal(401, (int)fixture.SignIn("admin", "wrong")["status"]);
            string expired = fixture.SignIn("admin")["refresh_token"].ToString();
            fixture.Sql($"UPDATE dbo.ApiTokens SET Expires = now() at time zone 'utc' - interval '1 minute' WHERE RefreshToken = '{expired}'");
            Assert.Equal(HttpStatusCode.Unauthorized, Refresh(expired).StatusCode);
        }

        [Fact]
        public void LocksOutAUserAfterFiveWrongPasswords()
        {
            try
            {
                for (int i = 0; i < 5; i++) fixture.SignIn("demo", "wrong");
                Assert.Equal(401, (int)fixture.SignIn("demo")["status"]);
            }
            finally
            {
                fixture.Sql("UPDATE dbo.AspNetUsers SET LockoutEnd = NULL, AccessFailedCount = 0 WHERE UserName = 'demo'");
            }
        }

        [Fact]
        public void BearerTokenOpensBackendActionsAndNoneOrUnknownIsRefused()
        {
            Assert.Equal(HttpStatusCode.OK, Status(fixture.SignIn("demo")["access_token"].ToString()));
            Assert.Equal(HttpStatusCode.Unauthorized, Status(null));
            Assert.Equal(HttpStatusCode.Unauthorized, Status("eyJhbGciOiJIUzI1NiJ9.e30.x"));
        }

        [Fact]
        public void TokenIsForbiddenWhileWebApiIsDisabledOrToAnotherOrigin()
        {
            fixture.Sql("UPDATE dbo.Settings SET SettingValue = 'false' WHERE SettingName = 'WebAPI_Enabled'");
            try
            {
                Assert.Equal(403, (int)fixture.SignIn("admin")["status"]);
                fixture.Sql("UPDATE dbo.Settings SET SettingValue = CASE SettingName WHEN 'WebAPI_Enabled' THEN 'true' ELSE 'http://app.example' END WHERE SettingName IN ('WebAPI_Enabled', 'WebAPI_Origins')");
                HttpStatusCode From(string origin) => new HttpClient { DefaultRequestHeaders = { { "Origin", origin } } }.GetAsync(fixture.BaseUrl + "/webapi/context").Result.StatusCode;
                Assert.Equal(HttpStatusCode.Forbidden, From("http://other.example"));
                Assert.Equal(HttpStatusCode.Unauthorized, From("http://app.example"));
                Assert.Equal(403, (int)fixture.SignIn("admin")["status"]);
            }
            finally
            {
                fixture.Sql("UPDATE dbo.Settings SET SettingValue = CASE SettingName WHEN 'WebAPI_Enabled' THEN 'true' ELSE '*' END WHERE SettingName IN ('WebAPI_Enabled', 'WebAPI_Origins')");
            }
        }

        [Fact]
        public void MaintenanceStatusFollowsTheFeedsNewestVersion()
        {
            var listener = new HttpListener();
            string feed = $"http://127.0.0.1:{ServerFixture.FreePort()}/";
            listener.Prefixes.Add(feed);
            listener.Start();
            string versions = "[\"0.9.0\",\"1.0.0.0\"]";
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    string body = context.Request.Url.AbsolutePath.EndsWith("/v3/index.json")
                        ? $"{{\"resources\":[{{\"@id\":\"{feed}flat/\",\"@type\":\"PackageBaseAddress/3.0.0\"}}]}}"
                        : $"{{\"versions\":{versions}}}";
                    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
                    context.Response.Close();
                }
            });
            fixture.Sql($"UPDATE dbo.DbConnectionStrings SET NugetUrl = '{feed}v3/index.json' WHERE ConnStringId = 'ConfConnectionString'");
            try
            {
                Assert.False((bool)fixture.Post("api/backend/Maintenance/GetStatus")["Enabled"]);
                versions = "[\"1.0.0.0\",\"1.2.0\",\"2.0.0-beta\"]";
                Assert.True((bool)fixture.Post("api/backend/Maintenance/GetStatus")["Enabled"]);
                fixture.Sql("UPDATE dbo.Settings SET SettingValue = '1.0.0.0-beta' WHERE SettingName = 'CurrentVersion'");
                Assert.True((bool)fixture.Post("api/backend/Maintenance/GetStatus")["Enabled"]);
            }
            finally
            {
                fixture.Sql("UPDATE dbo.Settings SET SettingValue = '1.0.0.0' WHERE SettingName = 'CurrentVersion'");
                fixture.Sql("UPDATE dbo.DbConnectionStrings SET NugetUrl = NULL");
                listener.Stop();
            }
        }

        [Fact]
        public void ReportHostExampleListsReportsWithLayoutsAndInjectedDataSources()
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(ServerFixture.Root, "examples/Reports/bin/Debug/net10.0/Reports.dll"))
            {
                WorkingDirectory = fixture.WorkDir,
                RedirectStandardOutput = true
            };
            start.Environment["ConnectionStrings__ConfConnectionString"] = fixture.ConnectionString;
            var process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Contains("report CustomerList: Customer list, layout 328 bytes", output);
            Assert.Contains("data source objectDataSource1: Microsoft.Extensions.Configuration.ConfigurationRoot", output);
            Assert.DoesNotContain("Invoice", output);
        }

        [Fact]
        public void BlacklistedArgumentIsRefusedAndLogged()
        {
            var response = fixture.Client.PostAsJsonAsync("api/backend/Html/GetHTML", new { ModuleName = "CustomerCard", ObjectName = "Customer", ObjectWhere = "1=1; DROP TABLE dbo.Customers" }).Result;
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Equal(3L, fixture.Sql("SELECT count(*) FROM dbo.Customers WHERE CustomerId <= 3"));
            Assert.Equal(1L, fixture.Sql("SELECT count(*) FROM dbo.Logs WHERE Source = 'Sentinel' AND LogType = 'ESCritical' AND Message LIKE '%DROP TABLE dbo.Customers%'"));
        }

        [Fact]
        public void LocalizedExceptionIsAnsweredTranslatedWithStackTraceOnlyForAdministrators()
        {
            var demo = fixture.ClientFor("demo");
            var body = new { ModuleName = "NoSuchModule", ObjectName = "Customer", ObjectWhere = "CustomerId = 1" };
            fixture.Sql("UPDATE dbo.Settings SET SettingValue = 'false' WHERE SettingName = 'StackTraceEnabled'");
            try
            {
                var error = JsonNode.Parse(demo.PostAsJsonAsync("api/backend/Html/GetHTML", body).Result.Content.ReadAsStringAsync().Result);
                Assert.Equal("Error obteniendo el HTML", error["Title"].ToString());
                Assert.Equal("Module NoSuchModule not found", error["Message"].ToString());
                Assert.Equal("", error["StackTrace"].ToString());
                Assert.NotEqual("", fixture.Post("api/backend/Html/GetHTML", body)["StackTrace"].ToString());
            }
            finally
            {
                fixture.Sql("UPDATE dbo.Settings SET SettingValue = 'true' WHERE SettingName = 'StackTraceEnabled'");
            }
        }

        private HttpStatusCode Status(string token)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, fixture.BaseUrl + "/api/backend/Maintenance/GetStatus");
            if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return new HttpClient().SendAsync(request).Result.StatusCode;
        }

        private HttpResponseMessage Refresh(string refreshToken)
            => new HttpClient().PostAsync(fixture.BaseUrl + "/refresh_token", new FormUrlEncodedContent(new Dictionary<string, string> { ["refresh_token"] = refreshToken })).Result;
    }
}
