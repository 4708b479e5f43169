namespace OBRIVIA.Backend.Models.ui
{
    public class SparkLineControllerModel
    {
        public class GetHTML : DataModuleRequest { }
    }
}
