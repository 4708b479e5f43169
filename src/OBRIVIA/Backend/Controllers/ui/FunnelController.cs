/*
 * Exposes one POST endpoint, api/backend/Funnel/GetHTML, which asks OBRIVIA.UI.Funnel.GetHTML for
 * the markup described by the request and returns it inside a JSON response rather than as raw
 * HTML.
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
    public class FunnelController : FLXController
    {
        #region Constructors
        #endregion

        #region Methods
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetHTML(FunnelControllerModel.GetHTML getHTML)
        {
            try
            {
                // Besides ObjectWhere, this call takes an AdditionalWhere filter; both are passed
                // through separately and are not combined here.
                return Json(OBRIVIA.UI.Funnel.GetHTML(getHTML.ObjectName, getHTML.ObjectWhere, getHTML.AdditionalWhere, getHTML.ModuleName, getHTML.PageName));
            }
            catch (Exceptions.LocalizedException exc)
            {
                return Json(AjaxError.AjaxGenericException("Error getting funnel HTML", exc, Response));
            }
        }
        #endregion

    }
}
