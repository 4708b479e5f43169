using System.Net;
using System.Text.Json.Nodes;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>
    /// The current user's mail account (GlobalVars.ConfToken.UserSecurity.EmailAccountSettings) read over IMAP; downloaded mails are kept in dbo.Mails.
    /// </summary>
    public class Mail
    {
        private static string UserId => GlobalVars.ConfToken.UserSecurity.UserId;

        /// <summary>
        /// A mail module's settings, filled from the current row of its object, and the account it reads.
        /// </summary>
        public static object GetMailConfig(string moduleName, string pageName, string objectName, string objectWhere)
        {
            var module = new Module(moduleName);
            var account = GlobalVars.ConfToken.UserSecurity.EmailAccountSettings;
            return new { Title = module["Title"], Settings = JsonNode.Parse(Module.Fill(module["Settings"] ?? "{}", Module.CurrentRow(objectName, objectWhere))), account?.Email, account?.AuthType };
        }

        /// <summary>
        /// The account's folders with their mail and unread counts.
        /// </summary>
        public static List<object> GetMailFolders() => Imap(client => client.GetFolders(client.PersonalNamespaces[0]).Select(folder =>
        {
            folder.Status(StatusItems.Count | StatusItems.Unread);
            return (object)new { folder.Name, folder.FullName, folder.Count, folder.Unread };
        }).ToList());

        /// <summary>
        /// The newest mails of a folder (below the uid when one is given) that the filters pick, read from the server.
        /// </summary>
        public static List<object> GetMails(uint uid, int pageSize, string folder, bool? seen, string mailAddress, string subject, string body, DateTime? mailDateMin, DateTime? mailDateMax) => Imap(client =>
        {
            SearchQuery query = uid > 1 ? SearchQuery.Uids(new UniqueIdRange(UniqueId.MinValue, new UniqueId(uid - 1))) : SearchQuery.All;
            if (seen != null) query = query.And(seen.Value ? SearchQuery.Seen : SearchQuery.NotSeen);
            if (!string.IsNullOrEmpty(mailAddress)) query = query.And(SearchQuery.FromContains(mailAddress).Or(SearchQuery.ToContains(mailAddress)));
            if (!string.IsNullOrEmpty(subject)) query = query.And(SearchQuery.SubjectContains(subject));
            if (!string.IsNullOrEmpty(body)) query = query.And(SearchQuery.BodyContains(body));
            if (mailDateMin != null) query = query.And(SearchQuery.SentSince(mailDateMin.Value));
            if (mailDateMax != null) query = query.And(SearchQuery.SentBefore(mailDateMax.Value.Date.AddDays(1)));
            return Newest(client, folder, query, pageSize).Select(mail => (object)new
            {
                Uid = mail.UniqueId.Id, From = mail.Envelope.From.ToString(), To = mail.Envelope.To.ToString(), mail.Envelope.Subject, mail.Envelope.Date, Seen = mail.Flags.Value.HasFlag(MessageFlags.Seen)
            }).ToList();
        });

        /// <summary>
        /// Downloads the newest mails of a folder into dbo.Mails (known ones update their seen flag); answers how many.
        /// </summary>
        public static int DownloadMails(string folder, int pageSize) => Imap(client =>
        {
            var mails = Newest(client, folder, SearchQuery.All, pageSize);
            foreach (var mail in mails)
            {
                var message = client.GetFolder(folder ?? "INBOX").GetMessage(mail.UniqueId);
                SQLUtilities.ExecuteNonQuery(@"INSERT INTO dbo.Mails (UserId, Folder, Uid, FromAddress, ToAddress, Subject, Body, HtmlBody, MailDate, Seen)
                    VALUES (@userId, @folder, @uid, @from, @to, @subject, @body, @htmlBody, @mailDate, @seen) ON CONFLICT (UserId, Folder, Uid) DO UPDATE SET Seen = EXCLUDED.Seen",
                    parameters: new { userId = UserId, folder = folder ?? "INBOX", uid = (long)mail.UniqueId.Id, from = message.From.ToString(), to = message.To.ToString(), message.Subject,
                        body = message.TextBody, htmlBody = message.HtmlBody, mailDate = message.Date.UtcDateTime.ToString("s"), seen = mail.Flags.Value.HasFlag(MessageFlags.Seen) });
            }
            return mails.Count;
        });

        /// <summary>
        /// A page of the headers of a folder's downloaded mails that the filters pick, newest first, each with the total.
        /// </summary>
        public static List<Dictionary<string, object>> GetMailHeaders(int page, int pageSize, string folder, bool? seen, string mailAddress, string subject, string body, DateTime? mailDateMin, DateTime? mailDateMax)
            => SQLUtilities.GetRows(@"SELECT MailId, Uid, FromAddress, ToAddress, Subject, MailDate, Seen, COUNT(*) OVER () AS Total FROM dbo.Mails WHERE UserId = @userId AND Folder = @folder
                AND Seen = COALESCE(@seen::boolean, Seen) AND concat(FromAddress, ' ', ToAddress) ILIKE concat('%', @mailAddress::text, '%') AND concat(Subject) ILIKE concat('%', @subject::text, '%')
                AND concat(Body) ILIKE concat('%', @body::text, '%') AND MailDate >= COALESCE(@mailDateMin::timestamp, '-infinity') AND MailDate < COALESCE(@mailDateMax::timestamp + interval '1 day', 'infinity')
                ORDER BY MailDate DESC LIMIT @pageSize OFFSET @offset",
                parameters: new { userId = UserId, folder = folder ?? "INBOX", seen, mailAddress, subject, body, mailDateMin, mailDateMax, pageSize, offset = (Math.Max(page, 1) - 1) * pageSize });

        /// <summary>
        /// A downloaded mail by its id, its body as text or, in mode "html", as HTML.
        /// </summary>
        public static Dictionary<string, object> GetMail(int messageId, string mode)
        {
            var mail = SQLUtilities.GetRows("SELECT * FROM dbo.Mails WHERE MailId = @messageId AND UserId = @userId", parameters: new { messageId, userId = UserId }).FirstOrDefault()
                ?? throw new LocalizedException($"Mail {messageId} not found");
            if (mode == "html") mail["Body"] = mail["HtmlBody"] ?? $"<pre>{WebUtility.HtmlEncode(mail["Body"]?.ToString())}</pre>";
            mail.Remove("HtmlBody");
            return mail;
        }

        /// <summary>
        /// The unread count of a folder (the inbox when none is given).
        /// </summary>
        public static int GetMailBadgeValue(string folder) => Imap(client =>
        {
            var mailFolder = client.GetFolder(string.IsNullOrEmpty(folder) ? "INBOX" : folder);
            mailFolder.Status(StatusItems.Unread);
            return mailFolder.Unread;
        });

        /// <summary>
        /// Whether the account's OAuth token is still valid; an account signed in by password needs none.
        /// </summary>
        public static bool checkMailToken(EmailAccountSettings account, string userId)
            => (account ?? throw new LocalizedException("You have no mail account")).AuthType != "oauth" || (account.AccessToken != null && account.TokenExpires > DateTime.UtcNow);

        /// <summary>
        /// Renews the account's OAuth token with its refresh token at the account's token endpoint and keeps it.
        /// </summary>
        public static bool refreshMailToken(EmailAccountSettings account, string userId)
        {
            if ((account ?? throw new LocalizedException("You have no mail account")).AuthType != "oauth") return true;
            var form = new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = account.RefreshToken, ["client_id"] = account.ClientId, ["client_secret"] = account.ClientSecret };
            var response = new HttpClient().PostAsync(account.TokenEndpoint, new FormUrlEncodedContent(form)).ContinueWith(task => task.IsCompletedSuccessfully ? task.Result : null).Result;
            if (response?.IsSuccessStatusCode != true) throw new LocalizedException("The mail token could not be renewed");
            var token = JsonNode.Parse(response.Content.ReadAsStringAsync().Result);
            SQLUtilities.ExecuteNonQuery("UPDATE dbo.EmailAccounts SET AccessToken = @accessToken, RefreshToken = COALESCE(@refreshToken, RefreshToken), TokenExpires = @expires WHERE UserId = @userId",
                parameters: new { accessToken = token["access_token"].ToString(), refreshToken = token["refresh_token"]?.ToString(), expires = DateTime.UtcNow.AddSeconds((int)token["expires_in"]).ToString("s"), userId });
            return true;
        }

        /// <summary>
        /// The uid, envelope and flags of a folder's newest mails that a query picks, newest first.
        /// </summary>
        private static List<IMessageSummary> Newest(ImapClient client, string folder, SearchQuery query, int pageSize)
        {
            var mailFolder = client.GetFolder(folder ?? "INBOX");
            mailFolder.Open(FolderAccess.ReadOnly);
            var uids = mailFolder.Search(query).OrderByDescending(uid => uid.Id).Take(pageSize).ToList();
            return mailFolder.Fetch(uids, MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope | MessageSummaryItems.Flags).OrderByDescending(mail => mail.UniqueId.Id).ToList();
        }

        /// <summary>
        /// Runs an action on the account's IMAP server, signed in by password or OAuth token; errors become LocalizedExceptions.
        /// </summary>
        private static T Imap<T>(Func<ImapClient, T> action)
        {
            var account = GlobalVars.ConfToken.UserSecurity.EmailAccountSettings ?? throw new LocalizedException("You have no mail account");
            using var client = new ImapClient();
            try
            {
                client.Connect(account.ImapHost, account.ImapPort, account.UseSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
                if (account.AuthType == "oauth") client.Authenticate(new SaslMechanismOAuth2(account.UserName, account.AccessToken));
                else client.Authenticate(account.UserName, account.Password);
                T result = action(client);
                client.Disconnect(true);
                return result;
            }
            catch (Exception ex) when (ex is not LocalizedException)
            {
                throw new LocalizedException($"Mail server: {ex.Message}", inner: ex);
            }
        }
    }
}
