using System.Collections.Generic;
using System.Data;
using OBRIVIA.Data;

namespace OBRIVIA.Utilities.SQL
{
    /// <summary>
    /// One-line access to the configuration database.
    /// </summary>
    public static class SQLUtilities
    {
        public static object GetValueSQL(string sql, string connStringId = "ConfConnectionString", object parameters = null)
        {
            using var dataManager = new DataManager(connStringId);
            return dataManager.ExecuteScalar(sql, parameters);
        }

        public static DataTable ExecuteSqlToDataTable(string sql, string connStringId = "ConfConnectionString", object parameters = null)
        {
            using var dataManager = new DataManager(connStringId);
            return dataManager.DataTable(sql, parameters);
        }

        public static int ExecuteNonQuery(string sql, string connStringId = "ConfConnectionString", object parameters = null)
        {
            using var dataManager = new DataManager(connStringId);
            return dataManager.ExecuteNonQuery(sql, parameters);
        }

        public static List<Dictionary<string, object>> GetRows(string sql, string connStringId = "ConfConnectionString", object parameters = null)
            => ToRows(ExecuteSqlToDataTable(sql, connStringId, parameters));

        /// <summary>
        /// The rows of a table as dictionaries (names case-insensitive), as they go out as JSON; dates and times as DateTime and TimeSpan.
        /// </summary>
        public static List<Dictionary<string, object>> ToRows(DataTable table)
            => table.Rows.Cast<DataRow>().Select(ToDictionary).ToList();

        public static Dictionary<string, object> ToDictionary(DataRow row)
            => row.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => row[c] switch
            {
                DBNull => null,
                DateOnly date => date.ToDateTime(TimeOnly.MinValue),
                TimeOnly time => time.ToTimeSpan(),
                var value => value
            }, StringComparer.OrdinalIgnoreCase);
    }
}
