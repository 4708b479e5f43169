using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.DataProtection;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Lists of an object's rows: pages, counts, searches, bags and saved filters.
    /// </summary>
    public static class List
    {
        /// <summary>
        /// A page (0 the first) of an object's rows (its table, or a view of it) with the count, groups, the rows rendered with the template
        /// and the protected SQL that later pages and counts take back.
        /// </summary>
        public static object GetList(string objectName, string objectWhere, string moduleName, string pageName, int page, string orderInfo, string additionalWhere, string mode,
            string searchId, object filterValues, string templateId = null, string viewId = null, int pageSize = 0, string presetId = null, string groupsInfo = null, object defaults = null)
        {
            var definition = EntityCollection.GetDefinition(objectName);
            var module = string.IsNullOrEmpty(moduleName) ? null : new Module(moduleName);
            string from = string.IsNullOrEmpty(viewId) ? definition["TableName"].ToString() : $"({ViewSQL(objectName, viewId)}) AS ViewRows";
            string preset = string.IsNullOrEmpty(presetId) ? null : module?.Settings["Presets"]?[presetId]?.ToString() ?? throw new LocalizedException($"Preset {presetId} not found");
            string where = Where(objectWhere, additionalWhere, Module.FilterWhere(searchId, filterValues), preset);
            string order = string.Join(", ", new[] { Id(groupsInfo, true), orderInfo }.Where(o => !string.IsNullOrWhiteSpace(o)));
            string sql = $"SELECT * FROM {from}{where}" + (order == "" ? "" : $" ORDER BY {order}");
            using var dataManager = new DataManager(definition["ConnStringId"]?.ToString());
            pageSize = pageSize > 0 ? pageSize : (int?)module?.Settings["PageSize"] ?? 20;
            var rows = dataManager.Rows($"{sql} LIMIT {pageSize} OFFSET {page * pageSize}");
            var values = Values(defaults);
            string template = Template(objectName, templateId, module);
            return new
            {
                Rows = rows,
                Html = template == null ? null : string.Concat(rows.Select(row => Module.Fill(template, Merge(values, row)))),
                Count = Convert.ToInt32(dataManager.ExecuteScalar($"SELECT count(*) FROM {from}{where}")),
                Groups = string.IsNullOrWhiteSpace(groupsInfo) ? null : dataManager.Rows($"SELECT {groupsInfo}, count(*) AS Count FROM {from}{where} GROUP BY {groupsInfo} ORDER BY {groupsInfo}"),
                Page = page,
                PageSize = pageSize,
                CryptedSql = Protect(objectName, sql)
            };
        }

        /// <summary>
        /// The search form of an object: its searchable properties (of any object on its table; a combo's by GetComboData), its saved searches and its first rows.
        /// </summary>
        public static object GetSearch(string objectName, string objectWhere, string moduleName, string pageName, int page, string orderInfo, string additionalWhere, string mode, string searchId, object filterValues)
            => new
            {
                Properties = SQLUtilities.GetRows("SELECT * FROM (SELECT DISTINCT ON (p.PropertyName) p.ObjectName, p.PropertyName, p.Descrip, p.Type, p.OrderNum, p.ViewName, p.ValueField, p.DisplayField FROM dbo.ObjectProperties p JOIN dbo.Objects o ON o.ObjectName = p.ObjectName"
                    + " WHERE o.TableName = (SELECT TableName FROM dbo.Objects WHERE ObjectName = @objectName) AND p.Searchable = 1 AND p.Detached = 0 AND p.Type NOT IN ('separator', 'placeholder')"
                    + " ORDER BY p.PropertyName, p.ObjectName = @objectName DESC) AS SearchProperties ORDER BY OrderNum", parameters: new { objectName }),
                Searches = LoadFilters(objectName),
                List = GetList(objectName, objectWhere, moduleName, pageName, page, orderInfo, additionalWhere, mode, searchId, filterValues)
            };

        /// <summary>
        /// Another page of a list from its protected SQL, with filter values, leaving out the rows of some keys.
        /// </summary>
        public static object GetPageList(string objectName, string cryptedSql, int page, int pageSize, List<object> removeKeys, object filters, string moduleName, string pageName)
        {
            var module = string.IsNullOrEmpty(moduleName) ? null : new Module(moduleName);
            pageSize = pageSize > 0 ? pageSize : (int?)module?.Settings["PageSize"] ?? 20;
            string key = new EntityObject(objectName).KeyFields.First();
            string removed = removeKeys?.Count > 0 ? $"{key}::text <> ALL(ARRAY[{string.Join(",", removeKeys.Select(k => $"'{k?.ToString().Replace("'", "''")}'"))}])" : null;
            var rows = Run(objectName, cryptedSql, filters, $"* FROM ({{0}}) AS PageRows{{1}} LIMIT {pageSize} OFFSET {page * pageSize}", removed);
            string template = module?["Template"];
            return new { Rows = rows, Html = template == null ? null : string.Concat(rows.Select(row => Module.Fill(template, row))), Page = page, PageSize = pageSize };
        }

        /// <summary>
        /// The count of a list from its protected SQL, with filter values.
        /// </summary>
        public static int GetCount(string objectName, string cryptedSql, object filters, string moduleName, string pageName)
            => Convert.ToInt32(Run(objectName, cryptedSql, filters, "count(*) AS Count FROM ({0}) AS CountRows{1}", null)[0]["Count"]);

        /// <summary>
        /// The rows of an object that the user picked into its bag.
        /// </summary>
        public static List<Dictionary<string, object>> GetBagPage(string objectName, string objectWhere, string additionalWhere)
        {
            var keys = SQLUtilities.GetRows("SELECT KeyValue FROM dbo.Bags WHERE UserId = @userId AND ObjectName = @objectName", parameters: new { userId = GlobalVars.ConfToken.UserSecurity.UserId, objectName })
                .Select(row => $"'{row["KeyValue"].ToString().Replace("'", "''")}'");
            string where = Where($"{new EntityObject(objectName).KeyFields.First()}::text = ANY(ARRAY[{string.Join(",", keys)}]::text[])", objectWhere, additionalWhere);
            return new EntityCollection(objectName, where[7..], GlobalVars.ConfToken).Select(entity => entity.Values).ToList();
        }

        /// <summary>
        /// The saved filters of a collection: everyone's and the user's.
        /// </summary>
        public static List<Dictionary<string, object>> LoadFilters(string collectionName)
            => SQLUtilities.GetRows("SELECT FilterId, ObjectName, FilterName, UserId FROM dbo.SavedFilters WHERE ObjectName = @collectionName AND (UserId IS NULL OR UserId = @userId) ORDER BY FilterName",
                parameters: new { collectionName, userId = GlobalVars.ConfToken.UserSecurity.UserId });

        /// <summary>
        /// SQL protected for the client, bound to an object (or property owner): only this server reads it back.
        /// </summary>
        public static string Protect(string name, string sql) => Protector(name).Protect(sql);

        /// <summary>
        /// The SQL of a protected text; a text not protected here for that name (tampered) is refused.
        /// </summary>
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

        /// <summary>
        /// " WHERE (a) AND (b)" of the conditions that are not blank, or "".
        /// </summary>
        public static string Where(params string[] conditions)
        {
            var given = conditions.Where(c => !string.IsNullOrWhiteSpace(c)).Select(c => $"({c})").ToList();
            return given.Count == 0 ? "" : " WHERE " + string.Join(" AND ", given);
        }

        /// <summary>
        /// A name (or a comma list of names when list) checked to be plain identifiers.
        /// </summary>
        public static string Id(string name, bool list = false)
            => name == null || Regex.IsMatch(name, list ? @"^\s*\w+(\s*,\s*\w+)*\s*$" : @"^\w+$") ? name : throw new LocalizedException($"Invalid name {name}");

        /// <summary>
        /// A JSON object (text or deserialised) as a dictionary of its values as text.
        /// </summary>
        public static Dictionary<string, object> Values(object json)
            => (Util.IsBlank(json) ? new JsonObject() : JsonNode.Parse(json as string ?? JsonSerializer.Serialize(json)) as JsonObject ?? new JsonObject())
                .ToDictionary(p => p.Key, p => (object)p.Value?.ToString(), StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The values of a row over others (defaults), names case-insensitive.
        /// </summary>
        public static Dictionary<string, object> Merge(IDictionary<string, object> under, IDictionary<string, object> over)
        {
            var merged = new Dictionary<string, object>(under ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
            foreach (var pair in over ?? new Dictionary<string, object>()) merged[pair.Key] = pair.Value;
            return merged;
        }

        /// <summary>
        /// The template of an object by id (dbo.ObjectTemplates), else the module's.
        /// </summary>
        public static string Template(string objectName, string templateId, Module module)
            => string.IsNullOrEmpty(templateId) ? module?["Template"]
                : SQLUtilities.GetValueSQL("SELECT Template FROM dbo.ObjectTemplates WHERE ObjectName = @objectName AND TemplateId = @templateId", parameters: new { objectName, templateId })?.ToString()
                    ?? throw new LocalizedException($"Template {templateId} not found");

        /// <summary>
        /// The SQL of an object's view (dbo.ObjectViews).
        /// </summary>
        public static string ViewSQL(string objectName, string viewName)
            => SQLUtilities.GetValueSQL("SELECT SQL FROM dbo.ObjectViews WHERE ObjectName = @objectName AND ViewName = @viewName", parameters: new { objectName, viewName })?.ToString()
                ?? throw new LocalizedException($"View {viewName} of {objectName} not found");

        private static List<Dictionary<string, object>> Run(string objectName, string cryptedSql, object filters, string select, string condition)
        {
            string sql = Unprotect(objectName, cryptedSql);
            using var dataManager = new DataManager(EntityCollection.GetDefinition(objectName)["ConnStringId"]?.ToString());
            return dataManager.Rows("SELECT " + string.Format(select, sql, Where(Module.FilterWhere(null, filters), condition)));
        }

        private static IDataProtector Protector(string name)
            => ServiceProvider.Services.GetRequiredService<IDataProtectionProvider>().CreateProtector("CryptedSql", name ?? "");
    }
}
