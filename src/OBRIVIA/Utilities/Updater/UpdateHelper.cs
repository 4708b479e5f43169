using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Caching.Memory;
using OBRIVIA.Models.Endpoint;
using OBRIVIA.Models.Setup;

namespace OBRIVIA.Utilities.Updater.Constants
{
    /// <summary>
    /// What the user changes: a copy of a new version (an update) or a switch to a kept version.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum UpdaterAction { Copy, Switch }

    /// <summary>
    /// The updater's step.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum UpdaterOperation { Copy, Commit, Rollback }
}

namespace OBRIVIA.Utilities.Updater.Helpers
{
    using OBRIVIA.Utilities.Updater.Constants;

    /// <summary>
    /// Hands requests to the updater (a separate program): it reads them from the file the UpdaterRequestPath setting names, under the application's folder.
    /// </summary>
    public static class UpdateHelper
    {
        private static readonly JsonSerializerOptions options = new() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

        /// <summary>
        /// The file where the updater reads its request; the updater's version is in version.txt beside it.
        /// </summary>
        public static string RequestPath(string physicalPath) => Path.Combine(physicalPath, Config.AppSettings["UpdaterRequestPath"]?.Value ?? "updater/request.json");

        /// <summary>
        /// Whether the updater must be updated first: the new version (a folder beside the application) ships an updater other than the application's or its companion's.
        /// </summary>
        public static async Task<bool> SelfUpdate(string physicalPath, UpdateMetadata metadata, string companionPath)
        {
            string shipped = await UpdaterVersion(Path.Combine(Path.GetDirectoryName(physicalPath.TrimEnd('/')), metadata.NewVersion ?? ""));
            return shipped != null && (shipped != await UpdaterVersion(physicalPath) || companionPath != null && shipped != await UpdaterVersion(companionPath));
        }

        private static async Task<string> UpdaterVersion(string appPath)
        {
            string file = Path.Combine(Path.GetDirectoryName(RequestPath(appPath)), "version.txt");
            return File.Exists(file) ? (await File.ReadAllTextAsync(file)).Trim() : null;
        }

        /// <summary>
        /// Writes the request for the updater and keeps the operation's state in the cache.
        /// </summary>
        public static void Run(UpdaterRequest request, UpdaterOperation operation, string physicalPath, IMemoryCache memoryCache, UpdaterOperation? failedOperation = null, int? errorCode = null)
        {
            var state = new { Operation = operation, FailedOperation = failedOperation, ErrorCode = errorCode, RequestedAt = DateTime.UtcNow, Request = (object)request };
            string file = RequestPath(physicalPath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(state, options));
            memoryCache.Set(Key((request as UpdaterUpdateRequest)?.Metadata?.ProjectName ?? request.ProjectName, UpdaterRequestContext.Backend), state);
        }

        /// <summary>
        /// Ends a project's operation: drops its state.
        /// </summary>
        public static Task Stop(string projectName, UpdaterRequestContext context, IMemoryCache memoryCache)
        {
            memoryCache.Remove(Key(projectName, context));
            return Task.CompletedTask;
        }

        private static string Key(string projectName, UpdaterRequestContext context) => $"Updater_{projectName}_{context}";
    }
}
