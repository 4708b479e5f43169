using System.Collections.Generic;
using System.Data;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.Web
{
    /// <summary>
    /// The patterns of a list of dbo.BlackList that no action argument may match.
    /// </summary>
    public class BlackList
    {
        private readonly string listName;

        public string LastError { get; private set; }

        public BlackList(string listName) => this.listName = listName;

        /// <summary>
        /// False when an argument matches a pattern of the list; LastError says which.
        /// </summary>
        public bool Check(string method, IDictionary<string, object> parameters)
        {
            var patterns = SQLUtilities.ExecuteSqlToDataTable("SELECT Pattern FROM dbo.BlackList WHERE ListName = @listName", parameters: new { listName }).Rows.Cast<DataRow>().Select(r => r["Pattern"].ToString()).ToList();
            foreach (var parameter in parameters ?? new Dictionary<string, object>())
            {
                string value = JsonSerializer.Serialize(parameter.Value, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
                string pattern = patterns.FirstOrDefault(p => Regex.IsMatch(value, p, RegexOptions.IgnoreCase));
                if (pattern != null)
                {
                    LastError = $"{method} {parameter.Key} matches '{pattern}' of {listName}";
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Logs the requests that a blacklist stopped.
    /// </summary>
    public static class Sentinel
    {
        public enum eErrorSeverity { ESCritical, ESWarning }

        public static void logBlackListErrors(string method, IDictionary<string, object> parameters, eErrorSeverity severity, string userName, string userId, string lastError)
        {
            SQLUtilities.ExecuteNonQuery("INSERT INTO dbo.Logs (LogType, Source, Message, UserName, UserId) VALUES (@type, 'Sentinel', @message, @userName, @userId)",
                parameters: new { type = severity.ToString(), message = lastError + " " + JsonSerializer.Serialize(parameters), userName, userId });
        }
    }
}
