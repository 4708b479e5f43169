/*
 * Exposes one POST endpoint that forwards the request's object name, object where, module and page
 * names to the UI spark line builder and returns its output as JSON.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using Microsoft.AspNetCore.Mvc;
namespace OBRIVIA.Backend.Controllers.ui
{
    [Route("api/backend/[controller]/[action]")]
    [ApiController]

    public class SparkLineController : FLXController
    {
        /// <summary>
        /// Gets spark line html.
        /// </summary>
        /// <param name="getHTML">Arguments.</param>
        /// <returns>Spark line HTML.</returns>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetHTML(SparkLineControllerModel.GetHTML getHTML)
        {
            try
            {
                return Json(OBRIVIA.UI.SparkLine.GetHTML(getHTML.ObjectName, getHTML.ObjectWhere, getHTML.ModuleName, getHTML.PageName));
            }
            catch (OBRIVIA.Exceptions.LocalizedException ex)
            {
                // The error helper receives the message, the exception and the current Response,
                // and other exception types are not caught here.
                return Json(AjaxError.AjaxGenericException("Error getting spark line HTML", ex, this.Response));
            }
        }
    }
}
