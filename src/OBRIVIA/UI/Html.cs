using System.Collections.Generic;

namespace OBRIVIA.UI
{
    /// <summary>
    /// HTML module: its template rendered with the current row.
    /// </summary>
    public static class Html
    {
        /// <summary>
        /// The template filled from the current row, or from the defaults for a new one.
        /// </summary>
        public static object GetHTML(string objectName, string objectWhere, string moduleName, string pageName, Dictionary<string, object> defaults)
        {
            var data = new ModuleData(objectName, objectWhere, moduleName);
            return new { data.Title, Html = data.Render(data.Row.Count == 0 && defaults != null ? new Dictionary<string, object>(defaults, StringComparer.OrdinalIgnoreCase) : data.Row) };
        }
    }
}
