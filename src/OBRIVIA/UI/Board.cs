using System.Collections.Generic;
using OBRIVIA.Objects;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>
    /// What the boards and calendars share: conditions, periods, an object's rows and their cards.
    /// </summary>
    internal static class Board
    {
        /// <summary>
        /// The non-empty conditions ANDed.
        /// </summary>
        internal static string Where(params string[] conditions)
            => string.Join(" AND ", conditions.Where(c => !string.IsNullOrWhiteSpace(c)).Select(c => $"({c})"));

        /// <summary>
        /// The condition that a row (from its start field to its end field, when one) touches the period [start, end).
        /// </summary>
        internal static string Overlaps(string startField, string endField, DateTime start, DateTime end)
            => $"{startField} < '{end:yyyy-MM-dd HH:mm:ss}' AND COALESCE({(string.IsNullOrEmpty(endField) ? startField : endField)}, {startField}) >= '{start:yyyy-MM-dd HH:mm:ss}'";

        /// <summary>
        /// The rows of an object, or of one of its views (dbo.ObjectViews), that the conditions pick.
        /// </summary>
        internal static List<Dictionary<string, object>> Rows(string objectName, string viewName, string orderBy, params string[] conditions)
            => string.IsNullOrEmpty(viewName) ? new EntityCollection(objectName, Where(conditions), GlobalVars.ConfToken, orderBy).Select(e => e.Values).ToList()
                : Edit.ViewRows(objectName, viewName, List.Where(conditions) + (string.IsNullOrEmpty(orderBy) ? "" : $" ORDER BY {orderBy}"), null);

        /// <summary>
        /// Cards: each row with the where that picks it by the keys (the object's, when none are named) and its template filled (Html).
        /// </summary>
        internal static List<Dictionary<string, object>> Cards(IEnumerable<Dictionary<string, object>> rows, string objectName, string template, string keys = null)
        {
            var keyFields = (string.IsNullOrEmpty(keys) ? EntityCollection.GetDefinition(objectName)["KeyFields"]?.ToString() ?? "" : keys).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return rows.Select(row => new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase)
            {
                ["ObjectWhere"] = string.Join(" AND ", keyFields.Select(k => $"{k} = '{row.GetValueOrDefault(k)?.ToString().Replace("'", "''")}'")),
                ["Html"] = Module.Fill(template, row)
            }).ToList();
        }
    }
}
