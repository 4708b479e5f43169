using System.Text.Json.Nodes;
using Xunit;

namespace Obrivia.Backend.Tests
{
    [Collection("server")]
    public class PagesNavigationTests
    {
        private const string Admin = "00000000-0000-0000-0000-000000000001";
        private readonly ServerFixture fixture;

        public PagesNavigationTests(ServerFixture fixture) => this.fixture = fixture;

        private JsonNode Api(string action, object body = null) => fixture.Post("api/backend/" + action, body);

        private static bool IsError(JsonNode node) => node?["Message"] != null;

        private static string[] Names(JsonNode list, string key) => list.AsArray().Select(n => n[key].ToString()).ToArray();

        private string[] Nodes(string action, object body = null) => Names(Api("Navigation/" + action, body), "nodeid");

        [Fact]
        public void PagesByNameAndByObjectForTypeAndClone()
        {
            var page = Api("Page/GetPageByName", new { PageName = "CustomerViewPage", ObjectName = "Customer", ObjectWhere = "CustomerId = 1" });
            Assert.Equal("Customer Acme", page["title"].ToString());
            Assert.Equal(new[] { "pgCustomerInfo", "pgCustomerTabs" }, Names(page["Modules"], "modulename"));
            Assert.True(IsError(Api("Page/GetPageByName", new { PageName = "NoSuchPage" })));
            Assert.Equal("CustomersListPage", Api("Page/GetPageByObject", new { StrType = "list", ObjectName = "Customers" })["pagename"].ToString());
            var clone = Api("Page/GetPageByObject", new { StrType = "view", ObjectName = "Customer", ObjectWhere = "CustomerId = 2", IsClone = true });
            Assert.Equal("CustomerEditPage", clone["pagename"].ToString());
            Assert.Equal("Globex", clone["CloneValues"]["name"].ToString());
            Assert.Null(clone["CloneValues"]["customerid"]);
            var defaults = Api("Page/GetPageObjectDefaults", new { StrType = "edit", ObjectName = "Customer", ObjectWhere = "CustomerId = 2" });
            Assert.Equal("admin@obrivia.local", defaults["Email"].ToString());
        }

        [Fact]
        public void ModuleManagerAndTabModules()
        {
            var offered = Names(Api("Page/GetModuleManagerModules", new { PageName = "CustomerViewPage" }), "modulename");
            Assert.Contains("pgCustomerNotes", offered);
            Assert.DoesNotContain("pgCustomerInfo", offered);
            var tabs = Api("Page/GetPageTabModules", new { ObjectName = "Customer", ObjectWhere = "CustomerId = 1", ModuleName = "pgCustomerTabs" });
            Assert.Equal(new[] { "pgCustomerNotes", "pgCustomerInfo" }, Names(tabs, "modulename"));
            Assert.Equal("Notes of Acme", tabs[0]["title"].ToString());
        }

        [Fact]
        public void SavePageConfigStoresLayoutAndPositions()
        {
            fixture.Sql("INSERT INTO dbo.Pages VALUES ('t4Page', 'Customer', 'x', 'T')");
            var page = Api("Page/SavePageConfig", new { PageName = "t4Page", LayoutName = "three-columns",
                Modules = new[] { new { ModuleName = "pgCustomerNotes", Position = "right", OrderNum = 2 } } });
            Assert.Equal("three-columns", page["layoutname"].ToString());
            Assert.Equal("right", page["Modules"][0]["position"].ToString());
        }

        [Fact]
        public void HelpAndExternalAuthOfTheUser()
        {
            Assert.Equal("Clientes", Api("Page/GetHelpById", new { HelpId = "customers", UserLang = "es-ES" })["title"].ToString());
            Assert.Equal("Customers", Api("Page/GetHelpById", new { HelpId = "customers", UserLang = "fr-FR" })["title"].ToString());
            Assert.Equal("admin", Api("Page/GetExternalAuth", new { AppName = "Grafana" })["loginname"].ToString());
            fixture.Sql($"INSERT INTO dbo.ExternalApps VALUES ('Grafana', '{Admin}', 'http://a', 'mine', 'p')");
            Assert.Equal("mine", Api("Page/GetExternalAuth", new { AppName = "Grafana" })["loginname"].ToString());
        }

        [Fact]
        public void ModuleViewersAddAndRemoveTheUser()
        {
            var body = new { ModuleName = "pgCustomerInfo", ObjectName = "Customer", ObjectWhere = "CustomerId = 3", RemoveElement = false };
            Assert.Equal(new[] { "admin" }, Names(Api("Page/IsObserverModule", body), "username"));
            Assert.Equal(new[] { "admin", "demo" }, Names(Api("Sys/IsObserverModule", new { UserId = "00000000-0000-0000-0000-000000000002", body.ModuleName, body.ObjectName, body.ObjectWhere }), "username"));
            Assert.Equal(new[] { "demo" }, Names(Api("Page/IsObserverModule", body with { RemoveElement = true }), "username"));
        }

        [Fact]
        public void NavigationNodes()
        {
            Assert.Contains("home", Nodes("GetMainNodes"));
            var sales = Api("Navigation/GetNavNodes").AsArray().First(n => n["nodeid"].ToString() == "sales");
            Assert.Equal(3, sales["Children"][0]["Children"].AsArray().Count);
            Assert.Contains("customer-1", Nodes("GetNodesById", new { ParentId = "customers" }));
            Assert.Empty(Api("Navigation/GetNodesById", new { ParentId = "customers", HideAutoSQLNodes = true }).AsArray());
            Assert.True(IsError(Api("Navigation/GetNodesById", new { ParentId = "nonode" })));
            Assert.Equal(4, Api("Navigation/GetAreaNode", new { ParentId = "sales" })["Children"].AsArray().Count);
            Assert.Equal(new[] { "order", "invoice" }, Nodes("GetProcessesNodes", new { AreaId = "sales", Source = "invoice", Target = "order" }));
        }

        [Fact]
        public void NodesAreRefreshedRelocatedAndDeleted()
        {
            Api("Navigation/GetMainNodes");
            fixture.Sql("INSERT INTO dbo.NavigationNodes (NodeId, ParentNodeId, Title, OrderNum) VALUES ('t4a', NULL, 'A', 10), ('t4b', NULL, 'B', 11), ('t4c', 't4b', 'C', 0)");
            Assert.DoesNotContain("t4a", Nodes("GetMainNodes"));
            Api("Navigation/RefreshNodes");
            Assert.Contains("t4a", Nodes("GetMainNodes"));
            Api("Navigation/RelocateNode", new { Id = "t4a", ParentId = "t4b", Order = 0 });
            Assert.Equal(new[] { "t4a", "t4c" }, Nodes("GetNodesById", new { ParentId = "t4b" }));
            Assert.True(IsError(Api("Navigation/RelocateNode", new { Id = "t4b", ParentId = "t4a", Order = 1 })));
            Api("Navigation/DeleteNode", new { NodeId = "t4b" });
            Assert.Equal(0L, fixture.Sql("SELECT COUNT(*) FROM dbo.NavigationNodes WHERE NodeId LIKE 't4%'"));
        }

        [Fact]
        public void MenusAreAddedRelocatedListedAndDeleted()
        {
            int Add() => Api("MenuManager/AddNew", new { AppName = "t4App" })["menuid"].GetValue<int>();
            int first = Add(), second = Add();
            Api("MenuManager/RelocateMenu", new { Id = second, Order = 1, ParentId = first });
            Assert.True(IsError(Api("MenuManager/RelocateMenu", new { Id = first, Order = 1, ParentId = second })));
            Assert.Equal(second, Api("MenuManager/GetAppMenus", new { AppName = "t4App" }).AsArray().Single()["Children"][0]["menuid"].GetValue<int>());
            Api("MenuManager/DeleteMenu", new { MenuId = first });
            Assert.Empty(Api("MenuManager/GetAppMenus", new { AppName = "t4App" }).AsArray());
        }

        [Fact]
        public void NoticesOfTheCurrentUserAndTheirBadge()
        {
            long badge = Api("Notify/GetBadgeValue").GetValue<long>();
            int mine = Convert.ToInt32(fixture.Sql($"INSERT INTO dbo.Notices (UserId, Title) VALUES ('{Admin}', 't4 notice') RETURNING NoticeId"));
            Assert.Equal(badge + 1, Api("Notify/GetBadgeValue").GetValue<long>());
            Assert.Equal("t4 notice", Api("Notify/GetNotice", new { NoticeId = mine })["title"].ToString());
            Assert.True(IsError(Api("Notify/GetNotice", new { NoticeId = 2 })));
            Assert.Equal(badge, Api("Notify/SetNoticeIsRead", new { NoticeId = mine }).GetValue<long>());
        }
    }
}
