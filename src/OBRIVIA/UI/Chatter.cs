using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>
    /// The messages posted on an object's rows (dbo.ChatterMessages), replies under their parent.
    /// </summary>
    public class Chatter
    {
        private static string UserId => GlobalVars.ConfToken.UserSecurity.UserId;

        /// <summary>
        /// The messages on a row of an object, newest first, each with its replies (oldest first) and its author's name.
        /// </summary>
        public static List<Dictionary<string, object>> GetMessages(string objectName, string objectId)
        {
            EntityCollection.GetDefinition(objectName);
            var rows = SQLUtilities.GetRows("SELECT m.*, u.UserName FROM dbo.ChatterMessages m LEFT JOIN dbo.AspNetUsers u ON u.Id = m.UserId WHERE m.ObjectName = @objectName AND m.ObjectId = @objectId ORDER BY m.MessageId",
                parameters: new { objectName, objectId });
            foreach (var row in rows) row["Replies"] = rows.Where(r => Equals(r["ParentMessageId"], row["MessageId"])).ToList();
            return rows.Where(r => r["ParentMessageId"] == null).Reverse().ToList();
        }

        /// <summary>
        /// Posts a message (a reply when a parent is given) on a row of an object.
        /// </summary>
        public static Dictionary<string, object> SetMessage(string objectName, string objectId, int? parentMessageId, string content, string attachments, string contentMarked, string mentions, string chatterLink)
        {
            EntityCollection.GetDefinition(objectName);
            if (Util.IsBlank(content)) throw new LocalizedException("The message is empty");
            return SQLUtilities.GetRows(@"INSERT INTO dbo.ChatterMessages (ObjectName, ObjectId, ParentMessageId, UserId, Content, ContentMarked, Attachments, Mentions, ChatterLink)
                VALUES (@objectName, @objectId, @parentMessageId, @userId, @content, @contentMarked, @attachments, @mentions, @chatterLink) RETURNING *",
                parameters: new { objectName, objectId, parentMessageId, userId = UserId, content, contentMarked, attachments, mentions, chatterLink }).First();
        }

        /// <summary>
        /// Changes one of the user's own messages.
        /// </summary>
        public static Dictionary<string, object> UpdateMessage(int messageId, string content, string attachments, string contentMarked, string mentions, string objectName, string objectId, string chatterLink)
        {
            if (Util.IsBlank(content)) throw new LocalizedException("The message is empty");
            return SQLUtilities.GetRows(@"UPDATE dbo.ChatterMessages SET Content = @content, ContentMarked = @contentMarked, Attachments = @attachments, Mentions = @mentions, ChatterLink = @chatterLink, ModifiedDate = now()
                WHERE MessageId = @messageId AND ObjectName = @objectName AND ObjectId = @objectId AND UserId = @userId RETURNING *",
                parameters: new { messageId, objectName, objectId, userId = UserId, content, contentMarked, attachments, mentions, chatterLink }).FirstOrDefault()
                ?? throw new LocalizedException("Only your own messages can be changed");
        }

        /// <summary>
        /// Deletes one of the user's own messages, with its replies.
        /// </summary>
        public static bool DeleteMessage(int messageId, string objectName, string objectId)
            => SQLUtilities.ExecuteNonQuery("DELETE FROM dbo.ChatterMessages WHERE MessageId = @messageId AND ObjectName = @objectName AND ObjectId = @objectId AND UserId = @userId",
                parameters: new { messageId, objectName, objectId, userId = UserId }) > 0
                ? true : throw new LocalizedException("Only your own messages can be deleted");

        /// <summary>
        /// The users one can mention in the messages on an object: everyone but oneself.
        /// </summary>
        public static List<Dictionary<string, object>> SetMentions(string objectName)
        {
            EntityCollection.GetDefinition(objectName);
            return SQLUtilities.GetRows("SELECT Id AS UserId, UserName, Email FROM dbo.AspNetUsers WHERE Id <> @userId ORDER BY UserName", parameters: new { userId = UserId });
        }
    }
}
