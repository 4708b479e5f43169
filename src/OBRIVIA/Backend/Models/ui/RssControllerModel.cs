namespace OBRIVIA.Backend.Models.ui.RssControllerModel
{
    public class GetHTML : DataModuleRequest { }

    public class GetVersionInfo : DataModuleRequest { }
}
