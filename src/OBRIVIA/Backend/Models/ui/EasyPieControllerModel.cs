namespace OBRIVIA.Backend.Models.ui.EasyPieControllerModel
{
    public class GetHTML : DataModuleRequest { }
}
