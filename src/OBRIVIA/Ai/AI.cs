using System.Text.Json.Nodes;
using AhoraMind.Assistant;
using Obrivia;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.Ai
{
    /// <summary>
    /// The AI assistant (AhoraMind): conversations kept in dbo.AIConversations, tables of its answers in dbo.AISavedTables.
    /// </summary>
    public class AI
    {
        /// <summary>
        /// Sends the conversation (JSON array of role/content messages, or one user message) to the chat's assistant and answers its reply;
        /// unless temporary, keeps the conversation with its id and type and saves a (Markdown) table of the reply.
        /// </summary>
        public static object RequestChatGPT(ChatGPTAssistant chat, string messages, string conversationId, string conversationType, bool temporary)
        {
            var conversation = messages.TrimStart().StartsWith('[') ? JsonNode.Parse(messages).AsArray() : new JsonArray { new JsonObject { ["role"] = "user", ["content"] = messages } };
            string reply = AhoraMindProvider.LoadAssistantSettings(chat.SettingId).SendConversation(conversation);
            conversation.Add(new JsonObject { ["role"] = "assistant", ["content"] = reply });
            string table = string.Join("\n", reply.Split('\n').Where(line => line.TrimStart().StartsWith('|')));
            if (!temporary)
                SQLUtilities.ExecuteNonQuery(@"INSERT INTO dbo.AIConversations (UserId, ConversationId, ConversationType, Messages) VALUES (@userId, @conversationId, @conversationType, @messages)
                    ON CONFLICT (UserId, ConversationId) DO UPDATE SET ConversationType = EXCLUDED.ConversationType, Messages = EXCLUDED.Messages, UpdatedDate = now();"
                    + (table == "" ? "" : "INSERT INTO dbo.AISavedTables (UserId, ConversationId, ConversationType, TableText) VALUES (@userId, @conversationId, @conversationType, @table);"),
                    parameters: new { userId = GlobalVars.ConfToken.UserSecurity.UserId, conversationId, conversationType, messages = conversation.ToJsonString(), table });
            return new { ConversationId = conversationId, ConversationType = conversationType, Reply = reply };
        }

        /// <summary>
        /// The tables saved from the answers of the conversations held on an object's row (their id is the row's where).
        /// </summary>
        public static List<Dictionary<string, object>> GetSavedTables(string objectWhere)
            => SQLUtilities.GetRows("SELECT * FROM dbo.AISavedTables WHERE ConversationId = @objectWhere ORDER BY TableId", parameters: new { objectWhere });
    }
}
