using OBRIVIA.Objects;

namespace OBRIVIA.UI
{
    /// <summary>Views of an object's row through a template.</summary>
    public static class View
    {
        /// <summary>The row (else the defaults) rendered with a template (by id, the module's, else "view").</summary>
        public static object GetViewTemplate(string objectName, string objectWhere, string moduleName, string pageName, string templateId, object defaults)
        {
            var row = List.Merge(List.Values(defaults), string.IsNullOrWhiteSpace(objectWhere) ? null : new EntityObject(objectName, objectWhere).Values);
            string template = List.Template(objectName, templateId, string.IsNullOrEmpty(moduleName) ? null : new Module(moduleName)) ?? List.Template(objectName, "view", null);
            return new { Html = Module.Fill(template, row), Row = row };
        }
    }
}
