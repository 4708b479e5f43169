namespace OBRIVIA.Models.Setup
{
    public enum HostingEnvironment { Kestrel, IIS, Linux }

    public enum UpdaterRequestContext { App, Backend }

    public enum MetadataRetrievalScenario { InstallDatabase, UpdateDatabase, UpdateApplication, UpdateWaitingContext = UpdateApplication }

    public class IISConfig
    {
        public string PoolName { get; set; }
        public string VirtualPath { get; set; }
        public int InstanceId { get; set; }
    }

    public class KestrelConfig
    {
        public string PortNumber { get; set; }
        public int ProcessId { get; set; }
    }

    /// <summary>
    /// Where and how an instance of the application runs.
    /// </summary>
    public class AppInstanceData
    {
        public string Protocol { get; set; }
        public string PhysicalPath { get; set; }
        public HostingEnvironment Hosting { get; set; }
        public UpdaterRequestContext Context { get; set; }
        public IISConfig IIS { get; set; }
        public KestrelConfig Kestrel { get; set; }
    }

    /// <summary>
    /// The package, feed and versions of an update.
    /// </summary>
    public class UpdateMetadata
    {
        public string ProjectName { get; set; }
        public string PackageId { get; set; }
        public string CurrentVersion { get; set; }
        public string NewVersion { get; set; }
        public string NugetUrl { get; set; }
        public bool PreReleaseVersions { get; set; }
    }

    /// <summary>
    /// The configuration's DatabaseNuget section.
    /// </summary>
    public class DatabaseNuget
    {
        public string PackageId { get; set; }
        public string NugetUrl { get; set; }
        public bool PreReleaseVersions { get; set; }

        public void CheckStatus()
        {
            if (string.IsNullOrWhiteSpace(PackageId) || string.IsNullOrWhiteSpace(NugetUrl)) throw new InvalidOperationException("DatabaseNuget needs PackageId and NugetUrl.");
        }
    }
}
