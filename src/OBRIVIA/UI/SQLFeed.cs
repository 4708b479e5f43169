namespace OBRIVIA.UI
{
    /// <summary>
    /// SQL feed module: its rows rendered with its template.
    /// </summary>
    public static class SQLFeed
    {
        public static object GetHTML(string objectName, string objectWhere, string moduleName, string pageName)
        {
            var data = new ModuleData(objectName, objectWhere, moduleName);
            return new { data.Title, data.Html, data.Rows };
        }
    }
}
