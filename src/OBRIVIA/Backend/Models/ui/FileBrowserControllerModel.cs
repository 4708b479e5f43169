namespace OBRIVIA.Backend.Models.ui
{
    public class FileBrowserControllerModel
    {
        public class RemoveDocument
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
        }

        public class GetData : RemoveDocument
        {
            public string ActionType { get; set; }
            public string[] SelectedEntries { get; set; }
            public string NewFolderName { get; set; }
            public string Path { get; set; }
        }

        public class AppendToDocument : RemoveDocument
        {
            public string DocumentName { get; set; }
            public string CurrentPath { get; set; }
            public string Base64 { get; set; }
            public bool LastAppend { get; set; }
        }

        public class SetDocument : AppendToDocument
        {
            public string DocumentType { get; set; }
            public string DocAction { get; set; }
            public bool PartialUpload { get; set; }
        }
    }
}
