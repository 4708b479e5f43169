namespace OBRIVIA.Backend.Models.ui
{
    /// <summary>
    /// Requests of the Page controller.
    /// </summary>
    public static class PageControllerModel
    {
        public class GetPageByName { public string PageName { get; set; } public string ObjectName { get; set; } public string ObjectWhere { get; set; } }
        public class GetModuleManagerModules { public string PageName { get; set; } }
        public class GetHelpById { public string HelpId { get; set; } public string UserLang { get; set; } }
        public class GetPageByObject { public string StrType { get; set; } public string ObjectName { get; set; } public string ObjectWhere { get; set; } public bool IsClone { get; set; } }
        public class GetPageObjectDefaults { public string StrType { get; set; } public string ObjectName { get; set; } public string ObjectWhere { get; set; } }
        public class GetPageTabModules { public string ObjectName { get; set; } public string ObjectWhere { get; set; } public string ModuleName { get; set; } }
        public class SavePageConfig { public string PageName { get; set; } public string LayoutName { get; set; } public string ObjectName { get; set; } public List<PageModule> Modules { get; set; } }
        public class PageModule { public string ModuleName { get; set; } public string Position { get; set; } public int OrderNum { get; set; } }
        public class GetExternalAuth { public string AppName { get; set; } }
        public class IsObserverModule { public string UserId { get; set; } public string ModuleName { get; set; } public string ObjectName { get; set; } public string ObjectWhere { get; set; } public bool RemoveElement { get; set; } }
    }
}
