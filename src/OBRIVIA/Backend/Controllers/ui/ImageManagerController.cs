/*
 * Exposes the image endpoints for an object: listing images, adding one, removing one or all,
 * updating one, reading classifications and downloading all. Each POST action binds a request
 * model from flxInterfaces.Models.ui and forwards its fields to the matching static method of
 * OBRIVIA.UI.ImageManager. The result goes back as JSON. Object ids are turned into strings with
 * ToString before the call. A LocalizedException from any action becomes a JSON error through
 * AjaxError, and other exceptions are not caught here.
 */
using OBRIVIA.Backend.Models;
using flxUI = flxInterfaces.Models.ui;
using OBRIVIA.UI;
using OBRIVIA.Web;
using Microsoft.AspNetCore.Mvc;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <exclude />
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class ImageManagerController : FLXController
    {
        #region Constructors
        #endregion

        #region Methods
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetImages(flxUI.ImageManagerControllerModel.GetImages getImages)
        {
            try
            {
                // ObjectId is converted to text while ImageId is passed as given, and here the
                // object id comes before ObjectName, the reverse of the order SetImage uses.
                return Json(OBRIVIA.UI.ImageManager.GetImages(getImages.ObjectId.ToString(), getImages.ObjectName, getImages.ImageId, getImages.AdditionalWhere, getImages.imageClassId));
            }
            catch (Exceptions.LocalizedException exc)
            {
                return Json(AjaxError.AjaxGenericException("Error getting image", exc, Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult SetImage(flxUI.ImageManagerControllerModel.SetImage setImage)
        {
            try
            {
                // Besides the request fields, the call adds GlobalVars.ConfToken and a fixed
                // literal argument that a client cannot supply. IgnoreIfExists and the two process
                // names are forwarded as sent.
                return Json(OBRIVIA.UI.ImageManager.SetImage(setImage.ObjectName, setImage.ObjectId.ToString(), setImage.Name, setImage.Base64, setImage.IgnoreIfExists, GlobalVars.ConfToken, setImage.imageClassId, "", setImage.LastProcessName, setImage.LastAfterProcessName));
            }
            catch (Exceptions.LocalizedException exc)
            {
                return Json(AjaxError.AjaxGenericException("Error saving image", exc, Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult RemoveImage(flxUI.ImageManagerControllerModel.RemoveImage removeImage)
        {
            try
            {
                // The image is identified by ImageId and ObjectName alone, and the process names
                // are passed through unchanged.
                return Json(OBRIVIA.UI.ImageManager.RemoveImage(removeImage.ImageId, removeImage.ObjectName, removeImage.LastProcessName, removeImage.LastAfterProcessName));
            }
            catch (Exceptions.LocalizedException exc)
            {
                return Json(AjaxError.AjaxGenericException("Error removing image", exc, Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult UpdateImage(flxUI.ImageManagerControllerModel.UpdateImage updateImage)
        {
            try
            {
                // MainImage and OrderNumber are forwarded without any check in this action.
                return Json(OBRIVIA.UI.ImageManager.UpdateImage(updateImage.ImageId, updateImage.MainImage, updateImage.OrderNumber, updateImage.ObjectName));
            }
            catch (Exceptions.LocalizedException exc)
            {
                return Json(AjaxError.AjaxGenericException("Error updating image", exc, Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetClassification()
        {
            try
            {
                return Json(OBRIVIA.UI.ImageManager.GetClassification());
            }
            catch (Exceptions.LocalizedException exc)
            {
                return Json(AjaxError.AjaxGenericException("Error getting classifications", exc, Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult RemoveAllImages(flxUI.ImageManagerControllerModel.RemoveAllImages removeAllImages)
        {
            try
            {
                // Removal is scoped by ObjectId, AdditionalWhere and imageClassId; how a null or
                // empty filter is treated is left to ImageManager.RemoveAllImages.
                return Json(OBRIVIA.UI.ImageManager.RemoveAllImages(removeAllImages.ObjectName, removeAllImages.ObjectId.ToString(), removeAllImages.AdditionalWhere, removeAllImages.imageClassId));
            }
            catch (Exceptions.LocalizedException exc)
            {
                return Json(AjaxError.AjaxGenericException("Error removing all images", exc, Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult DownloadAllImages(flxUI.ImageManagerControllerModel.DownloadAllImages downloadAllImages)
        {
            try
            {
                // The download result goes back through Json like the other actions, not as a file
                // stream, so the client receives whatever object DownloadAllImages returns.
                return Json(OBRIVIA.UI.ImageManager.DownloadAllImages(downloadAllImages.ObjectName, downloadAllImages.ObjectId.ToString(), downloadAllImages.AdditionalWhere, downloadAllImages.imageClassId));
            }
            catch (Exceptions.LocalizedException exc)
            {
                return Json(AjaxError.AjaxGenericException("Error downloading all images", exc, Response));
            }
        }
        #endregion
    }
}
