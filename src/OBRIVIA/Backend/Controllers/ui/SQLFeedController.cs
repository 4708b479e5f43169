/*
 * Exposes one POST endpoint that hands the request's object name, object where, module and page
 * names to the UI SQL feed builder. It returns that builder's result as JSON, or a JSON error when
 * the builder throws a localized exception.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using Microsoft.AspNetCore.Mvc;
namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// [controller] drops the Controller suffix and [action] is the method name, so this action
    /// answers POST api/backend/SQLFeed/GetHTML.
    /// </summary>
    [Route("api/backend/[controller]/[action]")]
    [ApiController]

    public class SQLFeedController : FLXController
    {
        /// <summary>
        /// Gets SQL html.
        /// </summary>
        /// <param name="getHTML">Arguments.</param>
        /// <returns>SQL feed HTML.</returns>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetHTML(SQLFeedControllerModel.GetHTML getHTML)
        {
            try
            {
                return Json(OBRIVIA.UI.SQLFeed.GetHTML(getHTML.ObjectName, getHTML.ObjectWhere, getHTML.ModuleName, getHTML.PageName));
            }
            catch (OBRIVIA.Exceptions.LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting SQL feed HTML", ex, this.Response));
            }
        }
    }
}
