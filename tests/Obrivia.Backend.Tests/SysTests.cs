using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Obrivia.Backend.Tests
{
    [Collection("server")]
    public class SysTests(ServerFixture fixture)
    {
        private JsonNode Post(string action, object body = null) => fixture.Post("api/backend/Sys/" + action, body);

        private JsonNode Get(string action, HttpClient client) => JsonNode.Parse(client.GetStringAsync(fixture.BaseUrl + "/api/backend/Sys/" + action).Result);

        [Fact]
        public void CreatesAndUpdatesObjectsAndReadsTheSchema()
        {
            fixture.Sql("CREATE TABLE dbo.A10Things (ThingId serial PRIMARY KEY, Label varchar(50) NOT NULL, Qty integer)");
            var created = Post("createObject", new { StoredParams = new { ObjectName = "A10Thing", TableName = "dbo.A10Things" } });
            Assert.Equal("ThingId", created["keyfields"].ToString(), ignoreCase: true);
            Assert.Equal(3L, fixture.Sql("SELECT count(*) FROM dbo.ObjectProperties WHERE ObjectName = 'A10Thing' AND (PropertyName <> 'label' OR Required = 1)"));
            Assert.Equal("Things", Post("updateObject", new { StoredParams = new { ObjectName = "A10Thing", Descrip = "Things" } })["descrip"].ToString());
            var schema = Post("getDBSchema").AsArray().First(t => t["TableName"].ToString() == "dbo.a10things");
            Assert.Equal(3, schema["Columns"].AsArray().Count);
            var columns = Post("getSubqueriesColumns", new { subqueries = new { q = "SELECT Name, City FROM dbo.Customers" } });
            Assert.Equal("[\"name\",\"city\"]", columns["q"].ToJsonString());
        }

        [Fact]
        public void AnswersRelatedObjects()
        {
            var related = Post("getRelatedObjetsAndProps", new { ObjectName = "Customer" }).AsArray().Single(r => r["relationname"].ToString() == "CustomerNotes");
            Assert.Equal("CustomerNote child", $"{related["objectname"]} {related["relation"]}");
            Assert.True(Post("AreParents", new { ObjectName1 = "Customer", ObjectName2 = "CustomerNote" }).GetValue<bool>());
            Assert.False(Post("AreParents", new { ObjectName1 = "CustomerNote", ObjectName2 = "Customer" }).GetValue<bool>());
            var info = Get("GetFriendlyObjectInformation?objectName=Customer", new HttpClient());
            Assert.Equal(4, info["Properties"].AsArray().Count);
        }

        [Fact]
        public void SavesAndValidatesViews()
        {
            Assert.True(Post("saveView", new { ObjectName = "Customer", ViewName = "A10Cities", Properties = new[] { "Name", "City" } }).GetValue<bool>());
            Assert.Equal("SELECT Name, City FROM dbo.Customers", Post("getView", new { ObjectName = "Customer", ViewName = "A10Cities" })["sql"].ToString());
            Assert.Contains("does not run", Post("validateView", new { ObjectName = "Customer", SQL = "SELECT Nope FROM dbo.Customers" })["Message"].ToString());
        }

        [Fact]
        public void SavesGenericAndUserFilters()
        {
            int generic = Post("saveFilter", new { ObjectName = "Customer", FilterName = "A10 Madrid", Generic = true, Properties = new Dictionary<string, string> { ["City"] = "Madrid" } }).GetValue<int>();
            int mine = Post("saveFilter", new { ObjectName = "Customer", FilterName = "A10 Mine", Type = "sql", Properties = "City IS NULL" }).GetValue<int>();
            var filters = Post("getFilters", new { ObjectName = "Customer" }).AsArray();
            Assert.Equal("City = 'Madrid'", filters.Single(f => f["filterid"].GetValue<int>() == generic)["filtersql"].ToString());
            Assert.Equal("City IS NULL", filters.Single(f => f["filterid"].GetValue<int>() == mine)["filtersql"].ToString());
            Assert.Equal("00000000-0000-0000-0000-000000000001", fixture.Sql($"SELECT UserId FROM dbo.SavedFilters WHERE FilterId = {mine}"));
        }

        [Fact]
        public void SearchesObjectsWithCountsAndTheUsersSettings()
        {
            var found = Post("SearchObjects", new { FindString = "acme", EnableCount = true }).AsArray().Single();
            Assert.Equal(1, found["Count"].GetValue<int>());
            Assert.Null(Post("SearchObjects", new { FindString = "acme" })[0]["Count"]);
            Post("saveUserSearchSettingsCheck", new { SearchId = "Customers", Checked = false });
            Post("saveUserSearchSettingsOrder", new { OrderedObjects = new[] { "Customers" } });
            Assert.Equal(0, Post("getUserSearchSettings")[0]["checked"].GetValue<int>());
            Assert.Empty(Post("SearchObjects", new { FindString = "acme" }).AsArray());
            Post("saveUserSearchSettingsCheck", new { SearchId = "Customers", Checked = true });
        }

        [Fact]
        public void KeepsSkinVariables()
        {
            Post("setSkinCacheVars", new { SkinId = "a10", VarValues = new Dictionary<string, string> { ["--a10-color"] = "#123456" } });
            Assert.Equal(1, Post("saveSkinCacheVars", new { SkinId = "a10" }).GetValue<int>());
            Assert.Equal("#123456", fixture.Sql("SELECT VarValue FROM dbo.SkinVars WHERE SkinId = 'a10'"));
            Assert.True(Post("resetSkinCacheVars").GetValue<bool>());
        }

        [Fact]
        public void AnswersStateAndAppliesChanges()
        {
            Assert.True(Post("IsConnectionAlive").GetValue<bool>());
            Assert.Equal("Running", Get("ApplicationStatus", new HttpClient())["Status"].ToString());
            Post("updateChanges", new { version = "1.0.0.1", changes = new[] { "INSERT INTO dbo.Settings VALUES ('A10Setting', 'x')" } });
            Assert.Equal("x 1.0.0.1", fixture.Sql("SELECT string_agg(SettingValue, ' ' ORDER BY SettingName) FROM dbo.Settings WHERE SettingName IN ('A10Setting', 'CurrentVersion')"));
            fixture.Sql("UPDATE dbo.Settings SET SettingValue = '1.0.0.0' WHERE SettingName = 'CurrentVersion'");
        }

        [Fact]
        public void AnswersVersionsFromTheFeedAndBesideTheApplication()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string feed = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(feed);
            listener.Start();
            // One answer serves as the feed's index and as the package's versions.
            byte[] body = Encoding.UTF8.GetBytes($"{{\"resources\":[{{\"@id\":\"{feed}\",\"@type\":\"PackageBaseAddress/3.0.0\"}}],\"versions\":[\"1.0.0\",\"9.1.0\",\"9.2.0-beta\"]}}");
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    context.Response.OutputStream.Write(body);
                    context.Response.Close();
                }
            });
            fixture.Sql($"UPDATE dbo.Settings SET SettingValue = '{feed}index.json' WHERE SettingName = 'AutoUpdateURL'");
            Assert.Equal("9.1.0", Post("GetVersion?force=true")["NewestVersion"].ToString());
            string kept = Path.Combine(ServerFixture.Root, "9.1.0");
            Directory.CreateDirectory(kept);
            try
            {
                var versions = Get("GetApplicationVersions", fixture.Client).AsArray();
                Assert.Equal(kept, versions.Single()["Path"].ToString());
            }
            finally
            {
                Directory.Delete(kept);
            }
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
            var update = Request("StartUpdate", new { Version = "2.0.0", AppData = front, Callback = "cb" });
            Assert.Equal("2.0.0", update["Request"]["Metadata"]["NewVersion"].ToString());
            Assert.Equal(Path.Combine(ServerFixture.Root, "src"), update["Request"]["CallingApp"]["PhysicalPath"].ToString());
            Assert.Equal("/srv/front", update["Request"]["CompanionApp"]["PhysicalPath"].ToString());
            var commit = Request("CommitChanges", new { Version = "1.5.0", AppData = front, Action = "Switch" });
            Assert.Equal("1.5.0", commit["Request"]["Version"].ToString());
            var copy = Request("RollbackChanges", new { ProjectName = "Obrivia", FailedAction = "Copy", FailedOperation = "Commit", ErrorCode = 7 });
            Assert.Equal(7, copy["ErrorCode"].GetValue<int>());
            Assert.Equal("Obrivia", copy["Request"]["Metadata"]["ProjectName"].ToString());
            var switched = Request("RollbackChanges", new { ProjectName = "Obrivia", FailedAction = "Switch", FailedOperation = "Copy" });
            Assert.Equal("Obrivia", switched["Request"]["ProjectName"].ToString());
            Assert.Null(switched["Request"]["Metadata"]);
            Assert.Equal("Obrivia", fixture.Post("api/backend/Update/DeleteVersion", new { Version = "1.0.0" }).ToString());
        }
    }
}
