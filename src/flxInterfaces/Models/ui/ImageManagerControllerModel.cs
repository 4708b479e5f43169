namespace flxInterfaces.Models.ui
{
    public class ImageManagerControllerModel
    {
        public class ObjectImages
        {
            public string ObjectName { get; set; }
            public object ObjectId { get; set; }
            public string AdditionalWhere { get; set; }
            public string imageClassId { get; set; }
        }

        public class GetImages : ObjectImages
        {
            public int? ImageId { get; set; }
        }

        public class SetImage : ObjectImages
        {
            public string Name { get; set; }
            public string Base64 { get; set; }
            public bool IgnoreIfExists { get; set; }
            public string LastProcessName { get; set; }
            public string LastAfterProcessName { get; set; }
        }

        public class RemoveImage
        {
            public int ImageId { get; set; }
            public string ObjectName { get; set; }
            public string LastProcessName { get; set; }
            public string LastAfterProcessName { get; set; }
        }

        public class UpdateImage
        {
            public int ImageId { get; set; }
            public bool MainImage { get; set; }
            public int OrderNumber { get; set; }
            public string ObjectName { get; set; }
        }

        public class RemoveAllImages : ObjectImages { }

        public class DownloadAllImages : ObjectImages { }
    }

    public class ImageControllerModel
    {
        public class SaveFile : OBRIVIA.Backend.Models.ui.FileControllerModel.SaveFile
        {
            public string FileName { get; set; }
            public string CurrentValue { get; set; }
        }
    }
}
