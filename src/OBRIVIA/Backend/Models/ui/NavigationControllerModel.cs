namespace OBRIVIA.Backend.Models.ui.NavigationControllerModel
{
    public class GetNodesById { public string ParentId { get; set; } public bool HideAutoSQLNodes { get; set; } }
    public class GetAreaNode { public string ParentId { get; set; } }
    public class GetProcessesNodes { public string AreaId { get; set; } public string Source { get; set; } public string Target { get; set; } }
    public class DeleteNode { public string NodeId { get; set; } }
    public class RelocateNode { public string Id { get; set; } public string ParentId { get; set; } public int Order { get; set; } }
}
