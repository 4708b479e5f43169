using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Obrivia.Backend.Tests
{
    [Collection("server")]
    public class SysTests(ServerFixture fixture)
    {
        private JsonNode Post(string action, object body = null) => fixture.Post("api/backend/Sys/" + action, body);

        private JsonNode Get(string action) => JsonNode.Parse(fixture.Client.GetStringAsync("api/backend/Sys/" + action).Result);

        [Fact]
        public void MakesObjectsAndAnswersTheSchemaAndRelations()
        {
            fixture.Sql("CREATE TABLE dbo.TestThings (ThingId serial PRIMARY KEY, Label text)");
            Assert.Equal("thingid", Post("createObject", new { StoredParams = new { ObjectName = "TestThing", TableName = "dbo.TestThings", ConnStringId = (string)null } })["keyfields"].ToString());
            Assert.Equal(2L, fixture.Sql("SELECT count(*) FROM dbo.ObjectProperties WHERE ObjectName = 'TestThing'"));
            Assert.Equal("Things", Post("updateObject", new { StoredParams = new { ObjectName = "TestThing", Descrip = "Things" } })["descrip"].ToString());
            Assert.Contains(Post("getDBSchema").AsArray(), t => t["TableName"].ToString() == "dbo.testthings");
            Assert.Equal("[\"name\",\"city\"]", Post("getSubqueriesColumns", new { subqueries = new { q = "SELECT Name, City FROM dbo.Customers" } })["q"].ToJsonString());
            var related = Post("getRelatedObjetsAndProps", new { ObjectName = "Customer" }).AsArray().Single(r => r["relationname"].ToString() == "CustomerNotes");
            Assert.Equal("CustomerNote Customer", $"{related["objectname"]} {related["parentobjectname"]}");
            Assert.True(Post("AreParents", new { ObjectName1 = "Customer", ObjectName2 = "CustomerNote" }).GetValue<bool>());
            Assert.Equal(4, Get("GetFriendlyObjectInformation?objectName=Customer")["Properties"].AsArray().Count);
        }

        [Fact]
        public void SavesAndValidatesViews()
        {
            string sql = "SELECT Name, City FROM dbo.Customers";
            Post("saveView", new { ObjectName = "Customer", ViewName = "TestCities", SQL = sql });
            Assert.Equal(sql, Post("getView", new { ObjectName = "Customer", ViewName = "TestCities" })["sql"].ToString());
            Assert.Contains("does not run", Post("validateView", new { ObjectName = "Customer", SQL = "SELECT Nope FROM dbo.Customers" })["Message"].ToString());
            Assert.True((bool)Post("testView", new { ObjectName = "Customer", SQL = sql }));
            var demo = fixture.ClientFor("demo", "/api/backend/Sys/");
            Assert.Contains("Only administrators", demo.PostAsJsonAsync("validateView", new { ObjectName = "Customer", SQL = sql }).Result.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.InternalServerError, demo.PostAsJsonAsync("testView", new { ObjectName = "Customer", SQL = sql }).Result.StatusCode);
        }

        [Fact]
        public void SavesGenericAndUserFilters()
        {
            int generic = Post("saveFilter", new { ObjectName = "Customer", FilterName = "Test Madrid", Generic = true, Properties = new { City = "Madrid" } }).GetValue<int>();
            int mine = Post("saveFilter", new { ObjectName = "Customer", FilterName = "Test Mine", Type = "sql", Properties = "City IS NULL" }).GetValue<int>();
            var filters = Post("getFilters", new { ObjectName = "Customer" }).AsArray().ToDictionary(f => f["filterid"].GetValue<int>(), f => $"{f["filtersql"]} {f["generic"]}");
            Assert.Equal("city = 'Madrid' true", filters[generic]);
            Assert.Equal("City IS NULL false", filters[mine]);
        }

        [Fact]
        public void SearchesObjectsWithCountsAndTheUsersSettings()
        {
            Assert.Equal(1, Post("SearchObjects", new { FindString = "acme", EnableCount = true })[0]["Count"].GetValue<int>());
            Post("saveUserSearchSettingsCheck", new { SearchId = "Customers", Checked = false });
            Post("saveUserSearchSettingsOrder", new { OrderedObjects = new[] { "Customers" } });
            var settings = Post("getUserSearchSettings")[0];
            Assert.Equal("0 0", $"{settings["checked"]} {settings["ordernum"]}");
            Assert.Empty(Post("SearchObjects", new { FindString = "acme" }).AsArray());
            Post("saveUserSearchSettingsCheck", new { SearchId = "Customers", Checked = true });
        }

        [Fact]
        public void KeepsSkinVariables()
        {
            Post("setSkinCacheVars", new { SkinId = "test", VarValues = new { testcolor = "#123456" } });
            Assert.Equal(1, Post("saveSkinCacheVars", new { SkinId = "test" }).GetValue<int>());
            Assert.Equal("#123456", fixture.Sql("SELECT VarValue FROM dbo.SkinVars WHERE SkinId = 'test'"));
            Assert.True(Post("resetSkinCacheVars").GetValue<bool>());
        }

        [Fact]
        public void AnswersStateAndAppliesChanges()
        {
            Assert.True(Post("IsConnectionAlive").GetValue<bool>());
            Assert.Equal("Running", Get("ApplicationStatus")["Status"].ToString());
            Post("updateChanges", new { version = "1.0.0.1", changes = new[] { "INSERT INTO dbo.Settings VALUES ('TestSetting', 'x')" } });
            Assert.Equal("1.0.0.1x", fixture.Sql("SELECT dbo.fNet_GetCurrentVersion() || SettingValue FROM dbo.Settings WHERE SettingName = 'TestSetting'"));
            fixture.Sql("UPDATE dbo.Settings SET SettingValue = '1.0.0.0' WHERE SettingName = 'CurrentVersion'");
        }

        [Fact]
        public void AnswersVersionsFromTheFeedAndBesideTheApplication()
        {
            string feed = $"http://127.0.0.1:{ServerFixture.FreePort()}/";
            using var listener = new HttpListener { Prefixes = { feed } };
            listener.Start();
            // One answer serves as the feed's index and as the package's versions.
            byte[] body = Encoding.UTF8.GetBytes($"{{\"resources\":[{{\"@id\":\"{feed}\",\"@type\":\"PackageBaseAddress/3.0.0\"}}],\"versions\":[\"9.1.0\",\"9.2.0-beta\"]}}");
            _ = Task.Run(() =>
            {
                while (true) using (var response = listener.GetContext().Response) response.OutputStream.Write(body);
            });
            fixture.Sql($"UPDATE dbo.Settings SET SettingValue = '{feed}index.json' WHERE SettingName = 'AutoUpdateURL'");
            Assert.Equal("9.1.0", Post("GetVersion?force=true")["NewestVersion"].ToString());
            string kept = Directory.CreateDirectory(Path.Combine(ServerFixture.Root, "9.1.0")).FullName;
            var versions = Get("GetApplicationVersions");
            Directory.Delete(kept);
            Assert.Equal(kept, versions[0]["Path"].ToString());
        }

        [Fact]
        public void HandsUpdateRequestsToTheUpdater()
        {
            string file = Path.Combine(fixture.WorkDir, "updater", "request.json");
            fixture.Sql($"UPDATE dbo.Settings SET SettingValue = '{file}' WHERE SettingName = 'UpdaterRequestPath'");
            JsonNode Request(string action, object body)
            {
                fixture.Post("api/backend/Update/" + action, body);
                return JsonNode.Parse(File.ReadAllText(file));
            }
            var front = new { PhysicalPath = "/srv/front" };
            var update = Request("StartUpdate", new { Version = "2.0.0", AppData = front })["Request"];
            Assert.Equal($"2.0.0 {ServerFixture.Root}/src /srv/front", $"{update["Metadata"]["NewVersion"]} {update["CallingApp"]["PhysicalPath"]} {update["CompanionApp"]["PhysicalPath"]}");
            Assert.Equal("1.5.0", Request("CommitChanges", new { Version = "1.5.0", AppData = front, Action = "Switch" })["Request"]["Version"].ToString());
            var copy = Request("RollbackChanges", new { ProjectName = "Obrivia", FailedAction = "Copy", FailedOperation = "Commit", ErrorCode = 7 });
            Assert.Equal("7 Obrivia", $"{copy["ErrorCode"]} {copy["Request"]["Metadata"]["ProjectName"]}");
            var switched = Request("RollbackChanges", new { ProjectName = "Obrivia", FailedAction = "Switch", FailedOperation = "Copy" })["Request"];
            Assert.Equal("Obrivia", switched["ProjectName"].ToString());
            Assert.Equal("Obrivia", fixture.Post("api/backend/Update/DeleteVersion", new { Version = "1.0.0" }).ToString());
        }
    }
}
