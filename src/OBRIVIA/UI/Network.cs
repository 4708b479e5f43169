using System.Collections.Generic;
using OBRIVIA.Objects;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Network module: the nodes and links of an object and its related objects' rows.
    /// </summary>
    public static class Network
    {
        /// <summary>
        /// The related rows of a node (ParentObjectName/Where, node ParentId), or of the object itself with its own node when none; ids follow MaxId; Details adds each node's row.
        /// </summary>
        public static object GetData(string objectName, string objectWhere, string moduleName, bool details, int parentId, int maxId, string parentObjectName, string parentObjectWhere)
        {
            var module = new Module(moduleName);
            var nodes = new List<object>();
            var links = new List<object>();
            int id = maxId;
            void AddNode(EntityObject entity, string relation)
            {
                nodes.Add(new { Id = ++id, Label = Module.Fill(module.Settings[entity.ObjectName]?.ToString() ?? module["Template"], entity.Values), entity.ObjectName, ObjectWhere = entity.KeyWhere, Details = details ? entity.Values : null });
                if (parentId > 0) links.Add(new { From = parentId, To = id, Label = relation });
            }
            if (string.IsNullOrEmpty(parentObjectName))
            {
                AddNode(new EntityObject(objectName, objectWhere), null);
                (parentId, parentObjectName, parentObjectWhere) = (id, objectName, objectWhere);
            }
            foreach (var (relation, where) in ObjectsRelations.Children(parentObjectName, Module.CurrentRow(parentObjectName, parentObjectWhere)))
                foreach (var child in new EntityCollection(relation["ChildObjectName"].ToString(), where, GlobalVars.ConfToken))
                    AddNode(child, relation["Descrip"]?.ToString());
            return new { Nodes = nodes, Links = links, MaxId = id };
        }
    }
}
