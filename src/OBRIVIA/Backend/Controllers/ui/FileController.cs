/*
 * Exposes one POST endpoint, api/backend/File/SaveFile, that hands an uploaded Base64 file and the
 * submitted form values to OBRIVIA.UI.File.SaveFile and returns its result as JSON.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using Microsoft.AspNetCore.Mvc;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <exclude />
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class FileController : FLXController
    {
        #region Constructors
        #endregion

        #region Methods
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult SaveFile(FileControllerModel.SaveFile saveFile)
        {
            try
            {
                // Arguments are passed by position, so this order must match the parameter list of
                // File.SaveFile.
                return Json(OBRIVIA.UI.File.SaveFile(saveFile.Mode, saveFile.ObjectName, saveFile.PropertyName, saveFile.Base64, saveFile.Name, saveFile.FormValues));
            }
            catch (Exceptions.LocalizedException exc)
            {
                return Json(AjaxError.AjaxGenericException("Error saving file", exc, Response));
            }
        }
        #endregion

    }
}
