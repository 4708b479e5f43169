/*
 * Exposes image-recognition records for an object as POST endpoints under
 * api/backend/ImageRecognitionManager/{action}, for example
 * api/backend/ImageRecognitionManager/GetImages. Each action binds one request model from the
 * posted body, passes its fields to the matching ImageRecognitionManager method and returns that
 * result as JSON. A LocalizedException thrown during the call is turned into a JSON payload built
 * by AjaxError, with an error text specific to the action.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Exceptions;
using OBRIVIA.UI;
using OBRIVIA.Web;
using Microsoft.AspNetCore.Mvc;
using static OBRIVIA.Backend.Models.ui.ImageRecognitionManagerControllerModel;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// Controller for managing image recognition.
    /// </summary>
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class ImageRecognitionManagerController : FLXController
    {
        /// <summary>
        /// Get list of image recognition records for an object.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetImages(GetImages getImages)
        {
            // Only LocalizedException is caught below, and this holds for every action in the
            // file; any other exception type is not handled by this action.
            try
            {
                // The arguments here put ObjectId before ObjectName, while SetImage,
                // RemoveAllImages and DownloadAllImages put ObjectName first. The arguments are
                // positional, so keep each call in the order of its own manager method.
                return Json(ImageRecognitionManager.GetImages(getImages.ObjectId, getImages.ObjectName, getImages.ImageId, getImages.AdditionalWhere, getImages.imageClassId));
            }
            catch (LocalizedException ex)
            {
                // The error text, the caught exception and the current Response are passed to
                // AjaxError, and whatever it returns becomes the JSON body in place of the image
                // list.
                return Json(AjaxError.AjaxGenericException("Error getting image", ex, Response));
            }
        }

        /// <summary>
        /// Set new image for the object.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult SetImage(SetImage setImage)
        {
            try
            {
                // ConfToken comes from GlobalVars and not from the posted model, so a client
                // cannot set it. Base64, Name and IgnoreIfExists are forwarded exactly as
                // received.
                return Json(ImageRecognitionManager.SetImage(setImage.ObjectName, setImage.ObjectId, setImage.Name, setImage.Base64, setImage.IgnoreIfExists, GlobalVars.ConfToken, setImage.imageClassId));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error saving image", ex, Response));
            }
        }

        /// <summary>
        /// Remove image from the object.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult RemoveImage(RemoveImage removeImage)
        {
            try
            {
                // The image to remove is identified only by ImageId and ObjectName. No ObjectId is
                // passed, unlike RemoveAllImages, which scopes by object name, object id, extra
                // where clause and image class.
                return Json(ImageRecognitionManager.RemoveImage(removeImage.ImageId, removeImage.ObjectName));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error removing image", ex, Response));
            }
        }

        /// <summary>
        /// Update image in the object.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult UpdateImage(UpdateImage updateImage)
        {
            try
            {
                // MainImage and OrderNumber are forwarded unchanged, and this action makes no
                // range or consistency checks of its own.
                return Json(ImageRecognitionManager.UpdateImage(updateImage.ImageId, updateImage.MainImage, updateImage.OrderNumber, updateImage.ObjectName));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error updating image", ex, Response));
            }
        }

        /// <summary>
        /// Remove all images from the object.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult RemoveAllImages(RemoveAllImages removeAllImages)
        {
            try
            {
                // Passes the same four scoping fields, in the same order, as DownloadAllImages
                // below, so one set of posted values can be used for both actions.
                return Json(ImageRecognitionManager.RemoveAllImages(removeAllImages.ObjectName, removeAllImages.ObjectId, removeAllImages.AdditionalWhere, removeAllImages.imageClassId));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error removing all images", ex, Response));
            }
        }

        /// <summary>
        /// Download all images from the object.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult DownloadAllImages(DownloadAllImages downloadAllImages)
        {
            try
            {
                return Json(ImageRecognitionManager.DownloadAllImages(downloadAllImages.ObjectName, downloadAllImages.ObjectId, downloadAllImages.AdditionalWhere, downloadAllImages.imageClassId));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error downloading all images", ex, Response));
            }
        }
    }
}
