using System.Text.Json.Nodes;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Chart module: labels and series from the module's SQL.
    /// </summary>
    public static class Chart
    {
        /// <summary>
        /// The first column as labels, every other column a series, with the module's settings.
        /// </summary>
        public static object GetHTML(string objectName, string objectWhere, string additionalWhere, string moduleName, string pageName)
        {
            var data = new ModuleData(objectName, objectWhere, moduleName, additionalWhere);
            var columns = data.Rows.FirstOrDefault()?.Keys.Skip(1) ?? [];
            return new { data.Title, data.Module.Settings, Labels = data.Column(0), Series = columns.Select((c, i) => new { Name = c, Data = data.Column(i + 1) }).ToList() };
        }

        /// <summary>
        /// A named chart setting of dbo.ChartSettings.
        /// </summary>
        public static JsonNode GetSettings(string chartSettingName)
            => JsonNode.Parse(SQLUtilities.GetValueSQL("SELECT Settings FROM dbo.ChartSettings WHERE ChartSettingName = @chartSettingName", parameters: new { chartSettingName })?.ToString()
                ?? throw new LocalizedException($"Chart setting {chartSettingName} not found"));
    }
}
