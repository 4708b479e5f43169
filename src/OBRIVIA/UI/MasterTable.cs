using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Master tables (dbo.MasterTables): small tables of schema dbo edited row by row.
    /// </summary>
    public static class MasterTable
    {
        /// <summary>
        /// The master table's row (keys, connection, settings) and its columns.
        /// </summary>
        public static object GetSettings(string tableName)
        {
            var definition = Definition(tableName);
            definition["Columns"] = Rows(definition, "SELECT column_name AS ColumnName, data_type AS DataType, is_nullable AS Nullable FROM information_schema.columns"
                + " WHERE table_schema = 'dbo' AND table_name = lower(@tableName) ORDER BY ordinal_position", new { tableName });
            return definition;
        }

        /// <summary>
        /// The rows of the master table, by its keys.
        /// </summary>
        public static List<Dictionary<string, object>> GetTableData(string tableName)
        {
            var definition = Definition(tableName);
            return Rows(definition, $"SELECT * FROM dbo.{tableName} ORDER BY {definition["KeyFields"]}");
        }

        /// <summary>
        /// Inserts a row ({"Column": value}) and answers it.
        /// </summary>
        public static Dictionary<string, object> Insert(string tableName, object values)
        {
            var fields = List.Values(values);
            if (fields.Count == 0) throw new LocalizedException("No values to insert");
            return Rows(Definition(tableName), $"INSERT INTO dbo.{tableName} ({string.Join(",", fields.Keys.Select(k => List.Id(k)))}) VALUES ({string.Join(",", fields.Keys.Select(k => "@" + k))}) RETURNING *", fields)[0];
        }

        /// <summary>
        /// Updates the row of the keys with the values and answers it.
        /// </summary>
        public static Dictionary<string, object> Update(string tableName, object keys, object values)
        {
            var fields = List.Values(values).ToDictionary(v => "v_" + List.Id(v.Key), v => v.Value);
            if (fields.Count == 0) throw new LocalizedException("No values to update");
            var definition = Definition(tableName);
            return Rows(definition, $"UPDATE dbo.{tableName} SET {string.Join(",", fields.Keys.Select(k => $"{k[2..]} = @{k}"))} WHERE {KeyWhere(definition, keys, fields)} RETURNING *", fields).FirstOrDefault()
                ?? throw new LocalizedException("Row not found");
        }

        /// <summary>
        /// Deletes the row of the keys.
        /// </summary>
        public static bool Delete(string tableName, object keys)
        {
            var definition = Definition(tableName);
            var parameters = new Dictionary<string, object>();
            return Rows(definition, $"DELETE FROM dbo.{tableName} WHERE {KeyWhere(definition, keys, parameters)} RETURNING 1", parameters).Count > 0 ? true : throw new LocalizedException("Row not found");
        }

        private static Dictionary<string, object> Definition(string tableName)
            => SQLUtilities.GetRows("SELECT * FROM dbo.MasterTables WHERE TableName = @tableName", parameters: new { tableName }).FirstOrDefault()
                ?? throw new LocalizedException($"Master table {tableName} not found");

        /// <summary>
        /// The condition on every key field, its values added to the parameters; a missing key throws.
        /// </summary>
        private static string KeyWhere(Dictionary<string, object> definition, object keys, Dictionary<string, object> parameters)
        {
            var values = List.Values(keys);
            return string.Join(" AND ", definition["KeyFields"].ToString().Split(',', StringSplitOptions.TrimEntries).Select(k =>
            {
                parameters["k_" + k] = values.TryGetValue(k, out var value) && value != null ? value : throw new LocalizedException($"Key {k} missing");
                return $"{k} = @k_{k}";
            }));
        }

        private static List<Dictionary<string, object>> Rows(Dictionary<string, object> definition, string sql, object parameters = null)
        {
            using var dataManager = new DataManager(definition["ConnStringId"].ToString());
            return dataManager.Rows(sql, parameters);
        }
    }
}
