using System.Collections.Generic;
using System.Data;
using Npgsql;
using NpgsqlTypes;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.Data
{
    /// <summary>
    /// ADO.NET access to a configured database (PostgreSQL, through Npgsql).
    /// </summary>
    public class DataManager : IDisposable
    {
        private readonly NpgsqlConnection connection;
        private NpgsqlTransaction transaction;

        /// <summary>
        /// Opens the database of a connection string id of the configuration (or a connection string itself).
        /// </summary>
        public DataManager(string connStringId, bool useTransaction = false)
        {
            string connectionString = connStringId.Contains('=') ? connStringId : Config.Configuration.GetConnectionString(string.IsNullOrEmpty(connStringId) ? "DataConnectionString" : connStringId);
            connection = new NpgsqlConnection(connectionString);
            connection.Open();
            if (useTransaction) transaction = connection.BeginTransaction();
        }

        /// <summary>
        /// Runs a query; parameters are @names, given by an anonymous object or a dictionary.
        /// </summary>
        public DataTable DataTable(string sql, object parameters = null)
        {
            var table = new DataTable();
            Run(() => new NpgsqlDataAdapter(Command(sql, parameters)).Fill(table));
            return table;
        }

        /// <summary>
        /// Runs a query and answers its rows as dictionaries.
        /// </summary>
        public List<Dictionary<string, object>> Rows(string sql, object parameters = null) => SQLUtilities.ToRows(DataTable(sql, parameters));

        public object ExecuteScalar(string sql, object parameters = null)
        {
            object value = Run(() => Command(sql, parameters).ExecuteScalar());
            return value == DBNull.Value ? null : value;
        }

        public int ExecuteNonQuery(string sql, object parameters = null) => Run(() => Command(sql, parameters).ExecuteNonQuery());

        public void Commit()
        {
            transaction?.Commit();
            transaction = null;
        }

        public void Close()
        {
            transaction?.Rollback();
            transaction = null;
            connection.Dispose();
        }

        public void Dispose() => Close();

        /// <summary>
        /// Runs a command; an error of the database (mostly from what a user typed) is raised with its message, to be shown.
        /// </summary>
        private static T Run<T>(Func<T> command)
        {
            try { return command(); }
            catch (PostgresException e) { throw new LocalizedException(e.MessageText, inner: e); }
        }

        private NpgsqlCommand Command(string sql, object parameters)
        {
            var command = new NpgsqlCommand(sql, connection, transaction);
            var values = parameters as IDictionary<string, object> ?? parameters?.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(parameters));
            foreach (var pair in values ?? new Dictionary<string, object>())
            {
                // Strings go untyped, so the server casts them to the column's type.
                command.Parameters.Add(pair.Value is string
                    ? new NpgsqlParameter(pair.Key, NpgsqlDbType.Unknown) { Value = pair.Value }
                    : new NpgsqlParameter(pair.Key, pair.Value ?? DBNull.Value));
            }
            return command;
        }
    }
}
