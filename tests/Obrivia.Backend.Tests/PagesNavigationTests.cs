using System.Text.Json.Nodes;
using Xunit;

namespace Obrivia.Backend.Tests
{
    /// <summary>Pages, navigation nodes, menus and notices (issue 4).</summary>
    [Collection("server")]
    public class PagesNavigationTests
    {
        private const string Admin = "00000000-0000-0000-0000-000000000001";
        private readonly ServerFixture fixture;

        public PagesNavigationTests(ServerFixture fixture) => this.fixture = fixture;

        private JsonNode Api(string action, object body = null) => fixture.Post("api/backend/" + action, body);

        private static bool IsError(JsonNode node) => node?["Message"] != null;

        private static string[] Names(JsonNode list, string key) => list.AsArray().Select(n => n[key].ToString()).ToArray();

        [Fact]
        public void PageByNameHasFilledTitleAndModulesByPosition()
        {
            var page = Api("Page/GetPageByName", new { PageName = "CustomerViewPage", ObjectName = "Customer", ObjectWhere = "CustomerId = 1" });
            Assert.Equal("Customer Acme", page["title"].ToString());
            Assert.Equal(new[] { "pgCustomerInfo", "pgCustomerTabs" }, Names(page["Modules"], "modulename"));
            Assert.True(IsError(Api("Page/GetPageByName", new { PageName = "NoSuchPage" })));
        }

        [Fact]
        public void PageByObjectForTypeAndClone()
        {
            Assert.Equal("CustomersListPage", Api("Page/GetPageByObject", new { StrType = "list", ObjectName = "Customers" })["pagename"].ToString());
            var clone = Api("Page/GetPageByObject", new { StrType = "view", ObjectName = "Customer", ObjectWhere = "CustomerId = 2", IsClone = true });
            Assert.Equal("CustomerEditPage", clone["pagename"].ToString());
            Assert.Equal("Globex", clone["CloneValues"]["name"].ToString());
            Assert.Null(clone["CloneValues"]["customerid"]);
            Assert.True(IsError(Api("Page/GetPageByObject", new { StrType = "calendar", ObjectName = "Customer" })));
            var defaults = Api("Page/GetPageObjectDefaults", new { StrType = "edit", ObjectName = "Customer", ObjectWhere = "CustomerId = 2" });
            Assert.Equal("Madrid", defaults["City"].ToString());
            Assert.Equal("admin@obrivia.local", defaults["Email"].ToString());
        }

        [Fact]
        public void ModuleManagerOffersModulesNotOnThePageAndTabsListTheirModules()
        {
            var offered = Names(Api("Page/GetModuleManagerModules", new { PageName = "CustomerViewPage" }), "modulename");
            Assert.Contains("pgCustomerNotes", offered);
            Assert.DoesNotContain("pgCustomerInfo", offered);
            var tabs = Api("Page/GetPageTabModules", new { ObjectName = "Customer", ObjectWhere = "CustomerId = 1", ModuleName = "pgCustomerTabs" });
            Assert.Equal(new[] { "pgCustomerNotes", "pgCustomerInfo" }, Names(tabs, "modulename"));
            Assert.Equal("Notes of Acme", tabs[0]["title"].ToString());
            Assert.True(IsError(Api("Page/GetPageTabModules", new { ModuleName = "NoSuchModule" })));
        }

        [Fact]
        public void SavePageConfigStoresLayoutAndPositions()
        {
            fixture.Sql("INSERT INTO dbo.Pages (PageName, ObjectName, TypeId, Title) VALUES ('t4SavePage', 'Customer', 'dashboard', 'Saved')");
            var page = Api("Page/SavePageConfig", new { PageName = "t4SavePage", LayoutName = "three-columns",
                Modules = new[] { new { ModuleName = "pgCustomerNotes", Position = "right", OrderNum = 2 }, new { ModuleName = "pgCustomerInfo", Position = "left", OrderNum = 1 } } });
            Assert.Equal("three-columns", page["layoutname"].ToString());
            Assert.Equal(new[] { "pgCustomerInfo", "pgCustomerNotes" }, Names(page["Modules"], "modulename"));
            Assert.True(IsError(Api("Page/SavePageConfig", new { PageName = "NoSuchPage", LayoutName = "x" })));
        }

        [Fact]
        public void HelpByIdInTheUsersLanguageElseEnglish()
        {
            Assert.Equal("Clientes", Api("Page/GetHelpById", new { HelpId = "customers", UserLang = "es-ES" })["title"].ToString());
            Assert.Equal("Customers", Api("Page/GetHelpById", new { HelpId = "customers", UserLang = "fr-FR" })["title"].ToString());
            Assert.True(IsError(Api("Page/GetHelpById", new { HelpId = "nohelp", UserLang = "en-US" })));
        }

        [Fact]
        public void ExternalAuthIsTheUsersRowElseEveryones()
        {
            Assert.Equal("admin", Api("Page/GetExternalAuth", new { AppName = "Grafana" })["loginname"].ToString());
            fixture.Sql($"INSERT INTO dbo.ExternalApps VALUES ('Grafana', '{Admin}', 'http://a', 'mine', 'p')");
            Assert.Equal("mine", Api("Page/GetExternalAuth", new { AppName = "Grafana" })["loginname"].ToString());
            Assert.True(IsError(Api("Page/GetExternalAuth", new { AppName = "NoSuchApp" })));
        }

        [Fact]
        public void ModuleViewersAddAndRemoveTheUser()
        {
            var body = new { ModuleName = "pgCustomerInfo", ObjectName = "Customer", ObjectWhere = "CustomerId = 3", RemoveElement = false };
            Assert.Equal(new[] { "admin" }, Names(Api("Page/IsObserverModule", body), "username"));
            var demo = Api("Sys/IsObserverModule", new { UserId = "00000000-0000-0000-0000-000000000002", body.ModuleName, body.ObjectName, body.ObjectWhere });
            Assert.Equal(new[] { "admin", "demo" }, Names(demo, "username"));
            Assert.Equal(new[] { "demo" }, Names(Api("Page/IsObserverModule", body with { RemoveElement = true }), "username"));
            Assert.True(IsError(Api("Page/IsObserverModule", new { ModuleName = "NoSuchModule" })));
        }

        [Fact]
        public void NavigationMainNodesTreeAndChildren()
        {
            var main = Names(Api("Navigation/GetMainNodes"), "nodeid");
            Assert.Contains("home", main);
            Assert.DoesNotContain("customers", main);
            var sales = Api("Navigation/GetNavNodes").AsArray().First(n => n["nodeid"].ToString() == "sales");
            Assert.Equal(3, sales["Children"][0]["Children"].AsArray().Count);
            Assert.Contains("customer-1", Names(Api("Navigation/GetNodesById", new { ParentId = "customers" }), "nodeid"));
            Assert.Empty(Api("Navigation/GetNodesById", new { ParentId = "customers", HideAutoSQLNodes = true }).AsArray());
            Assert.True(IsError(Api("Navigation/GetNodesById", new { ParentId = "nonode" })));
        }

        [Fact]
        public void AreaNodeAndItsProcessesBetweenSourceAndTarget()
        {
            Assert.Equal(4, Api("Navigation/GetAreaNode", new { ParentId = "sales" })["Children"].AsArray().Count);
            Assert.True(IsError(Api("Navigation/GetAreaNode", new { ParentId = "home" })));
            Assert.Equal(new[] { "order", "invoice" }, Names(Api("Navigation/GetProcessesNodes", new { AreaId = "sales", Source = "invoice", Target = "order" }), "nodeid"));
            Assert.True(IsError(Api("Navigation/GetProcessesNodes", new { AreaId = "sales", Source = "quote", Target = "home" })));
        }

        [Fact]
        public void NodesAreRefreshedRelocatedAndDeleted()
        {
            Api("Navigation/GetMainNodes");
            fixture.Sql("INSERT INTO dbo.NavigationNodes (NodeId, Title, OrderNum) VALUES ('t4a', 'A', 10), ('t4b', 'B', 11); INSERT INTO dbo.NavigationNodes (NodeId, ParentNodeId, Title) VALUES ('t4c', 't4b', 'C')");
            Assert.DoesNotContain("t4a", Names(Api("Navigation/GetMainNodes"), "nodeid"));
            Assert.True(Api("Navigation/RefreshNodes").GetValue<bool>());
            Assert.Contains("t4a", Names(Api("Navigation/GetMainNodes"), "nodeid"));
            Assert.True(Api("Navigation/RelocateNode", new { Id = "t4a", ParentId = "t4b", Order = 0 }).GetValue<bool>());
            Assert.Equal(new[] { "t4a", "t4c" }, Names(Api("Navigation/GetNodesById", new { ParentId = "t4b" }), "nodeid"));
            Assert.True(IsError(Api("Navigation/RelocateNode", new { Id = "t4b", ParentId = "t4a", Order = 1 })));
            Assert.True(Api("Navigation/DeleteNode", new { NodeId = "t4b" }).GetValue<bool>());
            Assert.Equal(0L, fixture.Sql("SELECT COUNT(*) FROM dbo.NavigationNodes WHERE NodeId LIKE 't4%'"));
            Assert.True(IsError(Api("Navigation/DeleteNode", new { NodeId = "t4b" })));
        }

        [Fact]
        public void MenusAreAddedRelocatedListedAndDeleted()
        {
            var seed = Api("MenuManager/GetAppMenus", new { AppName = "Obrivia" });
            Assert.Equal("New customer", seed[0]["Children"][0]["title"].ToString());
            int first = Api("MenuManager/AddNew", new { AppName = "t4App" })["menuid"].GetValue<int>();
            int second = Api("MenuManager/AddNew", new { AppName = "t4App" })["menuid"].GetValue<int>();
            Assert.True(Api("MenuManager/RelocateMenu", new { Id = second, Order = 1, ParentId = first }).GetValue<bool>());
            Assert.True(IsError(Api("MenuManager/RelocateMenu", new { Id = first, Order = 1, ParentId = second })));
            var menus = Api("MenuManager/GetAppMenus", new { AppName = "t4App" });
            Assert.Equal(second, menus.AsArray().Single()["Children"][0]["menuid"].GetValue<int>());
            Assert.True(Api("MenuManager/DeleteMenu", new { MenuId = first }).GetValue<bool>());
            Assert.Empty(Api("MenuManager/GetAppMenus", new { AppName = "t4App" }).AsArray());
            Assert.True(IsError(Api("MenuManager/DeleteMenu", new { MenuId = first })));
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
