/*
 * Exposes document operations as POST endpoints that pass request-model fields to the static
 * DocumentManager methods and return each result through Json. Every action except LinkDocument
 * has the same shape. It unpacks the bound model, converts ObjectId to a string and calls
 * DocumentManager. If a LocalizedException is thrown, it returns the object built by
 * AjaxError.AjaxGenericException as JSON, so the client gets a JSON body either way. Exceptions of
 * other types are not caught here. The actions hold no shared state, and SetDocument alone adds a
 * server-side value, GlobalVars.ConfToken, to what the client sent.
 */
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.UI;
using PostSharp.Patterns.Diagnostics;
using OBRIVIA.Web;
using OBRIVIA.Models.ui.DocumentManagerControllerModel;
using OBRIVIA.Localization;
using OBRIVIA.Exceptions;
using OBRIVIA.Backend.Models;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// The [controller] and [action] tokens put GetDocument at POST
    /// api/backend/DocumentManager/GetDocument, because ASP.NET Core drops the Controller suffix
    /// from the class name.
    /// </summary>
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class DocumentManagerController : FLXController
    {
        [HttpPost]
        [Compress]
        [BlacklistCheck]
        public ActionResult GetDocument(GetDocument getDocument)
        {
            try
            {
                // ObjectId comes before ObjectName here, while every other call in this controller
                // that takes both puts ObjectName first, so keep the positional order matching
                // DocumentManager.GetDocument when editing.
                return Json(DocumentManager.GetDocument(getDocument.ObjectId.ToString(), getDocument.ObjectName, getDocument.DocGuid, getDocument.AdditionalWhere, getDocument.CategoryId));
            }
            catch (LocalizedException e)
            {
                // The caught exception and the current Response are handed to AjaxGenericException
                // with a fixed message, and whatever it returns becomes the JSON body in place of
                // the document.
                return Json(AjaxError.AjaxGenericException("Error getting document", e, Response));
            }
        }

        [HttpPost]
        [Compress]
        [BlacklistCheck]
        public ActionResult AppendToDocument(AppendToDocument appendToDocument)
        {
            try
            {
                // Base64 and LastAppend go through exactly as the client sent them, and the
                // controller holds nothing between successive appends, so each request stands on
                // its own fields.
                return Json(DocumentManager.AppendToDocument(appendToDocument.ObjectName, appendToDocument.ObjectId.ToString(), appendToDocument.DocumentId, appendToDocument.Base64, appendToDocument.LastAppend));
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error appending to document", e, Response));
            }
        }

        [HttpPost]
        [Compress]
        [BlacklistCheck]
        public ActionResult SetDocument(SetDocument setDocument)
        {
            try
            {
                // Fifteen arguments are passed by position, so their order must match
                // DocumentManager.SetDocument exactly, and GlobalVars.ConfToken is the only one
                // not taken from the request model.
                return Json(
                    DocumentManager.SetDocument(setDocument.ObjectName, setDocument.ObjectId.ToString(),

                        setDocument.DocumentName, setDocument.DocumentType, setDocument.Base64, setDocument.CloudId, setDocument.CloudLink, setDocument.DownloadLink,
                        setDocument.DocAction,
                        setDocument.PartialUpload,
                        setDocument.IgnoreIfExists,

                        GlobalVars.ConfToken,
                        setDocument.CategoryId,

                        setDocument.LastProcessName,
                        setDocument.LastAfterProcessName));
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error setting document", e, Response));
            }
        }

        /// <summary>
        /// This action returns void, unlike the others, so a successful call yields an empty
        /// response with no JSON body, and a LocalizedException is rethrown unchanged instead of
        /// becoming an AjaxError result.
        /// </summary>
        [HttpPost]
        [Compress]
        [BlacklistCheck]
        public void LinkDocument(LinkDocument linkDocument)
        {
            try
            {
                DocumentManager.LinkDocument(linkDocument.DocGuid, linkDocument.ObjectName, linkDocument.ObjectId.ToString());
            }
            catch (LocalizedException)
            {
                throw;
            }
        }

        [HttpPost]
        [Compress]
        [BlacklistCheck]
        public ActionResult RemoveDocument(RemoveDocument removeDocument)
        {
            try
            {
                return Json(DocumentManager.RemoveDocument(removeDocument.DocGuid, removeDocument.ObjectName, removeDocument.ObjectId.ToString(), removeDocument.LastProcessName, removeDocument.LastAfterProcessName));
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error removing document", e, Response));
            }
        }

        [HttpPost]
        [Compress]
        [BlacklistCheck]
        public ActionResult UpdateDocument(UpdateDocument updateDocument)
        {
            try
            {
                return Json(
                    DocumentManager.UpdateDocument(updateDocument.DocGuid, updateDocument.ObjectName, updateDocument.ObjectId.ToString(),
                    updateDocument.Name, updateDocument.Description, updateDocument.CategoryId,

                    updateDocument.LastProcessName,
                    updateDocument.LastAfterProcessName));
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error updating document", e, Response));
            }
        }

        [HttpPost]
        [Compress]
        [BlacklistCheck]
        public ActionResult GetCategories(GetCategories getCategories)
        {
            try
            {
                return Json(DocumentManager.GetCategories(getCategories.Mode, getCategories.ObjectName));
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error getting categories", e, Response));
            }
        }

        [HttpPost]
        [Compress]
        [BlacklistCheck]
        public ActionResult GetConfig(GetConfig getConfig)
        {
            try
            {
                return Json(DocumentManager.GetConfig(getConfig.ObjectName));
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error getting configuration", e, Response));
            }
        }

        [HttpPost]
        [Compress]
        [BlacklistCheck]
        public ActionResult GetDriveAccount(GetDriveAccount getDriveAccount)
        {
            try
            {
                return Json(DocumentManager.GetDriveAccount(getDriveAccount.Code));
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error getting drive account", e, Response));
            }
        }

        /// <summary>
        /// This action takes no request model, so nothing from the POST body reaches
        /// DocumentManager.GetDriveToken.
        /// </summary>
        [HttpPost]
        [Compress]
        [BlacklistCheck]
        public ActionResult GetDriveToken()
        {
            try
            {
                return Json(DocumentManager.GetDriveToken());
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error getting drive token", e, Response));
            }
        }

        [HttpPost]
        [Compress]
        [BlacklistCheck]
        public ActionResult DownloadAllDocuments(DownloadAllDocuments downloadAllDocuments)
        {
            try
            {
                return Json(DocumentManager.DownloadAllDocuments(downloadAllDocuments.ObjectName, downloadAllDocuments.ObjectId.ToString(), downloadAllDocuments.AdditionalWhere, downloadAllDocuments.CategoryId));
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error downloading all documents", e, Response));
            }
        }
    }
}
