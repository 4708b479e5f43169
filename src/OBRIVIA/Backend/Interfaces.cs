using System.Net.Mail;
using OBRIVIA.Models.Setup;

namespace OBRIVIA.Backend
{
    /// <summary>
    /// The SMTP client of the configuration's MailSettings.
    /// </summary>
    public interface IMailClient
    {
        SmtpClient Client { get; }
        bool Validate();
        string FromAddress { get; }
    }

    /// <summary>
    /// What the application knows of itself: paths, hosting, versions and update metadata.
    /// </summary>
    public interface IApplicationInfoProvider
    {
        int ProcessId { get; }
        HostingEnvironment Hosting { get; }
        string PhysicalPath { get; }
        string WebRootPath { get; }
        string CurrentVersion { get; }
        string CurrentObriviaVersion { get; }
        string CurrentProductVersion { get; }
        bool RefreshVersion { get; set; }
        AppInstanceData GetInstanceData();
        UpdateMetadata GetMetadata(MetadataRetrievalScenario context);
    }

    public interface IApplication { }

    public class Application : IApplication { }
}

namespace OBRIVIA.Interfaces.Embedded
{
    public interface IEmbedded { }

    public class Embedded : IEmbedded { }
}

namespace OBRIVIA.SignalR
{
    public class Events { }
}
