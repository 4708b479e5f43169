namespace OBRIVIA.Backend.Models.ui
{
    public class MapControllerModel
    {
        public class GetHTML : DataModuleRequest { }
    }
}
