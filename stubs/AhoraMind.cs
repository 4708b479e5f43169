// Stand-in for AhoraMind, the maker's assistant library (served by no registry): the members Obrivia calls.
// ChatGPTAssistant holds an assistant's settings and sends a conversation to the chat-completion endpoint they name
// (OpenAI's shape: POST {model, messages} with the key as bearer token; the reply is choices[0].message.content).
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace AhoraMind.Assistant
{
    public class ChatGPTAssistant
    {
        public string SettingId { get; set; }
        public string Endpoint { get; set; }
        public string ApiKey { get; set; }
        public string Model { get; set; }
        public string SystemPrompt { get; set; }

        /// <summary>
        /// Sends the system prompt and the conversation (role/content messages); answers the assistant's reply.
        /// </summary>
        public string SendConversation(JsonArray messages)
        {
            var all = new JsonArray { new JsonObject { ["role"] = "system", ["content"] = SystemPrompt } };
            foreach (var message in messages) all.Add(message.DeepClone());
            var request = new HttpRequestMessage(HttpMethod.Post, Endpoint) { Content = JsonContent.Create(new JsonObject { ["model"] = Model, ["messages"] = all }) };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", ApiKey);
            var response = new HttpClient().Send(request).EnsureSuccessStatusCode();
            return JsonNode.Parse(response.Content.ReadAsStringAsync().Result)["choices"][0]["message"]["content"].ToString();
        }
    }
}
