using System.Collections.Generic;

namespace OBRIVIA.UI
{
    /// <summary>
    /// A data module read on the current object: the module, the object's current row and the rows of the module's SQL.
    /// </summary>
    public class ModuleData
    {
        /// <summary>
        /// A label and its value: the first two columns of a row.
        /// </summary>
        public record Point(object Label, object Value);

        public Module Module { get; }

        public Dictionary<string, object> Row { get; }

        public List<Dictionary<string, object>> Rows { get; }

        public ModuleData(string objectName, string objectWhere, string moduleName, string additionalWhere = null)
        {
            Module = new Module(moduleName);
            Row = Module.CurrentRow(objectName, objectWhere);
            Rows = string.IsNullOrWhiteSpace(Module["SQL"]) ? new List<Dictionary<string, object>>() : Module.GetRows(Row, additionalWhere);
        }

        public string Title => Module["Title"];

        /// <summary>
        /// The module's template filled from a row.
        /// </summary>
        public string Render(IDictionary<string, object> row) => Module.Fill(Module["Template"], row);

        /// <summary>
        /// The template rendered for every row.
        /// </summary>
        public string Html => string.Concat(Rows.Select(Render));

        /// <summary>
        /// The values of a column of the rows, by its position.
        /// </summary>
        public List<object> Column(int index) => Rows.Select(r => r.Values.ElementAtOrDefault(index)).ToList();

        public List<Point> Points => Rows.Select(r => new Point(r.Values.ElementAtOrDefault(0), r.Values.ElementAtOrDefault(1))).ToList();

        /// <summary>
        /// The rows as items of the given fields, each with its rendered template (Html).
        /// </summary>
        public List<Dictionary<string, object>> Items(params string[] fields) => Rows.Select(r =>
        {
            var item = fields.ToDictionary(f => f, f => r.GetValueOrDefault(f));
            item["Html"] = Render(r);
            return item;
        }).ToList();
    }
}
