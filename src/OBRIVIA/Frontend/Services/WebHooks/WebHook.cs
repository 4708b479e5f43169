namespace OBRIVIA.Frontend.Services.WebHooks
{
    using OBRIVIA.Backend.Interfaces;
    using OBRIVIA.Localization;

/// <summary>
/// Web service hooks intended for the management of incoming calls to the server.
/// </summary>
/// <seealso cref="OBRIVIA.Backend.Interfaces.IWebHook" />
    public sealed class WebHook : IWebHook
    {
        /// <summary>
        /// Processes the web hook URL.
        /// </summary>
        /// <param name="webHookId">The method identifier.</param>
        /// <param name="requiresAuthorization">if set to <c>true</c> [requires authorization].</param>
        /// <returns>The service response.</returns>
        public object ProcessWebHookConfig(string webHookId, bool requiresAuthorization)
            => OBRIVIA.WebHooks.ProcessWebHookConfig(webHookId, requiresAuthorization);
    }
}
