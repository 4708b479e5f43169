namespace OBRIVIA.Backend.Models.ui
{
    public class FileControllerModel
    {
        public class SaveFile
        {
            public string Mode { get; set; }
            public string ObjectName { get; set; }
            public string PropertyName { get; set; }
            public string Base64 { get; set; }
            public string Name { get; set; }
            public object FormValues { get; set; }
        }
    }
}
