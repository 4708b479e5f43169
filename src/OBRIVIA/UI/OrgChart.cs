namespace OBRIVIA.UI
{
    /// <summary>
    /// Org chart module: a node for each row (Id, ParentId, Title and its template).
    /// </summary>
    public static class OrgChart
    {
        /// <summary>
        /// The nodes of the module's rows that a saved search and filter values pick.
        /// </summary>
        public static object GetNodes(string objectName, string objectWhere, string moduleName, string pageName, string searchId, object filterValues)
        {
            var data = new ModuleData(objectName, objectWhere, moduleName, Module.FilterWhere(searchId, filterValues));
            return new { data.Title, Nodes = data.Items("Id", "ParentId", "Title") };
        }
    }
}
