using System.Data;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.DataProtection;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>Lists of an object's rows: pages, counts, searches, bags, saved filters.</summary>
    public static class List
    {
        /// <summary>A page of an object's rows with count, groups, HTML and the protected SQL of later pages.</summary>
        public static object GetList(string objectName, string objectWhere, string moduleName, string pageName, int page, string orderInfo, string additionalWhere, string mode,
            string searchId, object filterValues, string templateId = null, string viewId = null, int pageSize = 0, string presetId = null, string groupsInfo = null, object defaults = null)
        {
            var module = string.IsNullOrEmpty(moduleName) ? null : new Module(moduleName);
            string from = string.IsNullOrEmpty(viewId) ? EntityCollection.GetDefinition(objectName)["TableName"].ToString() : $"({ViewSQL(objectName, viewId)}) AS ViewRows";
            string preset = string.IsNullOrEmpty(presetId) ? null : module?.Settings["Presets"]?[presetId]?.ToString() ?? throw new LocalizedException($"Preset {presetId} not found");
            from += Where(objectWhere, additionalWhere, Module.FilterWhere(searchId, filterValues), preset);
            string order = string.Join(", ", new[] { Id(groupsInfo, true), Id(orderInfo, true) }.Where(o => !string.IsNullOrWhiteSpace(o)));
            string sql = $"SELECT * FROM {from}" + (order == "" ? "" : $" ORDER BY {order}");
            var list = Page(objectName, sql, null, page, pageSize, module, Template(objectName, templateId, module), Values(defaults));
            list["Count"] = Convert.ToInt32(Rows(objectName, $"SELECT count(*) AS Count FROM {from}")[0]["Count"]);
            list["Groups"] = string.IsNullOrWhiteSpace(groupsInfo) ? null : Rows(objectName, $"SELECT {groupsInfo}, count(*) AS Count FROM {from} GROUP BY {groupsInfo} ORDER BY {groupsInfo}");
            list["CryptedSql"] = Protect(objectName, sql);
            return list;
        }

        /// <summary>The search form: searchable properties, saved searches and first rows.</summary>
        public static object GetSearch(string objectName, string objectWhere, string moduleName, string pageName, int page, string orderInfo, string additionalWhere, string mode, string searchId, object filterValues)
            => new
            {
                Properties = SQLUtilities.GetRows("SELECT * FROM (SELECT DISTINCT ON (PropertyName) ObjectName, PropertyName, Descrip, Type, OrderNum, ValueField, DisplayField FROM dbo.ObjectProperties"
                    + " WHERE ObjectName IN (SELECT b.ObjectName FROM dbo.Objects a JOIN dbo.Objects b USING (TableName) WHERE a.ObjectName = @objectName)"
                    + " AND Searchable = 1 AND Detached = 0 AND Type NOT IN ('separator', 'placeholder')) AS p ORDER BY OrderNum", parameters: new { objectName }),
                Searches = LoadFilters(objectName),
                List = GetList(objectName, objectWhere, moduleName, pageName, page, orderInfo, additionalWhere, mode, searchId, filterValues)
            };

        /// <summary>Another page from the protected SQL, with filters, without some keys.</summary>
        public static object GetPageList(string objectName, string cryptedSql, int page, int pageSize, List<object> removeKeys, object filters, string moduleName, string pageName)
        {
            var module = string.IsNullOrEmpty(moduleName) ? null : new Module(moduleName);
            string sql = "SELECT * " + From(objectName, cryptedSql, filters, removeKeys?.Count > 0 ? $"{new EntityObject(objectName).KeyFields[0]}::text <> ALL(@removed)" : null);
            return Page(objectName, sql, new { removed = (removeKeys ?? []).Select(k => $"{k}").ToArray() }, page, pageSize, module, module?["Template"]);
        }

        /// <summary>The count from the protected SQL, with filters.</summary>
        public static int GetCount(string objectName, string cryptedSql, object filters, string moduleName, string pageName)
            => Convert.ToInt32(Rows(objectName, "SELECT count(*) AS Count " + From(objectName, cryptedSql, filters))[0]["Count"]);

        /// <summary>The rows in the user's bag.</summary>
        public static List<Dictionary<string, object>> GetBagPage(string objectName, string objectWhere, string additionalWhere)
        {
            var keys = SQLUtilities.GetValueSQL("SELECT array_agg(KeyValue) FROM dbo.Bags WHERE UserId = @userId AND ObjectName = @objectName", parameters: new { userId = GlobalVars.ConfToken.UserSecurity.UserId, objectName });
            var entity = new EntityObject(objectName);
            return Rows(objectName, $"SELECT * FROM {entity.TableName}{Where($"{entity.KeyFields[0]}::text = ANY(@keys::text[])", objectWhere, additionalWhere)}", new { keys });
        }

        /// <summary>The saved filters of a collection: everyone's and the user's.</summary>
        public static List<Dictionary<string, object>> LoadFilters(string collectionName)
            => SQLUtilities.GetRows("SELECT FilterId, ObjectName, FilterName, UserId FROM dbo.SavedFilters WHERE ObjectName = @collectionName AND (UserId IS NULL OR UserId = @userId) ORDER BY FilterName",
                parameters: new { collectionName, userId = GlobalVars.ConfToken.UserSecurity.UserId });

        /// <summary>SQL protected for the client, bound to a name.</summary>
        public static string Protect(string name, string sql) => Protector(name).Protect(sql);

        /// <summary>The SQL of a protected text; a tampered one is refused.</summary>
        public static string Unprotect(string name, string text)
        {
            try
            {
                return Protector(name).Unprotect(text ?? "");
            }
            catch (CryptographicException e)
            {
                throw new LocalizedException("The protected SQL is not valid", inner: e);
            }
        }

        /// <summary>" WHERE (a) AND (b)" of the conditions not blank, or "".</summary>
        public static string Where(params string[] conditions)
            => string.Concat(conditions.Where(c => !string.IsNullOrWhiteSpace(c)).Select((c, i) => $"{(i == 0 ? " WHERE" : " AND")} ({c})"));

        /// <summary>A name (or a comma list, maybe blank, each maybe asc or desc) checked to be plain identifiers.</summary>
        public static string Id(string name, bool list = false)
            => name == null || Regex.IsMatch(name, list ? @"^\s*(\w+(\s+(?i:asc|desc))?(\s*,\s*\w+(\s+(?i:asc|desc))?)*)?\s*$" : @"^\w+$") ? name : throw new LocalizedException($"Invalid name {name}");

        /// <summary>A condition of the client's on its own rows: refused when, outside its plain quoted texts, it holds a subquery, a function call, a comment or a second statement.</summary>
        public static string Condition(string text)
            => text == null || !Regex.IsMatch(Regex.Replace(text, "'([^']|'')*'", "''"), @"(?i)\bselect\b|;|--|/\*|(\b(?!(in|and|or|not)\b)\w+|"")\s*\(|\be'|\$") ? text : throw new LocalizedException($"Invalid condition {text}");

        /// <summary>A JSON object as a dictionary of texts.</summary>
        public static Dictionary<string, object> Values(object json)
            => (Util.IsBlank(json) ? new JsonObject() : JsonNode.Parse(json.ToString()).AsObject()).ToDictionary(p => p.Key, p => (object)p.Value?.ToString(), StringComparer.OrdinalIgnoreCase);

        /// <summary>The values of a row over others.</summary>
        public static Dictionary<string, object> Merge(IDictionary<string, object> under, IDictionary<string, object> over)
        {
            var merged = new Dictionary<string, object>(under ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
            foreach (var pair in over ?? new Dictionary<string, object>()) merged[pair.Key] = pair.Value;
            return merged;
        }

        /// <summary>An object's template by id, else the module's.</summary>
        public static string Template(string objectName, string templateId, Module module)
            => string.IsNullOrEmpty(templateId) ? module?["Template"]
                : SQLUtilities.GetValueSQL("SELECT Template FROM dbo.ObjectTemplates WHERE ObjectName = @objectName AND TemplateId = @templateId", parameters: new { objectName, templateId })?.ToString()
                    ?? throw new LocalizedException($"Template {templateId} not found");

        /// <summary>The SQL of an object's view.</summary>
        public static string ViewSQL(string objectName, string viewName) => Sys.GetView(objectName, viewName)["SQL"].ToString();

        /// <summary>The columns of a table.</summary>
        public static DataColumnCollection Columns(string table, string conn) => SQLUtilities.ExecuteSqlToDataTable($"SELECT * FROM {table} LIMIT 0", conn).Columns;

        private static Dictionary<string, object> Page(string objectName, string sql, object parameters, int page, int pageSize, Module module, string template, Dictionary<string, object> defaults = null)
        {
            pageSize = pageSize > 0 ? pageSize : (int?)module?.Settings["PageSize"] ?? 20;
            var rows = Rows(objectName, $"{sql} LIMIT {pageSize} OFFSET {page * pageSize}", parameters);
            return new() { ["Rows"] = rows, ["Html"] = template == null ? null : string.Concat(rows.Select(row => Module.Fill(template, Merge(defaults, row)))), ["Page"] = page, ["PageSize"] = pageSize };
        }

        private static string From(string objectName, string cryptedSql, object filters, string condition = null)
            => $"FROM ({Unprotect(objectName, cryptedSql)}) AS ListRows{Where(Module.FilterWhere(null, filters), condition)}";

        private static List<Dictionary<string, object>> Rows(string objectName, string sql, object parameters = null)
            => SQLUtilities.GetRows(sql, (string)EntityCollection.GetDefinition(objectName)["ConnStringId"], parameters);

        private static IDataProtector Protector(string name)
            => ServiceProvider.Services.GetRequiredService<IDataProtectionProvider>().CreateProtector("CryptedSql." + name);
    }
}
