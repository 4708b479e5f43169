namespace OBRIVIA.Backend.Models.ui.MenuManagerControllerModel
{
    public class GetAppMenus { public string AppName { get; set; } }
    public class AddNew { public string AppName { get; set; } }
    public class DeleteMenu { public int MenuId { get; set; } }
    public class RelocateMenu { public int Id { get; set; } public int Order { get; set; } public int? ParentId { get; set; } }
}
