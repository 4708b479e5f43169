using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Kanban modules: the module's SQL gives the cards, its settings the column field (ColumnField) and the columns (Columns: [{"Id", "Title", ...}]), its template the card.
    /// </summary>
    public static class Kanban
    {
        /// <summary>
        /// The board: its columns, each with its cards.
        /// </summary>
        public static object GetKanban(string objectName, string objectWhere, string moduleName, string additionalWhere, string searchId, object filterValues)
        {
            var module = new Module(moduleName);
            string field = module.Settings["ColumnField"]?.ToString();
            var cards = Cards(module, objectName, objectWhere, additionalWhere, searchId, filterValues, null);
            return new
            {
                Title = module["Title"],
                Columns = (module.Settings["Columns"]?.AsArray() ?? new JsonArray()).Select(column => new { Column = column, Cards = cards.Where(card => card.GetValueOrDefault(field)?.ToString() == column["Id"]?.ToString()).ToList() })
            };
        }

        /// <summary>
        /// The cards of one column.
        /// </summary>
        public static List<Dictionary<string, object>> GetKanbanColumn(string objectName, string objectWhere, string moduleName, string additionalWhere, string columnId, string searchId, object filterValues)
            => Cards(new Module(moduleName), objectName, objectWhere, additionalWhere, searchId, filterValues, columnId);

        private static List<Dictionary<string, object>> Cards(Module module, string objectName, string objectWhere, string additionalWhere, string searchId, object filterValues, string columnId)
        {
            string column = columnId == null ? null : Module.FilterWhere(null, new JsonObject { [module.Settings["ColumnField"]?.ToString() ?? ""] = columnId });
            return Board.Cards(module.GetRows(Module.CurrentRow(objectName, objectWhere), Board.Where(additionalWhere, Module.FilterWhere(searchId, filterValues), column)), module["ObjectName"], module["Template"]);
        }
    }
}
