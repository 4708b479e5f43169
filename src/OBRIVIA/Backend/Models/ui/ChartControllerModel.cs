namespace OBRIVIA.Backend.Models.ui
{
    public class ChartControllerModel
    {
        public class GetHTML : DataModuleRequest
        {
            public string AdditionalWhere { get; set; }
        }

        public class GetSettings
        {
            public string ChartSettingName { get; set; }
        }
    }
}
