/*
 * Handles POST api/backend/EasyPie/GetHTML by forwarding the four fields of the bound GetHTML
 * model to EasyPie.GetHTML and wrapping its result in Json. A LocalizedException is turned into a
 * JSON error object from AjaxError.AjaxGenericException, and any other exception type propagates.
 */
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.UI;
using OBRIVIA.Web;
using PostSharp.Patterns.Diagnostics;
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui.EasyPieControllerModel;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;

namespace OBRIVIA.Backend.Controllers.ui
{
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class EasyPieController : FLXController
    {
        [HttpPost]
        [Compress]
        [BlacklistCheck]
        public ActionResult GetHTML(GetHTML getHTML)
        {
            try
            {
                return Json(EasyPie.GetHTML(getHTML.ObjectName, getHTML.ObjectWhere, getHTML.ModuleName, getHTML.PageName));
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error getting easy pie HTML", e, Response));
            }
        }
    }
}
