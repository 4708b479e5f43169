using System.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
    /// <summary>Master tables (dbo.MasterTables) edited row by row.</summary>
    public static class MasterTable
    {
        /// <summary>The master table's row and its columns.</summary>
        public static object GetSettings(string tableName)
        {
            var definition = Definition(tableName);
            definition["Columns"] = List.Columns("dbo." + tableName, definition["ConnStringId"].ToString()).Cast<DataColumn>().Select(c => new { c.ColumnName, DataType = c.DataType.Name });
            return definition;
        }

        /// <summary>The rows of the master table.</summary>
        public static List<Dictionary<string, object>> GetTableData(string tableName)
        {
            var definition = Definition(tableName);
            return Rows(definition, $"SELECT * FROM dbo.{tableName} ORDER BY {definition["KeyFields"]}");
        }

        /// <summary>Inserts a row and answers it.</summary>
        public static Dictionary<string, object> Insert(string tableName, object values)
        {
            var fields = List.Values(values);
            return Rows(Definition(tableName), $"INSERT INTO dbo.{tableName} ({string.Join(",", fields.Keys.Select(k => List.Id(k)))}) VALUES ({string.Join(",", fields.Keys.Select(k => "@" + k))}) RETURNING *", fields)[0];
        }

        /// <summary>Updates the row of the keys and answers it.</summary>
        public static Dictionary<string, object> Update(string tableName, object keys, object values)
        {
            var fields = List.Values(values);
            return ByKeys(tableName, keys, fields.ToDictionary(v => "v_" + v.Key, v => v.Value), $"UPDATE dbo.{tableName} SET {string.Join(",", fields.Keys.Select(k => $"{List.Id(k)} = @v_{k}"))}");
        }

        /// <summary>Deletes the row of the keys.</summary>
        public static bool Delete(string tableName, object keys) => ByKeys(tableName, keys, [], $"DELETE FROM dbo.{tableName}") != null;

        private static Dictionary<string, object> Definition(string tableName)
            => SQLUtilities.GetRows("SELECT * FROM dbo.MasterTables WHERE TableName = @tableName", parameters: new { tableName }).FirstOrDefault()
                ?? throw new LocalizedException($"Master table {tableName} not found");

        private static Dictionary<string, object> ByKeys(string tableName, object keys, Dictionary<string, object> parameters, string sql)
        {
            var definition = Definition(tableName);
            var values = List.Values(keys);
            string where = string.Join(" AND ", definition["KeyFields"].ToString().Split(',', StringSplitOptions.TrimEntries).Select(k => { parameters["k_" + k] = values.GetValueOrDefault(k); return $"{k} = @k_{k}"; }));
            return Rows(definition, $"{sql} WHERE {where} RETURNING *", parameters).FirstOrDefault() ?? throw new LocalizedException("Row not found");
        }

        private static List<Dictionary<string, object>> Rows(Dictionary<string, object> definition, string sql, object parameters = null)
            => SQLUtilities.GetRows(sql, definition["ConnStringId"].ToString(), parameters);
    }
}
