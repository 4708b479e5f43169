using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Caching.Memory;
using OBRIVIA.Backend.Services.Setup;
using OBRIVIA.Models.Endpoint;
using OBRIVIA.Web;

namespace OBRIVIA.Backend.Controllers
{
    /// <summary>
    /// The application's updates (administrators only): each request goes to UpdateService with the application's info and the cache.
    /// </summary>
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class UpdateController(IApplicationInfoProvider applicationInfo, IMemoryCache memoryCache) : FLXController
    {
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            if (!GlobalVars.ConfToken.UserSecurity.IsAdministrator) context.Result = Forbid();
        }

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
