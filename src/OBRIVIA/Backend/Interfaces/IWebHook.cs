namespace OBRIVIA.Backend.Interfaces
{
    /// <summary>
    /// Incoming calls to the server's web hooks.
    /// </summary>
    public interface IWebHook
    {
        object ProcessWebHookConfig(string webHookId, bool requiresAuthorization);
    }
}
