namespace OBRIVIA.Backend.Models.ui.ObjectsRelationsControllerModel
{
    public class GetHTML : DataModuleRequest
    {
        public string Mode { get; set; }
    }
}
