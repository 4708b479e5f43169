using OBRIVIA.Models.Setup;
using OBRIVIA.Utilities.Updater.Constants;

namespace OBRIVIA.Models.Endpoint
{
    /// <summary>A request from the front: its callback, start, version and companion application.</summary>
    public class BackUpdaterRequest
    {
        public string Callback { get; set; }
        public DateTime StartedAt { get; set; }
        public string Version { get; set; }
        public AppInstanceData AppData { get; set; }
    }

    public class BackUpdaterUpdateRequest : BackUpdaterRequest { }

    public class BackUpdaterSwitchRequest : BackUpdaterRequest { }

    public class BackUpdaterDeleteRequest : BackUpdaterRequest { }

    public class BackUpdaterCommitRequest : BackUpdaterRequest
    {
        public UpdaterAction Action { get; set; }
    }

    public class BackUpdaterRollbackRequest : BackUpdaterRequest
    {
        public string ProjectName { get; set; }
        public UpdaterAction FailedAction { get; set; }
        public UpdaterOperation FailedOperation { get; set; }
        public int ErrorCode { get; set; }
    }

    /// <summary>A request for the updater.</summary>
    public class UpdaterRequest
    {
        public string Callback { get; set; }
        public DateTime StartedAt { get; set; }
        public string ProjectName { get; set; }
        public AppInstanceData CallingApp { get; set; }
        public AppInstanceData CompanionApp { get; set; }
    }

    public class UpdaterUpdateRequest : UpdaterRequest
    {
        public UpdateMetadata Metadata { get; set; }
        public bool UpdateUpdaterRequired { get; set; }
    }

    public class UpdaterSwitchRequest : UpdaterRequest
    {
        public string CurrentVersion { get; set; }
        public string Version { get; set; }
    }

    public class UpdaterDeleteRequest : UpdaterRequest
    {
        public string Version { get; set; }
    }
}
