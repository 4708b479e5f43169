namespace OBRIVIA.UI
{
    /// <summary>
    /// Spark line module: the values of the first column.
    /// </summary>
    public static class SparkLine
    {
        public static object GetHTML(string objectName, string objectWhere, string moduleName, string pageName)
        {
            var data = new ModuleData(objectName, objectWhere, moduleName);
            return new { data.Title, data.Module.Settings, Values = data.Column(0) };
        }
    }
}
