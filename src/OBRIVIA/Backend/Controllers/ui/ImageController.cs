/*
 * Exposes one POST endpoint, api/backend/Image/SaveFile. Its request model comes from the aliased
 * flxInterfaces.Models.ui namespace, not this project's model namespace, and the action forwards
 * the upload to OBRIVIA.UI.Image.SaveFile and returns the result as JSON.
 */
using OBRIVIA.Backend.Models;
using flxUI = flxInterfaces.Models.ui;
using OBRIVIA.UI;
using Microsoft.AspNetCore.Mvc;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <exclude />
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class ImageController : FLXController
    {
        #region Constructors
        #endregion

        #region Methods
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult SaveFile(flxUI.ImageControllerModel.SaveFile saveFile)
        {
            try
            {
                // CurrentValue, FileName and Name travel with the new Base64 content; the
                // positional order must match Image.SaveFile.
                return Json(OBRIVIA.UI.Image.SaveFile(saveFile.Mode, saveFile.ObjectName, saveFile.PropertyName, saveFile.FileName, saveFile.Base64, saveFile.CurrentValue, saveFile.FormValues, saveFile.Name));
            }
            catch (Exceptions.LocalizedException exc)
            {
                return Json(AjaxError.AjaxGenericException("Error saving file", exc, Response));
            }
        }
        #endregion

    }
}
