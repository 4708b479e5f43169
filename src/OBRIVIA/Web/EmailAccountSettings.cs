using System.Text.Json;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.Web
{
    /// <summary>
    /// A user's mail account (dbo.EmailAccounts): its IMAP server and sign-in, by password or by OAuth token.
    /// </summary>
    public class EmailAccountSettings
    {
        public string Email { get; set; }
        public string ImapHost { get; set; }
        public int ImapPort { get; set; }
        public bool UseSsl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// "password" or "oauth".
        /// </summary>
        public string AuthType { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime? TokenExpires { get; set; }
        public string TokenEndpoint { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        /// <summary>
        /// The user's account; null when none.
        /// </summary>
        public static EmailAccountSettings Load(string userId)
            => SQLUtilities.GetRows("SELECT * FROM dbo.EmailAccounts WHERE UserId = @userId", parameters: new { userId })
                .Select(row => JsonSerializer.Deserialize<EmailAccountSettings>(JsonSerializer.Serialize(row), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })).FirstOrDefault();
    }
}
