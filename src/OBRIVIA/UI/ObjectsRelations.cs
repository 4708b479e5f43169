using System.Collections.Generic;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Object relations module: the related objects of an object (dbo.ObjectRelations) with their counts.
    /// </summary>
    public static class ObjectsRelations
    {
        /// <summary>
        /// The relations of the current row with the count of its children, rendered with the template of the mode (a setting), else the module's template.
        /// </summary>
        public static object GetHTML(string objectName, string objectWhere, string moduleName, string pageName, string mode)
        {
            var data = new ModuleData(objectName, objectWhere, moduleName);
            var relations = Children(objectName, data.Row).Select(c => new Dictionary<string, object>(c.Relation, StringComparer.OrdinalIgnoreCase)
                { ["ObjectWhere"] = c.Where, ["Count"] = new EntityCollection(c.Relation["ChildObjectName"].ToString(), c.Where, GlobalVars.ConfToken).Count }).ToList();
            string template = data.Module.Settings[mode ?? ""]?.ToString() ?? data.Module["Template"];
            return new { data.Title, Relations = relations, Html = string.Concat(relations.Select(r => Module.Fill(template, r))) };
        }

        /// <summary>
        /// The relations in which an object is the parent, each with the where that picks the children of a row.
        /// </summary>
        public static IEnumerable<(Dictionary<string, object> Relation, string Where)> Children(string objectName, Dictionary<string, object> row)
            => SQLUtilities.GetRows("SELECT * FROM dbo.ObjectRelations WHERE ParentObjectName = @objectName ORDER BY RelationName", parameters: new { objectName })
                .Select(r => (r, $"{r["ChildKey"]} = '{row.GetValueOrDefault(r["ParentKey"].ToString())?.ToString().Replace("'", "''")}'"));
    }
}
