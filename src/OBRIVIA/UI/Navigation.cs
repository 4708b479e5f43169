using OBRIVIA.Caching;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
    /// <summary>The navigation tree (dbo.NavigationNodes, cached); a node's SQL gives extra child nodes, marked AutoSQL.</summary>
    public static class Navigation
    {
        private const string CacheKey = "NavigationNodes";

        /// <summary>The main nodes (those without a parent).</summary>
        public static List<Dictionary<string, object>> GetMainNodes() => Children(null, true);

        /// <summary>The whole tree, each node with its Children.</summary>
        public static List<Dictionary<string, object>> GetNavNodes() => Tree(null);

        /// <summary>A node's children; those made by its SQL only when not hidden.</summary>
        public static List<Dictionary<string, object>> GetNodesById(string parentId, bool hideAutoSQLNodes)
        {
            Node(parentId);
            return Children(parentId, hideAutoSQLNodes);
        }

        /// <summary>An area node with its children.</summary>
        public static Dictionary<string, object> GetAreaNode(string parentId)
        {
            var node = Node(parentId);
            if (node["TypeId"]?.ToString() != "area") throw new LocalizedException($"Node {parentId} is not an area");
            node["Children"] = Children(parentId, false);
            return node;
        }

        /// <summary>An area's process nodes from the source to the target node.</summary>
        public static List<Dictionary<string, object>> GetProcessesNodes(string areaId, string source, string target)
        {
            var nodes = Children(areaId, true).Where(n => n["TypeId"]?.ToString() == "process").ToList();
            var ids = nodes.Select(n => n["NodeId"].ToString()).ToList();
            int sourceIndex = ids.IndexOf(source), targetIndex = ids.IndexOf(target);
            if (sourceIndex < 0 || targetIndex < 0) throw new LocalizedException($"Process nodes {source}, {target} not found in area {areaId}");
            return nodes.GetRange(Math.Min(sourceIndex, targetIndex), Math.Abs(sourceIndex - targetIndex) + 1);
        }

        /// <summary>Deletes a node and the nodes under it.</summary>
        public static bool DeleteNode(string nodeId)
        {
            if (SQLUtilities.ExecuteNonQuery("WITH RECURSIVE Sub AS (SELECT NodeId FROM dbo.NavigationNodes WHERE NodeId = @nodeId UNION ALL SELECT n.NodeId FROM dbo.NavigationNodes n JOIN Sub ON n.ParentNodeId = Sub.NodeId) "
                + "DELETE FROM dbo.NavigationNodes WHERE NodeId IN (SELECT NodeId FROM Sub)", parameters: new { nodeId }) == 0)
                throw new LocalizedException($"Node {nodeId} not found");
            return RefreshNodes();
        }

        /// <summary>Moves a node under a parent (none: main) at an order; later siblings move down.</summary>
        public static bool RelocateNode(string id, string parentId, string order)
        {
            Node(id);
            parentId = string.IsNullOrEmpty(parentId) ? null : parentId;
            for (string p = parentId; p != null; p = Node(p)["ParentNodeId"]?.ToString())
                if (p == id) throw new LocalizedException($"Node {id} cannot go under itself");
            SQLUtilities.ExecuteNonQuery("UPDATE dbo.NavigationNodes SET OrderNum = OrderNum + 1 WHERE ParentNodeId IS NOT DISTINCT FROM @parentId AND OrderNum >= @order AND NodeId <> @id;"
                + "UPDATE dbo.NavigationNodes SET ParentNodeId = @parentId, OrderNum = @order WHERE NodeId = @id", parameters: new { id, parentId, order });
            return RefreshNodes();
        }

        /// <summary>Drops the cached nodes.</summary>
        public static bool RefreshNodes()
        {
            MyCache.RemoveItem(CacheKey);
            return true;
        }

        private static List<Dictionary<string, object>> AllNodes()
        {
            if (MyCache.GetItem(CacheKey) is not List<Dictionary<string, object>> nodes)
                MyCache.AddItem(CacheKey, nodes = SQLUtilities.GetRows("SELECT * FROM dbo.NavigationNodes ORDER BY OrderNum, Title"));
            return nodes;
        }

        private static Dictionary<string, object> Node(string nodeId)
            => new Dictionary<string, object>(AllNodes().FirstOrDefault(n => n["NodeId"].ToString() == nodeId) ?? throw new LocalizedException($"Node {nodeId} not found"), StringComparer.OrdinalIgnoreCase);

        private static List<Dictionary<string, object>> Children(string parentId, bool hideAutoSQLNodes)
        {
            var nodes = AllNodes().Where(n => n["ParentNodeId"]?.ToString() == parentId).Select(n => new Dictionary<string, object>(n, StringComparer.OrdinalIgnoreCase)).ToList();
            string sql = parentId == null || hideAutoSQLNodes ? null : Node(parentId)["SQL"]?.ToString();
            if (!string.IsNullOrWhiteSpace(sql))
                nodes.AddRange(SQLUtilities.GetRows(Module.Fill(sql, null, true), "DataConnectionString").Select(n => { n["ParentNodeId"] = parentId; n["AutoSQL"] = true; return n; }));
            return nodes;
        }

        private static List<Dictionary<string, object>> Tree(string parentId)
            => Children(parentId, false).Select(n => { n["Children"] = n.ContainsKey("AutoSQL") ? new List<Dictionary<string, object>>() : Tree(n["NodeId"].ToString()); return n; }).ToList();
    }
}
