namespace OBRIVIA.Backend.Models.ui.NetworkControllerModel
{
    public class GetData : DataModuleRequest
    {
        public bool Details { get; set; }
        public int ParentId { get; set; }
        public int MaxId { get; set; }
        public string ParentObjectName { get; set; }
        public string ParentObjectWhere { get; set; }
    }
}
