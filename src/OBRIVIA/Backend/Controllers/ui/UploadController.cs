/*
 * Handles two POST endpoints for uploads. One sends a Base64-encoded file, with its name, target
 * path, mode, owning object, property and form values, to the UI upload handler. The other fetches
 * the upload configuration for an object on a page. Results go back as JSON, and localized
 * failures go back as a JSON error.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using Microsoft.AspNetCore.Mvc;
using System;
namespace OBRIVIA.Backend.Controllers.ui
{
    [Route("api/backend/[controller]/[action]")]
    [ApiController]

    public class UploadController : FLXController
    {
        /// <summary>
        /// Uploads file.
        /// </summary>
        /// <param name="upload">Params.</param>
        /// <returns>Return data after upload.</returns>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult Upload(UploadControllerModel.Upload upload)
        {
            try
            {
                // The file arrives inside the request body as Base64 text, not as a multipart
                // form, so its whole content is bound into the model as a string before the
                // handler runs.
                return Json(OBRIVIA.UI.Upload.UploadFile(upload.Base64, upload.Name, upload.Path, upload.Mode, upload.ObjectName, upload.PropertyName, upload.FormValues));
            }
            catch (OBRIVIA.Exceptions.LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error uploading", ex, this.Response));
            }
        }

        /// <summary>
        /// Gets config.
        /// </summary>
        /// <param name="getConfig">Params.</param>
        /// <returns>Object</returns>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetConfig(UploadControllerModel.GetConfig getConfig)
        {
            try
            {
                return Json(OBRIVIA.UI.Upload.GetConfig(getConfig.ObjectName, getConfig.ObjectWhere, getConfig.ModuleName, getConfig.PageName));
            }
            catch (OBRIVIA.Exceptions.LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting configuration", ex, this.Response));
            }
        }
    }
}
