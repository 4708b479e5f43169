using OBRIVIA.Backend;
using OBRIVIA.Caching;
using OBRIVIA.Models.Setup;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Utilities.Updater.Models
{
    /// <summary>The application's current version and the newest one on its NuGet feed.</summary>
    public class VersionHelper
    {
        public string CurrentVersion { get; set; }
        public string NewestVersion { get; set; }

        /// <summary>Both versions; the newest from the feed when not cached or when forced.</summary>
        public static Task<VersionHelper> Get(IApplicationInfoProvider applicationInfo, bool force)
        {
            UpdateMetadata metadata = applicationInfo.GetMetadata(MetadataRetrievalScenario.UpdateApplication);
            string newest = (force ? null : MyCache.GetItem("NewestVersion") as string) ?? Util.NewestVersion(metadata.NugetUrl, metadata.PackageId, metadata.PreReleaseVersions);
            if (newest != null) MyCache.AddItem("NewestVersion", newest);
            return Task.FromResult(new VersionHelper { CurrentVersion = metadata.CurrentVersion, NewestVersion = newest });
        }

        /// <summary>A version kept beside the application (a folder named by the version).</summary>
        public class VersionRecord
        {
            public string Version { get; set; }
            public string Path { get; set; }
            public bool Current { get; set; }

            /// <summary>The versions beside the application's folder, oldest first.</summary>
            public static List<VersionRecord> List(string physicalPath)
            {
                var application = new DirectoryInfo(physicalPath.TrimEnd('/'));
                return application.Parent.GetDirectories().Where(d => System.Version.TryParse(d.Name, out _)).OrderBy(d => System.Version.Parse(d.Name))
                    .Select(d => new VersionRecord { Version = d.Name, Path = d.FullName, Current = d.FullName == application.FullName }).ToList();
            }
        }
    }
}
