/*
 * Serves one POST endpoint, api/backend/EasyLine/GetHTML, which passes the object name, object
 * where, module name and page name from the bound GetHTML model to EasyLine.GetHTML and returns
 * the result as JSON, while a LocalizedException yields the AjaxError.AjaxGenericException object
 * as JSON instead.
 */
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.UI;
using OBRIVIA.Web;
using PostSharp.Patterns.Diagnostics;
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui.EasyLineControllerModel;
using OBRIVIA.Exceptions;
using OBRIVIA.Localization;

namespace OBRIVIA.Backend.Controllers.ui
{
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class EasyLineController : FLXController
    {
        [HttpPost]
        [Compress]
        [BlacklistCheck]
        public ActionResult GetHTML(GetHTML getHTML)
        {
            try
            {
                return Json(EasyLine.GetHTML(getHTML.ObjectName, getHTML.ObjectWhere, getHTML.ModuleName, getHTML.PageName));
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error getting easy line HTML", e, Response));
            }
        }
    }
}
