using OBRIVIA.Models.Endpoint;
using OBRIVIA.Models.Setup;
using OBRIVIA.Utilities.Updater.Constants;
using OBRIVIA.Utilities.Updater.Helpers;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;


namespace OBRIVIA.Backend.Services.Setup
{
    /// <summary>
    /// Service layer responsible for orchestrating application update operations.
    /// Acts as the bridge between the API controller and the lower-level updater infrastructure (UpdateHelper).
    /// All methods are stateless: every piece of context needed to perform an action is carried by the request object itself.
    /// </summary>
    public static class UpdateService
    {
        /// <summary>
        /// Applies a new version of the application that is already added on the physical file system.
        /// </summary>
        /// <param name="frontRequest">The user action and any required input parameters.</param>
        /// <param name="applicationInfo">Provides physical folder locations for the application / curent user</param>
        /// <param name="memoryCache">Cache service to manage shared state between instances</param>
        /// <returns>Constructed request object to be sent to the updater.</returns>
        public static UpdaterUpdateRequest StartUpdate(
            BackUpdaterUpdateRequest frontRequest,
            IApplicationInfoProvider applicationInfo,
            IMemoryCache memoryCache)
        {
            AppInstanceData appData = applicationInfo.GetInstanceData();
            UpdateMetadata waitingContext = applicationInfo.GetMetadata(MetadataRetrievalScenario.UpdateWaitingContext);
            waitingContext.NewVersion = frontRequest.Version;
            var updaterRequest = new UpdaterUpdateRequest()
            {
                Callback = frontRequest.Callback,
                Metadata = waitingContext,
                CallingApp = appData,
                CompanionApp = frontRequest.AppData,
                UpdateUpdaterRequired = UpdateHelper.SelfUpdate(
                            appData.PhysicalPath,
                            waitingContext,
                            frontRequest.AppData.PhysicalPath).Result,
                StartedAt = frontRequest.StartedAt
            };
            UpdateHelper.Run(updaterRequest, UpdaterOperation.Copy, appData.PhysicalPath, memoryCache);
            updaterRequest.CompanionApp = appData;
            updaterRequest.CallingApp = frontRequest.AppData;
            return updaterRequest;
        }

        /// <summary>
        /// Commits either a pending update or a version switch depending on the requested action.
        /// Builds an update request or a switch request based on frontRequest.Action.
        /// </summary>
        /// <param name="frontRequest">The user action and any required input parameters.</param>
        /// <param name="applicationInfo">Provides physical folder locations for the application / curent user</param>
        /// <param name="memoryCache">Cache service to manage shared state between instances</param>
        /// <returns>Constructed request object to be sent to the updater.</returns>
        public static dynamic CommitChanges(
            BackUpdaterCommitRequest frontRequest,
            IApplicationInfoProvider applicationInfo,
            IMemoryCache memoryCache)
        {
            AppInstanceData appData = applicationInfo.GetInstanceData();
            UpdateMetadata waitingContext = applicationInfo.GetMetadata(MetadataRetrievalScenario.UpdateWaitingContext);
            waitingContext.NewVersion = frontRequest.Version;
            dynamic updaterRequest;
            switch (frontRequest.Action)
            {
                case UpdaterAction.Copy:
                    updaterRequest = new UpdaterUpdateRequest()
                    {
                        Callback = frontRequest.Callback,
                        Metadata = waitingContext,
                        CallingApp = appData,
                        CompanionApp = frontRequest.AppData,
                        StartedAt = frontRequest.StartedAt
                    };
                    break;
                default:
                    updaterRequest = new UpdaterSwitchRequest()
                    {
                        Callback = frontRequest.Callback,
                        CallingApp = appData,
                        CompanionApp = frontRequest.AppData,
                        CurrentVersion = applicationInfo.CurrentVersion,
                        Version = frontRequest.Version,
                        ProjectName = waitingContext.ProjectName,
                        StartedAt = frontRequest.StartedAt
                    };
                    break;
            }
            UpdateHelper.Run(updaterRequest, UpdaterOperation.Commit, appData.PhysicalPath, memoryCache);
            updaterRequest.CompanionApp = appData;
            updaterRequest.CallingApp = frontRequest.AppData;
            return updaterRequest;
        }

        /// <summary>
        /// Reverts a previously committed update back to the original version.
        /// </summary>
        /// <param name="frontRequest">The user action and any required input parameters.</param>
        /// <param name="applicationInfo">Provides physical folder locations for the application / curent user</param>
        /// <param name="memoryCache">Cache service to manage shared state between instances</param>
        public static void RollbackChanges(
            BackUpdaterRollbackRequest frontRequest,
            IApplicationInfoProvider applicationInfo,
            IMemoryCache memoryCache)
        {
            Task stopAsync = UpdateHelper.Stop(frontRequest.ProjectName, UpdaterRequestContext.Backend, memoryCache);
            dynamic updaterRequest;
            switch (frontRequest.FailedAction)
            {
                case UpdaterAction.Copy:
                    updaterRequest = new UpdaterUpdateRequest()
                    {
                        Callback = frontRequest.Callback,
                        Metadata = new UpdateMetadata() { ProjectName = frontRequest.ProjectName },
                        CallingApp = applicationInfo.GetInstanceData(),
                        StartedAt = frontRequest.StartedAt
                    };
                    break;
                default:
                    updaterRequest = new UpdaterSwitchRequest()
                    {
                        Callback = frontRequest.Callback,
                        CallingApp = applicationInfo.GetInstanceData(),
                        ProjectName = frontRequest.ProjectName,
                        StartedAt = frontRequest.StartedAt
                    };
                    break;
            }
            UpdateHelper.Run(updaterRequest, UpdaterOperation.Rollback, applicationInfo.PhysicalPath, memoryCache, frontRequest.FailedOperation, frontRequest.ErrorCode);
        }

        /// <summary>
        /// Begins the process of switching the active application to the specified version.
        /// </summary>
        /// <param name="frontRequest">The user action and any required input parameters.</param>
        /// <param name="applicationInfo">Provides physical folder locations for the application / curent user</param>
        /// <param name="memoryCache">Cache service to manage shared state between instances</param>
        /// <returns>Constructed request object to be sent to the updater.</returns>
        public static UpdaterSwitchRequest StartSwitchVersion(
            BackUpdaterSwitchRequest frontRequest,
            IApplicationInfoProvider applicationInfo,
            IMemoryCache memoryCache)
        {
            AppInstanceData appData = applicationInfo.GetInstanceData();
            UpdateMetadata waitingContext = applicationInfo.GetMetadata(MetadataRetrievalScenario.UpdateWaitingContext);
            var updaterRequest = new UpdaterSwitchRequest()
            {
                Callback = frontRequest.Callback,
                CallingApp = appData,
                CompanionApp = frontRequest.AppData,
                CurrentVersion = applicationInfo.CurrentVersion,
                Version = frontRequest.Version,
                ProjectName = waitingContext.ProjectName,
                StartedAt = frontRequest.StartedAt
            };
            UpdateHelper.Run(updaterRequest, UpdaterOperation.Copy, appData.PhysicalPath, memoryCache);
            updaterRequest.CompanionApp = appData;
            updaterRequest.CallingApp = frontRequest.AppData;
            return updaterRequest;
        }

        /// <summary>
        /// Software cleanup service to remove unused versions from the application bucket
        /// </summary>
        /// <param name="frontRequest">The user action and any required input parameters.</param>
        /// <param name="applicationInfo">Provides physical folder locations for the application / curent user</param>
        /// <param name="memoryCache">Cache service to manage shared state between instances</param>
        /// <returns>The project name of the application.</returns>
        public static string DeleteVersion(
            BackUpdaterDeleteRequest frontRequest,
            IApplicationInfoProvider applicationInfo,
            IMemoryCache memoryCache)
        {
            AppInstanceData appData = applicationInfo.GetInstanceData();
            UpdateMetadata waitingContext = applicationInfo.GetMetadata(MetadataRetrievalScenario.UpdateWaitingContext);
            var updaterRequest = new UpdaterDeleteRequest()
            {
                Callback = frontRequest.Callback,
                CallingApp = appData,
                Version = frontRequest.Version,
                ProjectName = waitingContext.ProjectName,
                StartedAt = frontRequest.StartedAt
            };
            UpdateHelper.Run(updaterRequest, UpdaterOperation.Copy, appData.PhysicalPath, memoryCache);
            return waitingContext.ProjectName;
        }
    }
}
