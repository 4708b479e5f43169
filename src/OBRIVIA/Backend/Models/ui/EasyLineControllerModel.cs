namespace OBRIVIA.Backend.Models.ui.EasyLineControllerModel
{
    public class GetHTML : DataModuleRequest { }
}
