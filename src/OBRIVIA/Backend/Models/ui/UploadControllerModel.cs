namespace OBRIVIA.Backend.Models.ui
{
    public class UploadControllerModel
    {
        public class Upload : FileControllerModel.SaveFile
        {
            public string Path { get; set; }
        }

        public class GetConfig
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
        }
    }
}
