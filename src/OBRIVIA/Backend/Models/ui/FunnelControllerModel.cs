namespace OBRIVIA.Backend.Models.ui
{
    public class FunnelControllerModel
    {
        public class GetHTML : ChartControllerModel.GetHTML { }
    }
}
