using System.Text.Json;
using AhoraMind.Assistant;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.SQL;

namespace Obrivia
{
    /// <summary>
    /// What Obrivia gives AhoraMind: the assistants' settings (dbo.AIAssistantSettings).
    /// </summary>
    public static class AhoraMindProvider
    {
        /// <summary>
        /// An assistant's settings (its chat-completion endpoint, key, model and system prompt); unknown ones throw.
        /// </summary>
        public static ChatGPTAssistant LoadAssistantSettings(string settingId)
            => SQLUtilities.GetRows("SELECT * FROM dbo.AIAssistantSettings WHERE SettingId = @settingId", parameters: new { settingId })
                .Select(row => JsonSerializer.Deserialize<ChatGPTAssistant>(JsonSerializer.Serialize(row), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })).FirstOrDefault()
                ?? throw new LocalizedException($"Assistant setting {settingId} not found");

        /// <summary>
        /// The settings with their secrets voided, as the client may see them.
        /// </summary>
        public static ChatGPTAssistant VoidSensitiveVars(ChatGPTAssistant settings)
        {
            settings.ApiKey = null;
            return settings;
        }
    }
}
