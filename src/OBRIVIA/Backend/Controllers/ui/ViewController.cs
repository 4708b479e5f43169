/*
 * Exposes one POST endpoint that returns, as JSON, the view template the UI layer builds for an
 * object, module and page. The template is chosen by template id, and the request's defaults are
 * passed along with it. A localized failure becomes a JSON error.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using Microsoft.AspNetCore.Mvc;
namespace OBRIVIA.Backend.Controllers.ui
{
    [Route("api/backend/[controller]/[action]")]
    [ApiController]

    public class ViewController : FLXController
    {
        /// <summary>
        /// Gets view template.
        /// </summary>
        /// <param name="getViewTemplate">Arguments.</param>
        /// <returns>View model.</returns>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetViewTemplate(ViewControllerModel.GetViewTemplate getViewTemplate)
        {
            try
            {
                return Json(OBRIVIA.UI.View.GetViewTemplate(getViewTemplate.ObjectName, getViewTemplate.ObjectWhere, getViewTemplate.ModuleName, getViewTemplate.PageName, getViewTemplate.TemplateId, getViewTemplate.Defaults));
            }
            catch (OBRIVIA.Exceptions.LocalizedException ex)
            {
                // Other exception types are not caught and leave the action unhandled.
                return Json(AjaxError.AjaxGenericException("Error getting view template", ex, this.Response));
            }
        }
    }
}
