namespace OBRIVIA.UI
{
    /// <summary>
    /// Map module: a marker for each row (Latitude, Longitude, Title and its template).
    /// </summary>
    public static class Map
    {
        public static object GetHTML(string objectName, string objectWhere, string moduleName, string pageName)
        {
            var data = new ModuleData(objectName, objectWhere, moduleName);
            return new { data.Title, data.Module.Settings, Markers = data.Items("Latitude", "Longitude", "Title") };
        }
    }
}
