using System.Text.Json.Nodes;
using Xunit;

namespace Obrivia.Backend.Tests
{
    [Collection("server")]
    public class ListEditTests
    {
        private readonly ServerFixture fixture;

        public ListEditTests(ServerFixture fixture) => this.fixture = fixture;

        private JsonNode Post(string action, object body) => fixture.Post("api/backend/" + action, body);

        private string Get(string action, object body, params object[] path) => path.Aggregate(Post(action, body), (node, key) => key is int i ? node[i] : node[(string)key])?.ToString();

        // One row; Title required, with a default and a validator; City a combo of the customers.
        private void MakeObject(string name) => fixture.Sql($@"CREATE TABLE dbo.{name} (Id serial PRIMARY KEY, Title text, City text); INSERT INTO dbo.{name} (Title) VALUES ('First');
            INSERT INTO dbo.Objects VALUES ('{name}', '{name}', 'dbo.{name}', 'Id'); INSERT INTO dbo.ObjectProperties (ObjectName, PropertyName, Type, Required, PositionY, DefaultValue, ValidatorSQL, SQL)
            VALUES ('{name}', 'Title', 'text', 1, 0, '{{{{UserName}}}} item', 'SELECT ''Too long'' WHERE length(''{{{{Title}}}}'') > 3', NULL), ('{name}', 'City', 'combo', 0, 1, NULL, NULL, 'SELECT City AS Value, Name AS Text FROM dbo.Customers WHERE CustomerId < 4')");

        [Fact]
        public void ListsSearchesAndBags()
        {
            var list = Post("List/GetList", new { ObjectName = "Customers", AdditionalWhere = "CustomerId < 4", OrderInfo = "Name", PageSize = 2, TemplateId = "card", GroupsInfo = "City" });
            Assert.True((int)list["Count"] == 3 && list["Groups"].AsArray().Count == 3);
            Assert.Equal("<li>Acme (Barcelona)</li><li>Globex (Madrid)</li>", list["Html"].ToString());
            string sql = list["CryptedSql"].ToString();
            Assert.Equal("Initech", Get("List/GetPageList", new { ObjectName = "Customers", CryptedSql = sql, Page = 1, PageSize = 1, RemoveKeys = new[] { 1 } }, "Rows", 0, "name"));
            Assert.Equal("1", Get("List/GetCount", new { ObjectName = "Customers", CryptedSql = sql, Filters = new { City = "Madrid" } }));
            Assert.Contains("not valid", Get("List/GetCount", new { ObjectName = "Customers", CryptedSql = sql[..^3] + "AAA" }, "Message"));
            fixture.Sql("INSERT INTO dbo.ObjectViews VALUES ('Customers', 'TestNames', 'Names', 'SELECT Name FROM dbo.Customers WHERE CustomerId < 4')");
            string viewSql = Get("List/GetList", new { ObjectName = "Customers", ViewId = "TestNames", OrderInfo = "Name", PageSize = 1 }, "CryptedSql");
            Assert.Equal("Globex", Get("List/GetPageList", new { ObjectName = "Customers", CryptedSql = viewSql, Page = 1, PageSize = 1 }, "Rows", 0, "name"));
            Assert.Contains("\"nosuchcolumn\" does not exist", Get("List/GetList", new { ObjectName = "Customers", AdditionalWhere = "NoSuchColumn = 1" }, "Message"));
            Assert.Equal("Initech", Get("List/GetList", new { ObjectName = "Customers", AdditionalWhere = "CustomerId < 4", OrderInfo = "Name desc" }, "Rows", 0, "name"));
            Assert.Equal("Invalid name CustomerId / 0", Get("List/GetList", new { ObjectName = "Customers", OrderInfo = "CustomerId / 0" }, "Message"));
            var id = fixture.Sql("INSERT INTO dbo.SavedFilters VALUES (DEFAULT, 'Customers', 'In Madrid', NULL, 'City = ''Madrid'''), (DEFAULT, 'Customers', 'Not mine', 'x', 'true') RETURNING FilterId");
            Assert.Equal("In Madrid", Post("List/LoadFilters", new { CollectionName = "Customers" }).AsArray().Single()["filtername"].ToString());
            var search = Post("List/GetSearch", new { ObjectName = "Customers", SearchId = id.ToString() });
            Assert.Contains(search["Properties"].AsArray(), p => p["propertyname"].ToString() == "Email");
            Assert.True(search["Searches"].AsArray().Count == 1 && (int)search["List"]["Count"] == 1);
            fixture.Sql("INSERT INTO dbo.Bags VALUES ('00000000-0000-0000-0000-000000000001', 'Customers', '2')");
            Assert.Equal("Globex", Get("List/GetBagPage", new { ObjectName = "Customers" }, 0, "name"));
        }

        [Fact]
        public void FormsAndCombos()
        {
            MakeObject("TestForm");
            var form = Post("Edit/GetEditTemplate", new { ObjectName = "TestForm" });
            Assert.True((bool)form["IsNew"] && form["Values"]["Title"].ToString() == "admin item" && form["Properties"][1]["sql"] == null);
            var clone = Post("Edit/GetEditTemplate", new { ObjectName = "TestForm", ObjectWhere = "Id = 1", Clone = true });
            Assert.True((bool)clone["IsNew"] && clone["Values"]["id"] == null && clone["Values"]["Title"].ToString() == "First");
            fixture.Sql("INSERT INTO dbo.Processes (ProcessName) VALUES ('TestParams'); INSERT INTO dbo.ProcessParams (ProcessName, ParamName, DefaultValue) VALUES ('TestParams', 'Who', '{{Title}}');"
                + "INSERT INTO dbo.ReportParams (ReportName, ParamName) VALUES ('Invoice', 'Year')");
            Assert.Equal("First", Get("Edit/GetProcessParamsTemplate", new { ObjectName = "TestForm", ObjectWhere = "Id = 1", ProcessName = "TestParams" }, "Values", "Who"));
            Assert.Equal("2027", Get("Edit/GetReportParamsTemplate", new { ReportName = "Invoice", Defaults = new { Year = 2027 } }, "Values", "Year"));
            Assert.Equal("Globex", Get("Edit/GetComboData", new { ObjectName = "TestForm", PropertyName = "City", Value = "ob" }, 0, "text"));
            Assert.Equal("Initech", Get("Edit/GetComboText", new { ObjectName = "TestForm", PropertyName = "City", Value = "Valencia" }));
            Assert.Equal("Acme", Get("Edit/GetComboData", new { ObjectName = "TestForm", CryptedSql = form["Properties"][1]["CryptedSql"].ToString(), AdditionalWhere = "Value = 'Barcelona'" }, 0, "text"));
            Assert.Equal("Invalid condition upper(Value) = 'X'", Get("Edit/GetComboData", new { ObjectName = "TestForm", PropertyName = "City", AdditionalWhere = "upper(Value) = 'X'" }, "Message"));
            fixture.Sql("INSERT INTO dbo.ObjectViews VALUES ('TestForm', 'Cities', NULL, 'SELECT CustomerId, City FROM dbo.Customers WHERE CustomerId < 4')");
            Assert.Equal("Madrid", Get("Edit/GetComboTextByView", new { ObjectName = "TestForm", ViewName = "Cities", ValueField = "CustomerId", Value = "2" }, "city"));
            Assert.Equal("Valencia", Get("Edit/GetComboDataView", new { ObjectName = "TestForm", ViewName = "Cities", DisplayField = "City", Value = "v" }, 0, "city"));
        }

        [Fact]
        public void DesignerAndDependencies()
        {
            MakeObject("TestDesign");
            Assert.Equal("id", Post("Edit/GetNewProperties", new { ObjectName = "TestDesign" }).AsArray().Single()["PropertyName"].ToString());
            Assert.Equal("text", Get("Edit/AddNewFields", new { ObjectName = "TestDesign", FieldName = "Notes", FieldType = "varchar(200)" }, "type"));
            Assert.Equal("1", Get("Edit/AddNewDetachedProperty", new { ObjectName = "TestDesign", PropertyName = "Total", PropertyLabel = "Sum" }, "detached"));
            Assert.Equal("1", Get("Edit/AddNewProperties", new { ObjectName = "TestDesign", Properties = new[] { new { PropertyName = "Id" } } }));
            Post("Edit/ResizeProperties", new { Mode = "object", Properties = new[] { new { ObjectName = "TestDesign", PropertyName = "Title", Width = 6 } } });
            Assert.Equal("6", Get("Edit/GetPropertyBasicConfig", new { ObjectName = "TestDesign", PropertyName = "Title" }, "width"));
            string separator = Get("Edit/InsertSeparator", new { Mode = "object", Name = "TestDesign", PropertyName = "City", Above = true });
            var config = Post("Edit/GetEditConfig", new { ObjectName = "TestDesign" })["Properties"];
            Assert.True(config.AsArray().Count == 6 && config[1]["propertyname"].ToString() == separator);
            Assert.True(fixture.Client.GetAsync("/webapi/list/TestDesign?IsDefined=true").Result.IsSuccessStatusCode);
            Assert.Equal("date", Get("Edit/AddNewFields", new { ObjectName = "TestDesign", FieldName = "Due", FieldType = "date" }, "type"));
            var rules = new[] { new { PropertyName = "Title", ValueSQL = "SELECT Name FROM dbo.Customers WHERE CustomerId < 4 AND City = '{{City}}'", VisibleSQL = "SELECT '{{City}}' <> 'Valencia'",
                ComboSQL = "SELECT City AS Value FROM dbo.Customers" } };
            Post("Edit/SaveDependenciesConfig", new { ObjectName = "TestDesign", PropertyName = "City", Dependencies = rules });
            var change = Post("Edit/ProcessDependencies", new { ObjectName = "TestDesign", PropertyName = "City", Properties = new { City = "Madrid" } })[0];
            Assert.True(change["Value"].ToString() == "Globex" && (bool)change["Visible"] && change["CryptedSql"] != null);
            Assert.Null(Post("Edit/ProcessAllDependencies", new { ObjectName = "TestDesign", Properties = new { City = "Valencia" } })[0]["Value"]);
            Assert.Equal("false", Get("Edit/ProcessAllListDependencies", new { ObjectRowDependency = new[] { new { ObjectName = "TestDesign", Properties = new { City = "Valencia" } } } }, 0, "Changes", 0, "Visible"));
            Post("Edit/SaveFilterDependenciesConfig", new { ObjectName = "TestDesign", PropertyName = "City", Dependencies = rules });
            Assert.Equal("Acme", Get("Edit/ProcessFilterDependencies", new { ObjectName = "TestDesign", PropertyName = "City", Properties = new { City = "Barcelona" } }, 0, "Value"));
            Assert.Equal("Too long", Get("Edit/ValidateProperty", new { ObjectName = "TestDesign", PropertyName = "Title", Properties = new { Title = "Long" } }, "Message"));
        }

        [Fact]
        public void ViewsAndMasterTables()
        {
            Assert.Equal("<h1>Acme</h1><p>Barcelona</p>", Get("View/GetViewTemplate", new { ObjectName = "Customer", ObjectWhere = "CustomerId = 1" }, "Html"));
            fixture.Sql("CREATE TABLE dbo.TestColors (ColorId text PRIMARY KEY, Name text); INSERT INTO dbo.MasterTables (TableName, KeyFields) VALUES ('TestColors', 'ColorId')");
            Assert.Equal(2, Post("MasterTable/GetSettings", new { TableName = "TestColors" })["Columns"].AsArray().Count);
            Assert.Equal("Red", Get("MasterTable/Insert", new { TableName = "TestColors", values = new { ColorId = "R", Name = "Red" } }, "name"));
            Assert.Equal("Rose", Get("MasterTable/Update", new { TableName = "TestColors", keys = new { ColorId = "R" }, values = new { Name = "Rose" } }, "name"));
            Assert.Equal("Rose", Get("MasterTable/GetTableData", new { TableName = "TestColors" }, 0, "name"));
            Assert.Equal("true", Get("MasterTable/Delete", new { TableName = "TestColors", keys = new { ColorId = "R" } }));
        }
    }
}
