namespace OBRIVIA.Backend.Models.ui
{
    public class ChatterControllerModel
    {
        public class GetMessages { public string ObjectName { get; set; } public object ObjectId { get; set; } }

        public class DeleteMessage { public int MessageId { get; set; } public string DestinationObjectName { get; set; } public object DestinationObjectId { get; set; } }

        /// <summary>
        /// A message's object row and content.
        /// </summary>
        public class MessageContent
        {
            public string DestinationObjectName { get; set; }
            public object DestinationObjectId { get; set; }
            public string Content { get; set; }
            public string ContentMarked { get; set; }
            public string Attachments { get; set; }
            public string Mentions { get; set; }
            public string ChatterLink { get; set; }
        }

        public class SetMessage : MessageContent { public int? DestinationParentMessage { get; set; } }

        public class UpdateMessage : MessageContent { public int MessageId { get; set; } }

        public class SetMentions { public string ObjectName { get; set; } }
    }
}
