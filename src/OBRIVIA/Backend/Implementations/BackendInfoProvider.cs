/*
 * Reports facts about the running backend: process id, root path, hosting model, product and
 * database versions, per-request instance data and update-package metadata. The constructor
 * detects the hosting model once, checking a container environment variable first and then the
 * server implementation's type name. GetInstanceData later uses that choice to add IIS or Kestrel
 * details from the current HTTP context. CurrentVersion reads the database version through a
 * shared cache. GetMetadata picks a builder by scenario, each drawing on a different source:
 * appsettings, a database table or Config.AppSettings.
 */
using System;
using System.Data;
using System.Reflection;
using OBRIVIA.Caching;
using OBRIVIA.Models.Setup;
using OBRIVIA.Utilities.SQL;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace OBRIVIA.Backend.Implementations
{
    public class BackendInfoProvider : IApplicationInfoProvider
    {
        private readonly int _processId;
        private readonly string _physicalPath;
        private readonly HostingEnvironment _hosting;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// These locks are static, so they are shared by every instance, and concurrent version
        /// reads are serialized across the whole process rather than per provider.
        /// </summary>
        private static readonly object currentVersionLock = new();
        private static readonly object currentObriviaVersionLock = new();
        public int ProcessId => _processId;
        public HostingEnvironment Hosting => _hosting;
        public string PhysicalPath => _physicalPath;
        public string WebRootPath => _webHostEnvironment.WebRootPath;
        public string CurrentVersion
        {
            get
            {
                lock (currentVersionLock)
                {
                    try
                    {
                        string currentVersion = (string)MyCache.GetItem("CurrentVersion");
                        if (currentVersion == null || RefreshVersion) // Si estamos actualizando el valor o caducó en el cache la cogemos de la base de datos
                        {
                            // A null result from the scalar function falls back to 1.0.0.0. The
                            // value is written back to the cache and the flag is cleared, so the
                            // next read is served from the cache.
                            currentVersion = SQLUtilities.GetValueSQL("select dbo.fNet_GetCurrentVersion()")?.ToString() ?? "1.0.0.0";
                            MyCache.AddItem("CurrentVersion", currentVersion);
                            RefreshVersion = false;
                        }
                        return currentVersion;
                    }
                    catch { return "1.0.0.0"; } // Si falla devolvemos algo válido
                }
            }
        }
        public string CurrentObriviaVersion => CurrentProductVersion;
        public string CurrentProductVersion
        {
            get
            {
                lock (currentObriviaVersionLock)
                {
                    // Comes from the entry assembly's version metadata, not from the database, so
                    // it can differ from CurrentVersion; a missing assembly or version gives
                    // 1.0.0.0.
                    return Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "1.0.0.0";
                }
            }
        }
        /// <summary>
        /// Setting this to true makes the next CurrentVersion read query the database even when a
        /// cached value exists; that getter resets it to false.
        /// </summary>
        public bool RefreshVersion { get; set; } = false;
        public BackendInfoProvider(IServer server, IWebHostEnvironment webHostEnvironment, IHttpContextAccessor httpContextAccessor, IConfiguration configuration)
        {
            _processId = Environment.ProcessId;
            _webHostEnvironment = webHostEnvironment;
            _httpContextAccessor = httpContextAccessor;
            _configuration = configuration;
            var path = AppDomain.CurrentDomain.BaseDirectory.Replace(System.IO.Path.DirectorySeparatorChar, '/');
            // Separators are first turned into '/' so the /bin search works on Windows and Linux
            // paths alike. For example, C:\app\bin\Release\ becomes C:/app, because everything
            // from the first /bin is cut; a path without /bin is kept whole, trailing slash
            // included.
            _physicalPath = path.IndexOf("/bin") == -1 ? path : path[..path.IndexOf("/bin")];

            // Detectar si estamos en contenedor Linux
            string runningInContainer = Environment.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER");
            // The container check runs first, so a Kestrel server inside a container is reported
            // as Linux.
            if (!string.IsNullOrEmpty(runningInContainer)
                && runningInContainer.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                _hosting = HostingEnvironment.Linux;
                return;
            }

            // Detectar Kestrel
            if (server.GetType().Name.Equals("KestrelServerImpl", StringComparison.OrdinalIgnoreCase))
            {
                _hosting = HostingEnvironment.Kestrel;
                return;
            }

            // Detectar IIS
            if (server.GetType().Name.Equals("IISHttpServer", StringComparison.OrdinalIgnoreCase))
            {
                _hosting = HostingEnvironment.IIS;
                return;
            }
        }
        /// <summary>
        /// Needs an active HTTP context, because the protocol, the IIS variables and the port all
        /// come from the current request.
        /// </summary>
        public AppInstanceData GetInstanceData()
        {
            HttpContext httpContext = _httpContextAccessor.HttpContext;

            AppInstanceData myInstanceData = new AppInstanceData
            {
                Protocol = httpContext.Request.IsHttps ? "https" : "http",
                PhysicalPath = _physicalPath,
                Hosting = _hosting,
                Context = UpdaterRequestContext.App
            };

            if (_hosting == HostingEnvironment.IIS)
            {
                // A missing APP_POOL_ID or a non-numeric INSTANCE_ID throws rather than returning
                // partial data. An empty PathBase is reported as the root "/".
                myInstanceData.IIS = new IISConfig
                {
                    PoolName = httpContext.GetServerVariable("APP_POOL_ID") ?? throw new InvalidOperationException("Failed to retrieve APP_POOL_ID from server variables."),
                    VirtualPath = String.IsNullOrEmpty(httpContext.Request.PathBase) ? "/" : httpContext.Request.PathBase,
                    InstanceId = int.TryParse(httpContext.GetServerVariable("INSTANCE_ID"), out var instanceId)
                        ? instanceId
                        : throw new InvalidOperationException("Failed to retrieve INSTANCE_ID from server variables.")
                };
            }
            else if (_hosting == HostingEnvironment.Kestrel)
            {
                // The port is formatted with a leading colon, so local port 5000 gives ":5000".
                myInstanceData.Kestrel = new KestrelConfig
                {
                    PortNumber = $":{httpContext.Connection.LocalPort}",
                    ProcessId = _processId
                };
            }
            return myInstanceData;
        }

        public UpdateMetadata GetMetadata(MetadataRetrievalScenario context)
        {
            // Any scenario other than the three handled values throws InvalidOperationException.
            return context switch
            {
                MetadataRetrievalScenario.InstallDatabase => GetInstallDatabaseMetadata(),
                MetadataRetrievalScenario.UpdateDatabase => GetUpdateDatabaseMetadata(),
                MetadataRetrievalScenario.UpdateApplication => GetUpdateApplicationMetadata(),
                _ => throw new InvalidOperationException("Unsupported metadata context")
            };
        }
        private UpdateMetadata GetInstallDatabaseMetadata()
        {
            // The DatabaseNuget configuration section is bound and checked by CheckStatus before
            // use; the reported current version is the assembly version.
            var databaseNuget = new OBRIVIA.Models.Setup.DatabaseNuget();
            _configuration.Bind("DatabaseNuget", databaseNuget);

            // Validación rápida antes de usar
            databaseNuget.CheckStatus();

            // Obtener la URL del NuGet de la base de datos
            return new UpdateMetadata
            {
                PackageId = databaseNuget.PackageId,
                CurrentVersion = CurrentProductVersion,
                NugetUrl = databaseNuget.NugetUrl,
                PreReleaseVersions = databaseNuget.PreReleaseVersions
            };
        }
        private UpdateMetadata GetUpdateDatabaseMetadata()
        {

            string currentPackageId = null;
            string currentNugetUrl = null;
            bool currentPreReleaseVersions = false;
            // Only the first matching row is read. With no row, the metadata gets empty strings
            // and PreReleaseVersions false.
            DataTable dt = SQLUtilities.ExecuteSqlToDataTable("SELECT PackageId,NugetUrl,PreReleaseVersions FROM dbo.DbConnectionStrings WHERE Active = 1 AND PackageId is not null AND NugetUrl is not null AND ConnStringId='ConfConnectionString'");
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                currentPackageId = row["PackageId"]?.ToString();
                currentNugetUrl = row["NugetUrl"]?.ToString();
                // A NULL column counts as false and never reaches Convert.ToBoolean.
                currentPreReleaseVersions = row["PreReleaseVersions"] != DBNull.Value && Convert.ToBoolean(row["PreReleaseVersions"]);
            }
            return new UpdateMetadata
            {
                PackageId = currentPackageId ?? "",
                CurrentVersion = CurrentProductVersion,
                NugetUrl = currentNugetUrl ?? "",
                PreReleaseVersions = currentPreReleaseVersions
            };
        }
        private UpdateMetadata GetUpdateApplicationMetadata()
        {
            // ProjectName and AutoUpdateURL are required and throw when absent. The other settings
            // default to empty or false, including an AutoUpdateBeta that is not a valid boolean.
            // Here CurrentVersion is the database version.
            return new UpdateMetadata
            {
                ProjectName = Config.AppSettings["ProjectName"]?.Value
                    ?? throw new InvalidOperationException("Failed to retrieve ProjectName setting."),
                PackageId = Config.AppSettings["AutoUpdatePackageId"]?.Value ?? "",
                NugetUrl = Config.AppSettings["AutoUpdateURL"]?.Value
                    ?? throw new InvalidOperationException("Failed to retrieve AutoUpdateURL setting."),
                CurrentVersion = CurrentVersion,
                NewVersion = Config.AppSettings["OverrideUpdateVersion"]?.Value ?? "",
                PreReleaseVersions = bool.TryParse(Config.AppSettings["AutoUpdateBeta"]?.Value, out bool value) ? value : false
            };
        }
    }
}
