/*
 * Exposes two POST endpoints that take the same four request fields (object name, where clause,
 * module and page) and forward them to the Rss UI layer, returning its result as JSON. Each action
 * catches only LocalizedException and turns it into a JSON error payload built from the exception
 * and the current response, while any other exception propagates out of the action.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Exceptions;
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui.RssControllerModel;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// Route tokens resolve to paths such as api/backend/Rss/GetHTML.
    /// </summary>
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class RssController : FLXController
    {
        [HttpPost]
        [BlacklistCheck()]
        [Compress()]
        public ActionResult GetHTML(GetHTML getHTML)
        {
            try
            {                 
                return Json(OBRIVIA.UI.Rss.GetHTML(getHTML.ObjectName, getHTML.ObjectWhere, getHTML.ModuleName, getHTML.PageName));
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error getting rss HTML", e, Response));
            }
        }
        [HttpPost]
        [BlacklistCheck()]
        [Compress()]
        public ActionResult GetVersionInfo(GetVersionInfo getVersionInfo)
        {
            try
            {
                return Json(OBRIVIA.UI.Rss.GetVersionInfo(getVersionInfo.ObjectName, getVersionInfo.ObjectWhere, getVersionInfo.ModuleName, getVersionInfo.PageName));
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error getting rss HTML", e, Response));
            }
        }
    }
}
