using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>
    /// A module of dbo.Modules: its SQL and template, filled from the current row and the user.
    /// </summary>
    public class Module
    {
        public Dictionary<string, object> Row { get; }

        /// <summary>
        /// The module's type-specific settings (its JSON text).
        /// </summary>
        public JsonObject Settings { get; }

        public Module(string moduleName)
        {
            Row = SQLUtilities.GetRows("SELECT * FROM dbo.Modules WHERE ModuleName = @moduleName", parameters: new { moduleName }).FirstOrDefault()
                ?? throw new LocalizedException($"Module {moduleName} not found");
            Settings = JsonNode.Parse(Row["Settings"]?.ToString() is string s && s != "" ? s : "{}").AsObject();
        }

        public string this[string field] => Row.TryGetValue(field, out var value) ? value?.ToString() : null;

        /// <summary>
        /// The current row of an object (by its where), empty when none.
        /// </summary>
        public static Dictionary<string, object> CurrentRow(string objectName, string objectWhere)
            => string.IsNullOrWhiteSpace(objectName) || string.IsNullOrWhiteSpace(objectWhere) ? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                : new EntityCollection(objectName, objectWhere, GlobalVars.ConfToken).FirstOrDefault()?.Values ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Fills the {{Field}} placeholders from the row, then from the user ({{UserId}}, {{UserName}}, {{RoleId}}, {{CultureId}}); in SQL, quotes are doubled.
        /// </summary>
        public static string Fill(string template, IDictionary<string, object> row, bool sql = false)
        {
            var user = GlobalVars.ConfToken.UserSecurity;
            var userValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["UserId"] = user.UserId, ["UserName"] = user.UserName, ["RoleId"] = user.RoleId, ["CultureId"] = user.CultureId };
            return Regex.Replace(template ?? "", @"\{\{(\w+)\}\}", m =>
            {
                object value = row != null && row.TryGetValue(m.Groups[1].Value, out var v) ? v : userValues.GetValueOrDefault(m.Groups[1].Value);
                string text = value is DateTime date ? date.ToString("yyyy-MM-dd HH:mm:ss") : value?.ToString() ?? "";
                return sql ? text.Replace("'", "''") : text;
            });
        }

        /// <summary>
        /// Runs the module's SQL, filled from the row, with an additional where around it, on its object's connection.
        /// </summary>
        public List<Dictionary<string, object>> GetRows(IDictionary<string, object> row, string additionalWhere = null)
        {
            string sql = Fill(this["SQL"], row, true);
            if (!string.IsNullOrWhiteSpace(additionalWhere)) sql = $"SELECT * FROM ({sql}) AS ModuleRows WHERE {additionalWhere}";
            string objectName = this["ObjectName"];
            using var dataManager = new DataManager(string.IsNullOrEmpty(objectName) ? "DataConnectionString" : EntityCollection.GetDefinition(objectName)["ConnStringId"]?.ToString());
            return dataManager.Rows(sql);
        }

        /// <summary>
        /// The SQL condition of a saved search (dbo.SavedFilters) and of filter values ({"Field": value}, equalities ANDed); empty when neither.
        /// </summary>
        public static string FilterWhere(string searchId, object filterValues)
        {
            var conditions = new List<string>();
            if (!string.IsNullOrWhiteSpace(searchId))
                conditions.Add("(" + (SQLUtilities.GetValueSQL("SELECT FilterSQL FROM dbo.SavedFilters WHERE FilterId = @searchId", parameters: new { searchId })?.ToString()
                    ?? throw new LocalizedException($"Search {searchId} not found")) + ")");
            string json = filterValues as string ?? (filterValues == null ? null : JsonSerializer.Serialize(filterValues));
            if (!string.IsNullOrWhiteSpace(json) && JsonNode.Parse(json) is JsonObject values)
                foreach (var pair in values.Where(v => Regex.IsMatch(v.Key, @"^\w+$") && v.Value != null && v.Value.ToString() != ""))
                    conditions.Add($"{pair.Key} = '{pair.Value.ToString().Replace("'", "''")}'");
            return string.Join(" AND ", conditions);
        }
    }
}
