namespace OBRIVIA.Backend.Models.ui
{
    public class SQLFeedControllerModel
    {
        public class GetHTML : DataModuleRequest { }
    }
}
