namespace OBRIVIA.Backend.Models.ui
{
    /// <summary>Requests of the ViewController.</summary>
    public static class ViewControllerModel
    {
        public class GetViewTemplate
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
            public string TemplateId { get; set; }
            public object Defaults { get; set; }
        }
    }
}
