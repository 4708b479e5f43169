using System.Collections.Generic;
using System.Text.Json;
using OBRIVIA.Backend.Implementations;
using OBRIVIA.Exceptions;
using OBRIVIA.UI;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA
{
    /// <summary>
    /// The web hooks of the database (dbo.WebHooks).
    /// </summary>
    public static class WebHooks
    {
        /// <summary>
        /// Runs the hook's process with the current request's body (its JSON properties as parameters, and Body);
        /// a hook that requires authorization is refused unless requiresAuthorization says the caller is authorised.
        /// </summary>
        public static object ProcessWebHookConfig(string webHookId, bool requiresAuthorization)
        {
            var hook = SQLUtilities.GetRows("SELECT ProcessName, RequiresAuthorization FROM dbo.WebHooks WHERE WebHookId = @webHookId", parameters: new { webHookId }).FirstOrDefault()
                ?? throw new LocalizedException($"Web hook {webHookId} not found");
            if (Convert.ToInt32(hook["RequiresAuthorization"]) == 1 && !requiresAuthorization) throw new UnauthorizedAccessException($"Web hook {webHookId} requires authorization");
            string body = new StreamReader(ServiceProvider.Services.GetService<IHttpContextAccessor>().HttpContext.Request.Body).ReadToEndAsync().Result;
            var parameters = body.TrimStart().StartsWith('{')
                ? JsonSerializer.Deserialize<Dictionary<string, object>>(body, new JsonSerializerOptions { Converters = { new CustomJsonConverter() } }) : new Dictionary<string, object>();
            parameters["Body"] = body;
            return Process.ExecProcessChain(hook["ProcessName"].ToString(), null, null, parameters, null);
        }
    }
}
