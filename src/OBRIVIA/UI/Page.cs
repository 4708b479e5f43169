namespace OBRIVIA.UI
{
    /// <summary>
    /// The pages of dbo.Pages.
    /// </summary>
    public static class Page
    {
        /// <summary>
        /// Who views a module's object: adds the user, or removes it when removeElement, and answers the viewers.
        /// </summary>
        public static object GetSetModuleViewers(string userId, string moduleName, string objectName, string objectWhere, bool removeElement)
            => throw new NotImplementedException();
    }
}
