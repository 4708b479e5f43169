using System.Data;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using static OBRIVIA.Backend.Models.ui.EditControllerModel;

namespace OBRIVIA.UI
{
    /// <summary>Edit forms of objects, processes and reports: templates, combos, designer, dependencies.</summary>
    public static class Edit
    {
        private record Source(string Table, string Owner, string Name, string Value, Dictionary<string, object> Definition, string Conn);

        /// <summary>An object's form: properties, values (defaults when new; no keys when cloning) and template.</summary>
        public static object GetEditTemplate(string objectName, string objectWhere, string moduleName, object defaults, string templateId, bool clone)
        {
            var entity = string.IsNullOrWhiteSpace(objectWhere) ? null : new EntityObject(objectName, objectWhere);
            if (clone) foreach (string key in entity?.KeyFields ?? []) entity.Values.Remove(key);
            string template = List.Template(objectName, templateId, string.IsNullOrEmpty(moduleName) ? null : new Module(moduleName));
            return Form(Of("object", objectName), entity?.Values, defaults, entity?.Values, entity == null || clone, template);
        }

        /// <summary>The form of a report's parameters.</summary>
        public static object GetReportParamsTemplate(string objectName, string objectWhere, string moduleName, string reportName, object defaults)
            => Form(Of("report", reportName), null, defaults, Module.CurrentRow(objectName, objectWhere), true);

        /// <summary>The form of a process's parameters.</summary>
        public static object GetProcessParamsTemplate(string objectName, string objectWhere, string moduleName, string processName, object defaults)
            => Form(Of("process", processName), null, defaults, Module.CurrentRow(objectName, objectWhere), true);

        /// <summary>A page of a combo's rows whose text contains the value.</summary>
        public static List<Dictionary<string, object>> GetComboData(string mode, string objectName, string propertyName, string cryptedSql, string cryptedFilter, object value, int page, string additionalWhere)
        {
            var (s, sql, _, display) = Combo(mode, objectName, propertyName, cryptedSql, cryptedFilter, additionalWhere, null);
            return SQLUtilities.GetRows($"{sql} AND {display}::text ILIKE @like LIMIT 50 OFFSET {page * 50}", s.Conn, new { like = $"%{value}%" });
        }

        /// <summary>The text of a combo's value.</summary>
        public static string GetComboText(string mode, string objectName, string propertyName, string cryptedSql, string cryptedFilter, string value, int page, string additionalWhere, string sqlValueField)
        {
            var (s, sql, valueField, display) = Combo(mode, objectName, propertyName, cryptedSql, cryptedFilter, additionalWhere, sqlValueField);
            return SQLUtilities.GetValueSQL($"SELECT {display} FROM ({sql}) AS ComboText WHERE {valueField}::text = @value", s.Conn, new { value })?.ToString();
        }

        /// <summary>The row of a view whose value field holds the value.</summary>
        public static Dictionary<string, object> GetComboTextByView(string objectName, string viewName, string valueField, object value)
            => ViewRows(objectName, viewName, $" WHERE {List.Id(valueField)}::text = @value", new { value = $"{value}" }).FirstOrDefault();

        /// <summary>A page of a view's rows whose display field contains the value.</summary>
        public static List<Dictionary<string, object>> GetComboDataView(string objectName, string viewName, string displayField, object value, int page, string pageSize, string additionalWhere,
            string sqlFilter, string cnnString, bool hasSecurityObject)
        {
            int size = int.Parse(pageSize) is int given and > 0 ? given : 50;
            return ViewRows(objectName, viewName, $"{List.Where(Util.IsBlank(value) ? null : $"{List.Id(displayField)}::text ILIKE @like", List.Condition(additionalWhere), List.Condition(sqlFilter))} LIMIT {size} OFFSET {page * size}", new { like = $"%{value}%" });
        }

        /// <summary>Stores properties' positions and sizes.</summary>
        public static bool ResizeProperties(string mode, List<PropertyLayout> properties)
        {
            foreach (var property in properties ?? [])
            {
                var s = Of(mode, property.ObjectName);
                SQLUtilities.ExecuteNonQuery($"UPDATE {s.Table} SET PositionX = @PositionX, PositionY = @PositionY, Width = @Width, Height = @Height WHERE {s.Owner} = @ObjectName AND {s.Name} = @PropertyName", parameters: property);
            }
            return true;
        }

        /// <summary>Inserts a separator; answers its name.</summary>
        public static string InsertSeparator(string mode, string name, string propertyName, bool above) => InsertRow(mode, name, propertyName, above, "separator");

        /// <summary>Inserts a placeholder; answers its name.</summary>
        public static string InsertPlaceHolder(string mode, string name, string propertyName, bool above) => InsertRow(mode, name, propertyName, above, "placeholder");

        /// <summary>The table's columns with no property yet.</summary>
        public static List<NewProperty> GetNewProperties(string objectName)
        {
            var s = Of("object", objectName);
            var existing = Properties(s).Select(p => p["PropertyName"].ToString()).ToHashSet(StringComparer.OrdinalIgnoreCase);
            return Columns(s).Cast<DataColumn>().Where(c => !existing.Contains(c.ColumnName)).Select(c => new NewProperty { PropertyName = c.ColumnName, Type = TypeOf(c) }).ToList();
        }

        /// <summary>Adds a column to the object's table and its property.</summary>
        public static Dictionary<string, object> AddNewFields(string objectName, string fieldName, string fieldType, string tableName)
        {
            var s = Of("object", objectName);
            if (!Regex.IsMatch(fieldType ?? "", @"^\w+( \w+)?(\(\d+(,\d+)?\))?$")) throw new LocalizedException($"Invalid type {fieldType}");
            SQLUtilities.ExecuteNonQuery($"ALTER TABLE {s.Definition["TableName"]} ADD COLUMN {List.Id(fieldName)} {fieldType}", s.Conn);
            return AddProperty(objectName, fieldName, fieldName, TypeOf(Columns(s)[fieldName]), 0);
        }

        /// <summary>Adds a property with no column.</summary>
        public static Dictionary<string, object> AddNewDetachedProperty(string objectName, string propertyName, string propertyLabel)
            => AddProperty(objectName, propertyName, propertyLabel, "text", 1);

        /// <summary>Adds properties for columns; answers how many.</summary>
        public static int AddNewProperties(string objectName, List<NewProperty> properties)
            => (properties ?? []).Select(p => AddProperty(objectName, p.PropertyName, p.Descrip ?? p.PropertyName, p.Type ?? "text", 0)).ToList().Count;

        /// <summary>The changes that the dependencies of every property set.</summary>
        public static List<Dictionary<string, object>> ProcessAllDependencies(string objectName, string processName, string reportName, bool isNew, bool isView, object properties)
        {
            var s = Of(objectName, processName, reportName);
            var values = List.Values(properties);
            return Properties(s).SelectMany(p => Apply(s, p["Dependencies"], values, isNew && !isView)).ToList();
        }

        /// <summary>The dependencies' changes of each row of a list.</summary>
        public static object ProcessAllListDependencies(List<ObjectRowDependency> objectRowDependency)
            => (objectRowDependency ?? []).Select(row => new { row.RowId, Changes = ProcessAllDependencies(row.ObjectName, null, null, false, false, row.Properties) }).ToList();

        /// <summary>The changes that a change of one property sets.</summary>
        public static List<Dictionary<string, object>> ProcessDependencies(string objectName, string processName, string reportName, string propertyName, object properties)
        {
            var s = Of(objectName, processName, reportName);
            return Apply(s, Property(s, propertyName)["Dependencies"], List.Values(properties), true);
        }

        /// <summary>The changes that a change of a search form's property sets.</summary>
        public static List<Dictionary<string, object>> ProcessFilterDependencies(string searchId, string objectName, string propertyObjectName, string propertyName, object properties)
            => Apply(Of("object", objectName), SQLUtilities.GetValueSQL("SELECT Dependencies FROM dbo.FilterDependencies WHERE SearchId = @searchId AND ObjectName IN (@objectName, @propertyObjectName) AND PropertyName = @propertyName",
                parameters: new { searchId = searchId ?? "", objectName, propertyObjectName, propertyName }), List.Values(properties), true);

        /// <summary>Checks a value: required, then ValidatorSQL (a message when wrong).</summary>
        public static object ValidateProperty(string objectName, string processName, string reportName, string propertyName, object properties)
        {
            var s = Of(objectName, processName, reportName);
            var property = Property(s, propertyName);
            var values = List.Values(properties);
            string message = $"{property["Required"]}" == "1" && Util.IsBlank(values.GetValueOrDefault(propertyName)) ? $"{property["Descrip"] ?? propertyName} is required"
                : Util.IsBlank(property["ValidatorSQL"]) ? null : SQLUtilities.GetValueSQL(Module.Fill(property["ValidatorSQL"].ToString(), values, true), s.Conn)?.ToString();
            return new { Valid = Util.IsBlank(message), Message = message };
        }

        /// <summary>Stores a property's dependencies (a JSON array of rules).</summary>
        public static bool SaveDependenciesConfig(string objectName, string processName, string reportName, string propertyName, object dependencies)
        {
            var s = Of(objectName, processName, reportName);
            return SQLUtilities.ExecuteNonQuery($"UPDATE {s.Table} SET Dependencies = @rules WHERE {s.Owner} = @owner AND {s.Name} = @propertyName",
                parameters: new { rules = dependencies?.ToString(), owner = s.Value, propertyName }) > 0 ? true : throw new LocalizedException($"Property {propertyName} not found");
        }

        /// <summary>Stores the dependencies of a search form's property.</summary>
        public static bool SaveFilterDependenciesConfig(string searchId, string objectName, string propertyName, object dependencies)
            => SQLUtilities.ExecuteNonQuery("INSERT INTO dbo.FilterDependencies VALUES (@searchId, @objectName, @propertyName, @rules) ON CONFLICT (SearchId, ObjectName, PropertyName) DO UPDATE SET Dependencies = excluded.Dependencies",
                parameters: new { searchId = searchId ?? "", objectName, propertyName, rules = dependencies?.ToString() }) > 0;

        /// <summary>An object's definition and properties.</summary>
        public static object GetEditConfig(string objectName) => Config(Of("object", objectName));

        /// <summary>A process's definition and parameters.</summary>
        public static object GetProcessParamsConfig(string processName) => Config(Of("process", processName));

        /// <summary>A report's definition and parameters.</summary>
        public static object GetReportParamsConfig(string reportName) => Config(Of("report", reportName));

        /// <summary>A property as stored.</summary>
        public static Dictionary<string, object> GetPropertyBasicConfig(string objectName, string propertyName) => Property(Of("object", objectName), propertyName);

        private static Source Of(string mode, string name)
        {
            var (table, owner, ownerTable) = mode?.ToLower() switch { "process" => ("ProcessParams", "ProcessName", "Processes"), "report" => ("ReportParams", "ReportName", "Reports"), _ => ("ObjectProperties", "ObjectName", "Objects") };
            var definition = SQLUtilities.GetRows($"SELECT * FROM dbo.{ownerTable} WHERE {owner} = @name", parameters: new { name }).FirstOrDefault() ?? throw new LocalizedException($"{owner[..^4]} {name} not found");
            return new Source("dbo." + table, owner, table == "ObjectProperties" ? "PropertyName" : "ParamName", name, definition, definition.GetValueOrDefault("ConnStringId")?.ToString() ?? "DataConnectionString");
        }

        private static Source Of(string objectName, string processName, string reportName)
            => !string.IsNullOrEmpty(processName) ? Of("process", processName) : !string.IsNullOrEmpty(reportName) ? Of("report", reportName) : Of("object", objectName);

        private static List<Dictionary<string, object>> Properties(Source s, string propertyName = null)
            => SQLUtilities.GetRows($"SELECT * FROM {s.Table} WHERE {s.Owner} = @owner AND (@property::text IS NULL OR {s.Name} = @property) ORDER BY PositionY, PositionX, OrderNum",
                parameters: new { owner = s.Value, property = propertyName });

        private static Dictionary<string, object> Property(Source s, string propertyName)
            => Properties(s, propertyName ?? "").FirstOrDefault() ?? throw new LocalizedException($"Property {propertyName} not found");

        private static object Config(Source s) => new { s.Definition, Properties = Properties(s) };

        private static object Form(Source s, Dictionary<string, object> row, object defaults, Dictionary<string, object> context, bool isNew, string template = null)
        {
            var properties = Properties(s);
            var values = properties.ToDictionary(p => p[s.Name].ToString(), p => (object)(!isNew || Util.IsBlank(p["DefaultValue"]) ? null : Module.Fill(p["DefaultValue"].ToString(), context)));
            values = List.Merge(List.Merge(values, List.Values(defaults)), row);
            foreach (var p in properties)
            {
                if (!Util.IsBlank(p["SQL"])) p["CryptedSql"] = List.Protect(s.Value, Module.Fill(p["SQL"].ToString(), values, true));
                p.Remove("SQL");
                p.Remove("ValidatorSQL");
                p.Remove("Dependencies");
            }
            return new { IsNew = isNew, Properties = properties, Values = values, Html = template == null ? null : Module.Fill(template, values) };
        }

        private static (Source, string, string, string) Combo(string mode, string objectName, string propertyName, string cryptedSql, string cryptedFilter, string additionalWhere, string valueField)
        {
            var s = Of(mode, objectName);
            var property = string.IsNullOrEmpty(propertyName) ? null : Property(s, propertyName);
            string sql = !string.IsNullOrEmpty(cryptedSql) ? List.Unprotect(objectName, cryptedSql)
                : Module.Fill(property?["SQL"]?.ToString() ?? throw new LocalizedException($"Property {propertyName} has no SQL"), null, true);
            string where = List.Where("TRUE", string.IsNullOrEmpty(cryptedFilter) ? null : List.Unprotect(objectName, cryptedFilter), List.Condition(additionalWhere));
            return (s, $"SELECT * FROM ({sql}) AS ComboRows{where}",
                List.Id(valueField ?? property?["ValueField"]?.ToString() ?? "Value"), List.Id(property?["DisplayField"]?.ToString() ?? "Text"));
        }

        internal static List<Dictionary<string, object>> ViewRows(string objectName, string viewName, string where, object parameters)
            => SQLUtilities.GetRows($"SELECT * FROM ({List.ViewSQL(objectName, viewName)}) AS ViewRows{where}", Of("object", objectName).Conn, parameters);

        private static List<Dictionary<string, object>> Apply(Source s, object rules, Dictionary<string, object> values, bool setValues)
        {
            using var dataManager = new DataManager(s.Conn);
            return JsonNode.Parse(Util.IsBlank(rules) ? "[]" : rules.ToString(), new JsonNodeOptions { PropertyNameCaseInsensitive = true }).AsArray().Select(rule =>
            {
                string property = rule["PropertyName"]?.ToString();
                var change = new Dictionary<string, object> { ["PropertyName"] = property };
                string Sql(string key) => rule[key] == null ? null : Module.Fill(rule[key].ToString(), values, true);
                if (setValues && Sql("ValueSQL") is string valueSql) values[property] = change["Value"] = dataManager.ExecuteScalar(valueSql);
                if (Sql("VisibleSQL") is string visibleSql) change["Visible"] = Convert.ToBoolean(dataManager.ExecuteScalar(visibleSql));
                if (Sql("ComboSQL") is string comboSql) change["CryptedSql"] = List.Protect(s.Value, comboSql);
                return change;
            }).ToList();
        }

        private static Dictionary<string, object> AddProperty(string objectName, string propertyName, string descrip, string type, int detached)
        {
            int added = SQLUtilities.ExecuteNonQuery("INSERT INTO dbo.ObjectProperties (ObjectName, PropertyName, Descrip, Type, Detached, PositionY) SELECT @objectName::text, @propertyName, @descrip, @type, @detached,"
                + " coalesce(max(PositionY), -1) + 1 FROM dbo.ObjectProperties WHERE ObjectName = @objectName ON CONFLICT DO NOTHING", parameters: new { objectName, propertyName = List.Id(propertyName ?? ""), descrip, type, detached });
            return added > 0 ? Property(Of("object", objectName), propertyName) : throw new LocalizedException($"Property {propertyName} exists");
        }

        private static string InsertRow(string mode, string name, string propertyName, bool above, string type)
        {
            var s = Of(mode, name);
            int y = Convert.ToInt32(Property(s, propertyName)["PositionY"]) + (above ? 0 : 1);
            string newName = type + Guid.NewGuid().ToString("N")[..8];
            SQLUtilities.ExecuteNonQuery($"UPDATE {s.Table} SET PositionY = PositionY + 1 WHERE {s.Owner} = @name AND PositionY >= @y;"
                + $" INSERT INTO {s.Table} ({s.Owner}, {s.Name}, Type, PositionY) VALUES (@name, @newName, @type, @y)", parameters: new { name, newName, type, y });
            return newName;
        }

        private static DataColumnCollection Columns(Source s) => List.Columns(s.Definition["TableName"].ToString(), s.Conn);

        private static string TypeOf(DataColumn column)
            => Type.GetTypeCode(column.DataType) switch { >= TypeCode.Int16 and <= TypeCode.UInt64 => "int", >= TypeCode.Single and <= TypeCode.Decimal => "decimal", TypeCode.Boolean => "bool", TypeCode.DateTime => "date", _ => column.DataType == typeof(DateOnly) ? "date" : "text" };
    }
}
