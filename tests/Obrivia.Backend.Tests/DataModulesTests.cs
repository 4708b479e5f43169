using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Obrivia.Backend.Tests
{
    [Collection("server")]
    public class DataModulesTests
    {
        private readonly ServerFixture fixture;

        public DataModulesTests(ServerFixture fixture) => this.fixture = fixture;

        private JsonNode Post(string action, object body) => fixture.Post("api/backend/" + action, body);

        [Fact]
        public void HtmlRendersTheCurrentRowOrTheDefaults()
        {
            Assert.Equal("<h3>Acme</h3><p>Barcelona</p>", Post("Html/GetHTML", new { ObjectName = "Customer", ObjectWhere = "CustomerId = 1", ModuleName = "CustomerCard" })["Html"].ToString());
            Assert.Equal("<h3>New</h3><p></p>", Post("Html/GetHTML", new { ObjectName = "Customer", ModuleName = "CustomerCard", Defaults = new { Name = "New" } })["Html"].ToString());
            Assert.Equal("Module Nope not found", Post("Html/GetHTML", new { ModuleName = "Nope" })["Message"].ToString());
        }

        [Fact]
        public void ChartAnswersLabelsSeriesAndSettings()
        {
            var chart = Post("Chart/GetHTML", new { ModuleName = "CustomersByCity" });
            Assert.Equal("""["Barcelona","Madrid","Valencia"]""", chart["Labels"].ToJsonString());
            Assert.Equal("""[{"Name":"Customers","Data":[1,1,1]}]""", chart["Series"].ToJsonString());
            Assert.Equal("Bars", chart["Settings"]["ChartSettingName"].ToString());
            Assert.Equal("""["Madrid"]""", Post("Chart/GetHTML", new { ModuleName = "CustomersByCity", AdditionalWhere = "City = 'Madrid'" })["Labels"].ToJsonString());
            Assert.Equal("bar", Post("Chart/GetSettings", new { ChartSettingName = "Bars" })["type"].ToString());
            Assert.Equal("Chart setting Nope not found", Post("Chart/GetSettings", new { ChartSettingName = "Nope" })["Message"].ToString());
        }

        [Fact]
        public void FunnelSparkLineEasyLineAndEasyPieAnswerTheirShapes()
        {
            Assert.Equal("""{"Label":"call","Value":1}""", Post("Funnel/GetHTML", new { ModuleName = "NotesFunnel" })["Stages"][0].ToJsonString());
            Assert.Equal("[1,1,1]", Post("SparkLine/GetHTML", new { ModuleName = "NotesSparkLine" })["Values"].ToJsonString());
            Assert.Equal("""{"Label":"2026-02","Value":1}""", Post("EasyLine/GetHTML", new { ModuleName = "NotesEasyLine" })["Points"][1].ToJsonString());
            var pie = Post("EasyPie/GetHTML", new { ModuleName = "CustomersWithEmail" });
            Assert.Equal(("2 of 3", 2m, 66.67m), (pie["Html"].ToString(), (decimal)pie["Value"], (decimal)pie["Percentage"]));
        }

        [Fact]
        public void MapAnswersMarkers()
        {
            var marker = Post("Map/GetHTML", new { ModuleName = "CustomersMap" })["Markers"][0];
            Assert.Equal((41.3874m, 2.1686m, "Acme", "<b>Acme</b> Barcelona"), ((decimal)marker["Latitude"], (decimal)marker["Longitude"], marker["Title"].ToString(), marker["Html"].ToString()));
        }

        [Fact]
        public void RssRendersAFeedAndTheNewestRelease()
        {
            var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            using var feed = new HttpListener();
            feed.Prefixes.Add(url);
            feed.Start();
            _ = Task.Run(() =>
            {
                byte[] body = Encoding.UTF8.GetBytes("<rss><channel><item><title>1.1</title><link>r1</link><pubDate>Mon, 01 Jun 2026 10:00:00 GMT</pubDate></item>"
                    + "<item><title>1.2</title><link>r2</link><pubDate>Tue, 01 Dec 2026 10:00:00 GMT</pubDate></item></channel></rss>");
                while (feed.IsListening)
                {
                    var context = feed.GetContext();
                    context.Response.OutputStream.Write(body);
                    context.Response.Close();
                }
            });
            fixture.Sql($"INSERT INTO dbo.Modules VALUES ('TestNews', 'rss', NULL, 'News', NULL, '<a href=\"{{{{link}}}}\">{{{{title}}}}</a>', '{{\"Url\":\"{url}news.xml\"}}'); UPDATE dbo.Settings SET SettingValue = '{url}' WHERE SettingName = 'ReleaseFeedUrl'");
            Assert.Equal("<a href=\"r1\">1.1</a><a href=\"r2\">1.2</a>", Post("Rss/GetHTML", new { ModuleName = "TestNews" })["Html"].ToString());
            Assert.Equal("1.2", Post("Rss/GetVersionInfo", new { })["title"].ToString());
            Assert.StartsWith("The feed http://127.0.0.1:8090/news.xml could not be read", Post("Rss/GetHTML", new { ModuleName = "ProductNews" })["Message"].ToString());
        }

        [Fact]
        public void SQLFeedRendersRowsFilledFromTheCurrentRowAndTheUser()
        {
            Assert.Equal("<li>Globex (Madrid)</li><li>Initech (Valencia)</li>", Post("SQLFeed/GetHTML", new { ObjectName = "Customers", ObjectWhere = "CustomerId = 1", ModuleName = "CustomerList" })["Html"].ToString());
            fixture.Sql("INSERT INTO dbo.Modules VALUES ('TestEmptyFeed', 'sqlfeed', NULL, 'Mine', 'SELECT Name FROM dbo.Customers WHERE Name = ''{{UserName}}''', '{{Name}}', NULL)");
            var empty = Post("SQLFeed/GetHTML", new { ModuleName = "TestEmptyFeed" });
            Assert.Equal(("", "[]"), (empty["Html"].ToString(), empty["Rows"].ToJsonString()));
        }

        [Fact]
        public void TimelineAnswersDatedItemsOfASearchAndItsKinds()
        {
            JsonArray Items(string searchId = null, object filterValues = null) => Post("Timeline/GetTimeline", new { ObjectName = "Customer", ObjectWhere = "CustomerId = 1", ModuleName = "CustomerTimeline", SearchId = searchId, FilterValues = filterValues })["Items"].AsArray();
            var items = Items();
            Assert.Equal(("2026-02-01T00:00:00", "mail", "Offer sent", 2), (items[0]["Date"].ToString(), items[0]["ItemType"].ToString(), items[0]["Html"].ToString(), items.Count));
            Assert.Equal("First call", Items(filterValues: new { ItemType = "call" }).Single()["Html"].ToString());
            string searchId = fixture.Sql("INSERT INTO dbo.SavedFilters (ObjectName, FilterName, FilterSQL) VALUES ('Customer', 'Mails', 'ItemType = ''mail''') RETURNING FilterId").ToString();
            Assert.Equal("Offer sent", Items(searchId).Single()["Html"].ToString());
            Assert.Equal("note call mail", string.Join(" ", Post("Timeline/GetItems", null).AsArray().Select(i => i["itemtype"])));
        }

        [Fact]
        public void OrgChartAnswersNodes()
        {
            fixture.Sql("INSERT INTO dbo.Modules VALUES ('TestOrg', 'orgchart', NULL, 'Org', 'SELECT * FROM (VALUES (1, NULL, ''Board''), (2, 1, ''{{UserName}}'')) AS t(Id, ParentId, Title)', '{{Title}}.', NULL)");
            Assert.Equal("""[{"Id":1,"ParentId":null,"Title":"Board","Html":"Board."},{"Id":2,"ParentId":1,"Title":"admin","Html":"admin."}]""",
                Post("OrgChart/GetNodes", new { ModuleName = "TestOrg" })["Nodes"].ToJsonString());
        }

        [Fact]
        public void NetworkAnswersAnObjectAndItsRelatedRows()
        {
            var network = Post("Network/GetData", new { ObjectName = "Customer", ObjectWhere = "CustomerId = 1", ModuleName = "CustomerNetwork", Details = true });
            Assert.Equal("Acme First call Offer sent", string.Join(" ", network["Nodes"].AsArray().Select(n => n["Label"])));
            Assert.Equal(("""{"From":1,"To":3,"Label":"Notes"}""", 3, "Barcelona"), (network["Links"][1].ToJsonString(), (int)network["MaxId"], network["Nodes"][0]["Details"]["city"].ToString()));
            var more = Post("Network/GetData", new { ObjectName = "Customer", ObjectWhere = "CustomerId = 1", ModuleName = "CustomerNetwork", ParentId = 7, MaxId = 10, ParentObjectName = "Customer", ParentObjectWhere = "CustomerId = 2" });
            Assert.Equal("""{"Nodes":[{"Id":11,"Label":"Visit planned","ObjectName":"CustomerNote","ObjectWhere":"NoteId = \u00273\u0027","Details":null}],"Links":[{"From":7,"To":11,"Label":"Notes"}],"MaxId":11}""", more.ToJsonString());
            Assert.Equal("Object Nope not found", Post("Network/GetData", new { ObjectName = "Nope", ObjectWhere = "1 = 1", ModuleName = "CustomerNetwork" })["Message"].ToString());
        }

        [Fact]
        public void ObjectsRelationsAnswerCountsInTheModeAsked()
        {
            var body = new { ObjectName = "Customer", ObjectWhere = "CustomerId = 1", ModuleName = "CustomerRelations" };
            var relations = Post("ObjectsRelations/GetHTML", body);
            Assert.Equal(("<a>Notes (2)</a>", "CustomerId = '1'"), (relations["Html"].ToString(), relations["Relations"][0]["ObjectWhere"].ToString()));
            Assert.Equal("<li>Notes: 0</li>", Post("ObjectsRelations/GetHTML", new { body.ObjectName, ObjectWhere = "CustomerId = 3", body.ModuleName, Mode = "list" })["Html"].ToString());
        }
    }
}
