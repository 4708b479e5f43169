/*
 * Returns map HTML for a page object. The single POST action, api/backend/Map/GetHTML, passes the
 * request's fields to Map.GetHTML and returns the result as JSON.
 */
using System.Web;
using OBRIVIA.Backend.Models.ui;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models;
using OBRIVIA.UI;
using OBRIVIA.Exceptions;
using static OBRIVIA.Backend.Models.ui.MapControllerModel;

namespace OBRIVIA.Backend.Controllers.ui
{
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class MapController : FLXController
    {
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetHTML(GetHTML getHTML)
        {
            try
            {
                // The object name and filter come before the module and page here, the opposite of
                // MailController.GetMailConfig.
                return Json(Map.GetHTML(getHTML.ObjectName, getHTML.ObjectWhere, getHTML.ModuleName, getHTML.PageName));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting map HTML", ex, this.Response));
            }
        }
    }
}
