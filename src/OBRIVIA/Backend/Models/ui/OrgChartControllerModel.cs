namespace OBRIVIA.Backend.Models.ui.OrgChartControllerModel
{
    public class GetNodes : DataModuleRequest { }
}
