using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using OBRIVIA.Backend.Services.Setup;
using OBRIVIA.Models.Endpoint;

namespace OBRIVIA.Backend.Controllers
{
    /// <summary>
    /// The application's updates: each request goes to UpdateService with the application's info and the cache.
    /// </summary>
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class UpdateController(IApplicationInfoProvider applicationInfo, IMemoryCache memoryCache) : FLXController
    {
        [HttpPost]
        public ActionResult StartUpdate(BackUpdaterUpdateRequest request) => Json(UpdateService.StartUpdate(request, applicationInfo, memoryCache));

        [HttpPost]
        public ActionResult CommitChanges(BackUpdaterCommitRequest request) => Json(UpdateService.CommitChanges(request, applicationInfo, memoryCache));

        [HttpPost]
        public ActionResult RollbackChanges(BackUpdaterRollbackRequest request)
        {
            UpdateService.RollbackChanges(request, applicationInfo, memoryCache);
            return Json(true);
        }

        [HttpPost]
        public ActionResult StartSwitchVersion(BackUpdaterSwitchRequest request) => Json(UpdateService.StartSwitchVersion(request, applicationInfo, memoryCache));

        [HttpPost]
        public ActionResult DeleteVersion(BackUpdaterDeleteRequest request) => Json(UpdateService.DeleteVersion(request, applicationInfo, memoryCache));
    }
}
