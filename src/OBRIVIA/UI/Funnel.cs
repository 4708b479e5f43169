namespace OBRIVIA.UI
{
    /// <summary>
    /// Funnel module: its stages (label and value of each row).
    /// </summary>
    public static class Funnel
    {
        public static object GetHTML(string objectName, string objectWhere, string additionalWhere, string moduleName, string pageName)
        {
            var data = new ModuleData(objectName, objectWhere, moduleName, additionalWhere);
            return new { data.Title, data.Module.Settings, Stages = data.Points };
        }
    }
}
