namespace OBRIVIA.Backend.Models.ui
{
    /// <summary>
    /// What every data module's request carries: the module and the current object.
    /// </summary>
    public class DataModuleRequest
    {
        public string ObjectName { get; set; }
        public string ObjectWhere { get; set; }
        public string ModuleName { get; set; }
        public string PageName { get; set; }
    }
}
