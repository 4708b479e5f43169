using System.Collections.Generic;
using System.Data;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.Objects
{
    /// <summary>
    /// The rows of an object (dbo.Objects) that a where picks.
    /// </summary>
    public class EntityCollection : List<EntityObject>
    {
        public EntityCollection(string objectName, string where, ConfToken token, string orderBy = null)
        {
            var definition = GetDefinition(objectName);
            using var dataManager = new DataManager(definition["ConnStringId"]?.ToString());
            string sql = $"SELECT * FROM {definition["TableName"]}" + (string.IsNullOrWhiteSpace(where) ? "" : $" WHERE {where}") + (string.IsNullOrWhiteSpace(orderBy) ? "" : $" ORDER BY {orderBy}");
            AddRange(dataManager.Rows(sql).Select(row => new EntityObject(objectName, row)));
        }

        /// <summary>
        /// The row of dbo.Objects of an object; unknown objects throw.
        /// </summary>
        public static Dictionary<string, object> GetDefinition(string objectName)
            => SQLUtilities.GetRows("SELECT * FROM dbo.Objects WHERE ObjectName = @objectName", parameters: new { objectName }).FirstOrDefault()
                ?? throw new LocalizedException($"Object {objectName} not found");
    }

    /// <summary>
    /// One row of an object, inserted, updated and deleted by its keys.
    /// </summary>
    public class EntityObject
    {
        public string ObjectName { get; }

        public Dictionary<string, object> Values { get; }

        private readonly Dictionary<string, object> definition;

        public EntityObject(string objectName, Dictionary<string, object> values = null)
        {
            ObjectName = objectName;
            definition = EntityCollection.GetDefinition(objectName);
            Values = new Dictionary<string, object>(values ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The first row of the object that the where picks; none throws.
        /// </summary>
        public EntityObject(string objectName, string where) : this(objectName)
        {
            Values = new EntityCollection(objectName, where, GlobalVars.ConfToken).FirstOrDefault()?.Values
                ?? throw new LocalizedException($"{objectName}: no row found");
        }

        public object this[string field]
        {
            get => Values.TryGetValue(field, out var value) ? value : null;
            set => Values[field] = value;
        }

        public string[] KeyFields => (definition["KeyFields"]?.ToString() ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        public string TableName => definition["TableName"].ToString();

        /// <summary>
        /// The SQL condition that picks this row by its keys.
        /// </summary>
        public string KeyWhere => string.Join(" AND ", KeyFields.Select(k => $"{k} = '{this[k]?.ToString().Replace("'", "''")}'"));

        public void Insert()
        {
            var fields = Values.Where(v => v.Value != null).ToDictionary(v => v.Key, v => v.Value);
            var row = Execute($"INSERT INTO {TableName} ({string.Join(",", fields.Keys)}) VALUES ({string.Join(",", fields.Keys.Select(k => "@" + k))}) RETURNING *", fields).FirstOrDefault();
            foreach (var pair in row) Values[pair.Key] = pair.Value;
        }

        public void Update()
        {
            var fields = Values.Where(v => !KeyFields.Contains(v.Key, StringComparer.OrdinalIgnoreCase)).ToDictionary(v => v.Key, v => v.Value);
            if (fields.Count > 0) Execute($"UPDATE {TableName} SET {string.Join(",", fields.Keys.Select(k => $"{k} = @{k}"))} WHERE {KeyWhere}", fields);
        }

        public void Delete() => Execute($"DELETE FROM {TableName} WHERE {KeyWhere}", null);

        private List<Dictionary<string, object>> Execute(string sql, Dictionary<string, object> parameters)
        {
            using var dataManager = new DataManager(definition["ConnStringId"]?.ToString());
            return dataManager.Rows(sql, parameters);
        }
    }
}
