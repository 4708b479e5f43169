// Stand-in for the chat-completion service of the AI assistant (OpenAI's POST /v1/chat/completions), a language model that
// can't be had here: it answers from the messages it is sent, with the last user message. Start: dotnet ChatCompletion.dll --urls http://127.0.0.1:7130
using System.Text.Json.Nodes;

var app = WebApplication.Create(args);
app.MapPost("/v1/chat/completions", (JsonObject request) =>
{
    string content = request["messages"]?.AsArray().LastOrDefault(message => message?["role"]?.ToString() == "user")?["content"]?.ToString() ?? "";
    return Results.Ok(new { id = "chatcmpl-" + Guid.NewGuid().ToString("N"), @object = "chat.completion", model = request["model"]?.ToString(),
        choices = new[] { new { index = 0, message = new { role = "assistant", content }, finish_reason = "stop" } } });
});
app.Run();
