using System.Collections.Generic;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Timeline module: its rows as dated items (Date, ItemType and its template).
    /// </summary>
    public static class Timeline
    {
        /// <summary>
        /// The items of the module's rows that a saved search and filter values pick.
        /// </summary>
        public static object GetTimeline(string pageName, string moduleName, string objectName, string objectWhere, string searchId, object filterValues)
        {
            var data = new ModuleData(objectName, objectWhere, moduleName, Module.FilterWhere(searchId, filterValues));
            return new { data.Title, Items = data.Items("Date", "ItemType") };
        }

        /// <summary>
        /// The kinds of timeline items (dbo.TimelineItems).
        /// </summary>
        public static List<Dictionary<string, object>> GetItems() => SQLUtilities.GetRows("SELECT * FROM dbo.TimelineItems ORDER BY OrderNum");
    }
}
