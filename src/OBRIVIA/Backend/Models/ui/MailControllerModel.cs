namespace OBRIVIA.Backend.Models.ui
{
    public class MailControllerModel
    {
        public class GetMailConfig { public string ModuleName { get; set; } public string PageName { get; set; } public string ObjectName { get; set; } public string ObjectWhere { get; set; } }

        public class DownloadMails { public string Folder { get; set; } public int PageSize { get; set; } }

        /// <summary>
        /// The filters of a folder's mails.
        /// </summary>
        public class MailFilter : DownloadMails
        {
            public bool? Seen { get; set; }
            public string MailAddress { get; set; }
            public string Subject { get; set; }
            public string Body { get; set; }
            public DateTime? MailDateMin { get; set; }
            public DateTime? MailDateMax { get; set; }
        }

        public class GetMails : MailFilter { public uint Uid { get; set; } }

        public class GetMailHeaders : MailFilter { public int Page { get; set; } }

        public class GetMail { public int MessageId { get; set; } public string Mode { get; set; } }
    }
}
