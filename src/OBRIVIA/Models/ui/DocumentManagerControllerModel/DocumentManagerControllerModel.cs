namespace OBRIVIA.Models.ui.DocumentManagerControllerModel
{
    public class DocumentRequest
    {
        public string ObjectName { get; set; }
        public object ObjectId { get; set; }
        public string DocGuid { get; set; }
        public string CategoryId { get; set; }
        public string AdditionalWhere { get; set; }
        public string LastProcessName { get; set; }
        public string LastAfterProcessName { get; set; }
    }

    public class GetDocument : DocumentRequest { }

    public class LinkDocument : DocumentRequest { }

    public class RemoveDocument : DocumentRequest { }

    public class DownloadAllDocuments : DocumentRequest { }

    public class GetConfig : DocumentRequest { }

    public class GetCategories : DocumentRequest
    {
        public string Mode { get; set; }
    }

    public class UpdateDocument : DocumentRequest
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class AppendToDocument : DocumentRequest
    {
        public string DocumentId { get; set; }
        public string Base64 { get; set; }
        public bool LastAppend { get; set; }
    }

    public class SetDocument : DocumentRequest
    {
        public string DocumentName { get; set; }
        public string DocumentType { get; set; }
        public string Base64 { get; set; }
        public string CloudId { get; set; }
        public string CloudLink { get; set; }
        public string DownloadLink { get; set; }
        public string DocAction { get; set; }
        public bool PartialUpload { get; set; }
        public bool IgnoreIfExists { get; set; }
    }

    public class GetDriveAccount
    {
        public string Code { get; set; }
    }
}
