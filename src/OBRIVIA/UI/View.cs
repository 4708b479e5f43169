using OBRIVIA.Objects;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Views of an object's row through a template.
    /// </summary>
    public static class View
    {
        /// <summary>
        /// The row picked by the where (or the defaults when no where) rendered with the template: by id, else the module's, else the object's "view" template.
        /// </summary>
        public static object GetViewTemplate(string objectName, string objectWhere, string moduleName, string pageName, string templateId, object defaults)
        {
            var module = string.IsNullOrEmpty(moduleName) ? null : new Module(moduleName);
            var row = List.Merge(List.Values(defaults), string.IsNullOrWhiteSpace(objectWhere) ? null : new EntityObject(objectName, objectWhere).Values);
            string template = List.Template(objectName, templateId, module) ?? List.Template(objectName, "view", null);
            return new { Html = Module.Fill(template, row), Row = row };
        }
    }
}
