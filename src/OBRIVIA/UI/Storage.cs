using System.Collections.Generic;
using OBRIVIA.Data;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Key/value pairs kept per user (dbo.UserStorage).
    /// </summary>
    public static class Storage
    {
        /// <summary>
        /// Keeps the user's pairs, replacing the values of keys already kept.
        /// </summary>
        public static bool Save(Dictionary<string, string> properties, ConfToken token)
        {
            using var dataManager = new DataManager("ConfConnectionString");
            foreach (var pair in properties)
                dataManager.ExecuteNonQuery("INSERT INTO dbo.UserStorage VALUES (@userId, @key, @value) ON CONFLICT (UserId, StorageKey) DO UPDATE SET StorageValue = @value",
                    new { userId = token.UserSecurity.UserId, key = pair.Key, value = pair.Value });
            return true;
        }

        /// <summary>
        /// The user's pairs.
        /// </summary>
        public static Dictionary<string, string> Load(ConfToken token)
            => SQLUtilities.GetRows("SELECT StorageKey, StorageValue FROM dbo.UserStorage WHERE UserId = @userId", parameters: new { userId = token.UserSecurity.UserId })
                .ToDictionary(r => r["StorageKey"].ToString(), r => r["StorageValue"]?.ToString());
    }
}
