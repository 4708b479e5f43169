using System.Net.Http.Headers;
using System.Net.Http.Json;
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

        /// <summary>
        /// An object of the test's own (Id, Title required with a default, Country a combo of dbo.Countries) with one row.
        /// </summary>
        private void MakeObject(string name) => fixture.Sql($@"CREATE TABLE dbo.{name} (Id serial PRIMARY KEY, Title varchar(100), Country varchar(10));
            INSERT INTO dbo.{name} (Title, Country) VALUES ('First', 'ES'); INSERT INTO dbo.Objects VALUES ('{name}', '{name}', 'dbo.{name}', 'Id', 'DataConnectionString');
            INSERT INTO dbo.ObjectProperties (ObjectName, PropertyName, Type, Required, PositionY, DefaultValue, SQL) VALUES ('{name}', 'Title', 'text', 1, 0, '{{{{UserName}}}} item', NULL),
                ('{name}', 'Country', 'combo', 0, 1, NULL, 'SELECT CountryId AS Value, Name AS Text FROM dbo.Countries ORDER BY Name')");

        [Fact]
        public void ListPagesCountsAndRefusesTamperedSql()
        {
            var list = Post("List/GetList", new { ObjectName = "Customers", AdditionalWhere = "CustomerId <= 3", OrderInfo = "Name", PageSize = 2, TemplateId = "card", GroupsInfo = "City" });
            Assert.True((int)list["Count"] == 3 && list["Groups"].AsArray().Count == 3);
            Assert.Equal("<li>Acme (Barcelona)</li><li>Globex (Madrid)</li>", list["Html"].ToString());
            string sql = list["CryptedSql"].ToString();
            Assert.Equal("Initech", Post("List/GetPageList", new { ObjectName = "Customers", CryptedSql = sql, Page = 1, PageSize = 2 })["Rows"][0]["name"].ToString());
            Assert.Equal("Globex", Post("List/GetPageList", new { ObjectName = "Customers", CryptedSql = sql, RemoveKeys = new[] { 1 } })["Rows"][0]["name"].ToString());
            Assert.Equal(1, (int)Post("List/GetCount", new { ObjectName = "Customers", CryptedSql = sql, Filters = new { City = "Madrid" } }));
            Assert.Contains("not valid", Post("List/GetCount", new { ObjectName = "Customers", CryptedSql = sql[..^3] + "AAA" })["Message"].ToString());
            Assert.Contains("not valid", Post("List/GetCount", new { ObjectName = "Customer", CryptedSql = sql })["Message"].ToString());
        }

        [Fact]
        public void SearchSavedFiltersAndBag()
        {
            var id = fixture.Sql("INSERT INTO dbo.SavedFilters (ObjectName, FilterName, UserId, FilterSQL) VALUES ('Customers', 'Not mine', 'someone', 'true');"
                + "INSERT INTO dbo.SavedFilters (ObjectName, FilterName, FilterSQL) VALUES ('Customers', 'In Madrid', 'City = ''Madrid''') RETURNING FilterId");
            Assert.Equal("In Madrid", Post("List/LoadFilters", new { CollectionName = "Customers" }).AsArray().Single()["filtername"].ToString());
            Assert.Equal(1, (int)Post("List/GetList", new { ObjectName = "Customers", SearchId = id.ToString() })["Count"]);
            var search = Post("List/GetSearch", new { ObjectName = "Customers", AdditionalWhere = "CustomerId <= 3", FilterValues = new { City = "Valencia" } });
            Assert.Contains(search["Properties"].AsArray(), p => p["propertyname"].ToString() == "Email");
            Assert.True(search["Searches"].AsArray().Count == 1 && search["List"]["Rows"][0]["name"].ToString() == "Initech");
            fixture.Sql("INSERT INTO dbo.Bags VALUES ('00000000-0000-0000-0000-000000000001', 'Customers', '2')");
            Assert.Equal("Globex", Post("List/GetBagPage", new { ObjectName = "Customers" }).AsArray().Single()["name"].ToString());
        }

        [Fact]
        public void EditFormsOfObjectsProcessesAndReports()
        {
            MakeObject("A5Form");
            var form = Post("Edit/GetEditTemplate", new { ObjectName = "A5Form" });
            Assert.True((bool)form["IsNew"] && form["Values"]["Title"].ToString() == "admin item");
            var country = form["Properties"][1];
            Assert.True(country["CryptedSql"] != null && country["sql"] == null);
            Assert.Equal("First", Post("Edit/GetEditTemplate", new { ObjectName = "A5Form", ObjectWhere = "Id = 1" })["Values"]["Title"].ToString());
            var clone = Post("Edit/GetEditTemplate", new { ObjectName = "A5Form", ObjectWhere = "Id = 1", Clone = true });
            Assert.True((bool)clone["IsNew"] && clone["Values"]["id"] == null && clone["Values"]["Title"].ToString() == "First");
            Assert.Contains("no row", Post("Edit/GetEditTemplate", new { ObjectName = "A5Form", ObjectWhere = "Id = 99" })["Message"].ToString());
            fixture.Sql("INSERT INTO dbo.Processes (ProcessName) VALUES ('A5Proc'); INSERT INTO dbo.ProcessParams (ProcessName, ParamName, DefaultValue) VALUES ('A5Proc', 'Who', '{{Title}}');"
                + "INSERT INTO dbo.ReportParams (ReportName, ParamName, DefaultValue) VALUES ('Invoice', 'Year', '2026')");
            Assert.Equal("First", Post("Edit/GetProcessParamsTemplate", new { ObjectName = "A5Form", ObjectWhere = "Id = 1", ProcessName = "A5Proc" })["Values"]["Who"].ToString());
            Assert.Equal("2027", Post("Edit/GetReportParamsTemplate", new { ReportName = "Invoice", Defaults = new { Year = 2027 } })["Values"]["Year"].ToString());
            Assert.Contains("not found", Post("Edit/GetProcessParamsTemplate", new { ProcessName = "Nope" })["Message"].ToString());
        }

        [Fact]
        public void CombosOfPropertiesProtectedSqlAndViews()
        {
            MakeObject("A5Combo");
            Assert.Equal(2, Post("Edit/GetComboData", new { ObjectName = "A5Combo", PropertyName = "Country", Value = "r" }).AsArray().Count);
            Assert.Equal("Portugal", Post("Edit/GetComboText", new { ObjectName = "A5Combo", PropertyName = "Country", Value = "PT" }).ToString());
            string sql = Post("Edit/GetEditTemplate", new { ObjectName = "A5Combo" })["Properties"][1]["CryptedSql"].ToString();
            Assert.Equal("France", Post("Edit/GetComboData", new { ObjectName = "A5Combo", CryptedSql = sql, AdditionalWhere = "Value = 'FR'" })[0]["text"].ToString());
            Assert.Contains("not valid", Post("Edit/GetComboData", new { ObjectName = "A5Combo", CryptedSql = "x" + sql })["Message"].ToString());
            fixture.Sql("INSERT INTO dbo.ObjectViews VALUES ('A5Combo', 'Countries', NULL, 'SELECT CountryId, Name FROM dbo.Countries')");
            Assert.Equal("France", Post("Edit/GetComboTextByView", new { ObjectName = "A5Combo", ViewName = "Countries", ValueField = "CountryId", Value = "FR" })["name"].ToString());
            Assert.Equal("Portugal", Post("Edit/GetComboDataView", new { ObjectName = "A5Combo", ViewName = "Countries", DisplayField = "Name", Value = "u" }).AsArray().Single()["name"].ToString());
        }

        [Fact]
        public void DesignerChangesProperties()
        {
            MakeObject("A5Design");
            Assert.Equal("id", Post("Edit/GetNewProperties", new { ObjectName = "A5Design" }).AsArray().Single()["propertyname"].ToString());
            Assert.Equal("text", Post("Edit/AddNewFields", new { ObjectName = "A5Design", FieldName = "Notes", FieldType = "varchar(200)" })["type"].ToString());
            Assert.Equal(DBNull.Value, fixture.Sql("SELECT Notes FROM dbo.A5Design"));
            Assert.Equal(1, (int)Post("Edit/AddNewDetachedProperty", new { ObjectName = "A5Design", PropertyName = "Total", PropertyLabel = "Total amount" })["detached"]);
            Assert.Equal(1, (int)Post("Edit/AddNewProperties", new { ObjectName = "A5Design", Properties = new[] { new { PropertyName = "Id", Type = "int" } } }));
            Assert.Contains("exists", Post("Edit/AddNewDetachedProperty", new { ObjectName = "A5Design", PropertyName = "Total" })["Message"].ToString());
            Post("Edit/ResizeProperties", new { Mode = "object", Properties = new[] { new { ObjectName = "A5Design", PropertyName = "Title", PositionX = 6, PositionY = 0, Width = 6, Height = 1 } } });
            Assert.Equal(6, (int)Post("Edit/GetPropertyBasicConfig", new { ObjectName = "A5Design", PropertyName = "Title" })["width"]);
            string separator = Post("Edit/InsertSeparator", new { Mode = "object", Name = "A5Design", PropertyName = "Country", Above = true }).ToString();
            Assert.Equal($"Title,{separator},Country", fixture.Sql("SELECT string_agg(PropertyName, ',' ORDER BY PositionY) FROM dbo.ObjectProperties WHERE ObjectName = 'A5Design' AND PositionY < 3"));
            Assert.Equal(6, Post("Edit/GetEditConfig", new { ObjectName = "A5Design" })["Properties"].AsArray().Count);
            Assert.Equal("Invoice", Post("Edit/GetReportParamsConfig", new { ReportName = "Invoice" })["Definition"]["reportname"].ToString());
        }

        [Fact]
        public void DependenciesAndValidation()
        {
            MakeObject("A5Dep");
            var rules = new[] { new { PropertyName = "Title", ValueSQL = "SELECT Name FROM dbo.Countries WHERE CountryId = '{{Country}}'", VisibleSQL = "SELECT '{{Country}}' <> 'PT'",
                ComboSQL = "SELECT CountryId AS Value, Name AS Text FROM dbo.Countries WHERE CountryId <> '{{Country}}'" } };
            Assert.True((bool)Post("Edit/SaveDependenciesConfig", new { ObjectName = "A5Dep", PropertyName = "Country", Dependencies = rules }));
            var change = Post("Edit/ProcessDependencies", new { ObjectName = "A5Dep", PropertyName = "Country", Properties = new { Country = "FR" } })[0];
            Assert.True(change["Value"].ToString() == "France" && (bool)change["Visible"]);
            Assert.Equal(2, Post("Edit/GetComboData", new { ObjectName = "A5Dep", CryptedSql = change["CryptedSql"].ToString() }).AsArray().Count);
            var all = Post("Edit/ProcessAllDependencies", new { ObjectName = "A5Dep", Properties = new { Country = "PT" } })[0];
            Assert.True(all["Value"] == null && !(bool)all["Visible"]);
            Assert.False((bool)Post("Edit/ProcessAllListDependencies", new { ObjectRowDependency = new[] { new { ObjectName = "A5Dep", RowId = "r1", Properties = new { Country = "PT" } } } })[0]["Changes"][0]["Visible"]);
            Assert.Contains("JSON array", Post("Edit/SaveDependenciesConfig", new { ObjectName = "A5Dep", PropertyName = "Country", Dependencies = new { } })["Message"].ToString());
            Assert.True((bool)Post("Edit/SaveFilterDependenciesConfig", new { ObjectName = "A5Dep", PropertyName = "Country", Dependencies = rules }));
            Assert.Equal("Spain", Post("Edit/ProcessFilterDependencies", new { ObjectName = "A5Dep", PropertyName = "Country", Properties = new { Country = "ES" } })[0]["Value"].ToString());
            Assert.False((bool)Post("Edit/ValidateProperty", new { ObjectName = "A5Dep", PropertyName = "Title", Properties = new { Title = "" } })["Valid"]);
            fixture.Sql("UPDATE dbo.ObjectProperties SET ValidatorSQL = 'SELECT CASE WHEN length(''{{Title}}'') > 3 THEN ''Too long'' END' WHERE ObjectName = 'A5Dep' AND PropertyName = 'Title'");
            Assert.Equal("Too long", Post("Edit/ValidateProperty", new { ObjectName = "A5Dep", PropertyName = "Title", Properties = new { Title = "Long" } })["Message"].ToString());
        }

        [Fact]
        public void ViewTemplateOfARow()
        {
            Assert.Equal("<h1>Acme</h1><p>Barcelona</p>", Post("View/GetViewTemplate", new { ObjectName = "Customer", ObjectWhere = "CustomerId = 1" })["Html"].ToString());
            Assert.Equal("<h1>New</h1><p></p>", Post("View/GetViewTemplate", new { ObjectName = "Customer", Defaults = new { Name = "New" } })["Html"].ToString());
            Assert.Contains("not found", Post("View/GetViewTemplate", new { ObjectName = "Customer", TemplateId = "nope" })["Message"].ToString());
        }

        [Fact]
        public void MasterTableRows()
        {
            fixture.Sql("CREATE TABLE dbo.A5Colors (ColorId varchar(10) PRIMARY KEY, Name varchar(50)); INSERT INTO dbo.MasterTables (TableName, KeyFields) VALUES ('A5Colors', 'ColorId')");
            Assert.Equal(2, Post("MasterTable/GetSettings", new { TableName = "A5Colors" })["Columns"].AsArray().Count);
            Assert.Equal("Red", Post("MasterTable/Insert", new { TableName = "A5Colors", values = new { ColorId = "R", Name = "Red" } })["name"].ToString());
            Assert.Equal("Rose", Post("MasterTable/Update", new { TableName = "A5Colors", keys = new { ColorId = "R" }, values = new { Name = "Rose" } })["name"].ToString());
            Assert.Equal("Rose", Post("MasterTable/GetTableData", new { TableName = "A5Colors" })[0]["name"].ToString());
            Assert.Contains("missing", Post("MasterTable/Delete", new { TableName = "A5Colors", keys = new { } })["Message"].ToString());
            Assert.True((bool)Post("MasterTable/Delete", new { TableName = "A5Colors", keys = new { ColorId = "R" } }));
            Assert.Contains("not found", Post("MasterTable/GetTableData", new { TableName = "Customers" })["Message"].ToString());
        }
    }
}
