using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Caching.Memory;
using OBRIVIA.Models.Endpoint;
using OBRIVIA.Models.Setup;

namespace OBRIVIA.Utilities.Updater.Constants
{
    /// <summary>A copy of a new version or a switch to a kept one.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum UpdaterAction { Copy, Switch }

    /// <summary>The updater's step.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum UpdaterOperation { Copy, Commit, Rollback }
}

namespace OBRIVIA.Utilities.Updater.Helpers
{
    using OBRIVIA.Utilities.Updater.Constants;

    /// <summary>Hands requests to the updater, a separate program, in the file the UpdaterRequestPath setting names.</summary>
    public static class UpdateHelper
    {
        /// <summary>Whether the new version (a folder beside the application) ships another updater than the application's or its companion's.</summary>
        public static Task<bool> SelfUpdate(string physicalPath, UpdateMetadata metadata, string companionPath)
        {
            string shipped = UpdaterVersion(Path.Combine(physicalPath, "..", metadata.NewVersion ?? ""));
            return Task.FromResult(shipped != null && new[] { physicalPath, companionPath }.Any(p => p != null && UpdaterVersion(p) != shipped));
        }

        // The updater's version: version.txt beside its request file.
        private static string UpdaterVersion(string appPath)
        {
            string file = Path.Combine(Path.GetDirectoryName(RequestPath(appPath)), "version.txt");
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }

        private static string RequestPath(string physicalPath) => Path.Combine(physicalPath, Config.AppSettings["UpdaterRequestPath"].Value);

        /// <summary>Writes the updater's request; the operation's state stays in the cache.</summary>
        public static void Run(UpdaterRequest request, UpdaterOperation operation, string physicalPath, IMemoryCache memoryCache, UpdaterOperation? failedOperation = null, int? errorCode = null)
        {
            var state = new { Operation = operation, FailedOperation = failedOperation, ErrorCode = errorCode, Request = (object)request };
            string file = RequestPath(physicalPath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(state));
            memoryCache.Set(Key((request as UpdaterUpdateRequest)?.Metadata?.ProjectName ?? request.ProjectName, UpdaterRequestContext.Backend), state);
        }

        /// <summary>Ends a project's operation: drops its state.</summary>
        public static Task Stop(string projectName, UpdaterRequestContext context, IMemoryCache memoryCache)
        {
            memoryCache.Remove(Key(projectName, context));
            return Task.CompletedTask;
        }

        private static string Key(string projectName, UpdaterRequestContext context) => $"Updater_{projectName}_{context}";
    }
}
