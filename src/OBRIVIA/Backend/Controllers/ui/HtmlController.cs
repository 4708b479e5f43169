/*
 * Exposes one POST endpoint, api/backend/Html/GetHTML, that returns the result of
 * OBRIVIA.UI.Html.GetHTML for the requested object, module and page as JSON.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;
using Microsoft.AspNetCore.Mvc;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <exclude />
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class HtmlController : FLXController
    {
        #region Constructors
        #endregion

        #region Methods
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetHTML(HtmlControllerModel.GetHTML getHTML)
        {
            try
            {
                // Defaults is forwarded together with the page identifiers, and this action
                // neither reads nor changes it.
                return Json(OBRIVIA.UI.Html.GetHTML(getHTML.ObjectName, getHTML.ObjectWhere, getHTML.ModuleName, getHTML.PageName, getHTML.Defaults));
            }
            catch (Exceptions.LocalizedException exc)
            {
                return Json(AjaxError.AjaxGenericException("Error getting HTML", exc, Response));
            }
        }
        #endregion

    }
}
