namespace OBRIVIA
{
    /// <summary>
    /// The web hooks of the database.
    /// </summary>
    public static class WebHooks
    {
        public static object ProcessWebHookConfig(string webHookId, bool requiresAuthorization) => throw new NotImplementedException();
    }
}
