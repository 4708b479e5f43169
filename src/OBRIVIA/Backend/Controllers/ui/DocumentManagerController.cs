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
                DocumentManager.GetDocumentModel r = DocumentManager.GetDocument(getDocument.ObjectId.ToString(), getDocument.ObjectName, getDocument.DocGuid, getDocument.AdditionalWhere, getDocument.CategoryId);
                return Json(r);
            }
            catch (LocalizedException e)
            {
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
                DocumentManager.AppendToDocumentModel r = DocumentManager.AppendToDocument(appendToDocument.ObjectName, appendToDocument.ObjectId.ToString(), appendToDocument.DocumentId, appendToDocument.Base64, appendToDocument.LastAppend);
                return Json(r);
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
                DocumentManager.SetDocumentModel r =
                    DocumentManager.SetDocument(setDocument.ObjectName, setDocument.ObjectId.ToString(),

                        setDocument.DocumentName, setDocument.DocumentType, setDocument.Base64, setDocument.CloudId, setDocument.CloudLink, setDocument.DownloadLink,
                        setDocument.DocAction,
                        setDocument.PartialUpload,
                        setDocument.IgnoreIfExists,

                        GlobalVars.ConfToken,
                        setDocument.CategoryId,

                        setDocument.LastProcessName,
                        setDocument.LastAfterProcessName);

                return Json(r);
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error setting document", e, Response));
            }
        }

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
                DocumentManager.RemoveDocumentModel r = DocumentManager.RemoveDocument(removeDocument.DocGuid, removeDocument.ObjectName, removeDocument.ObjectId.ToString(), removeDocument.LastProcessName, removeDocument.LastAfterProcessName);
                return Json(r);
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
                DocumentManager.UpdateDocumentModel r =
                    DocumentManager.UpdateDocument(updateDocument.DocGuid, updateDocument.ObjectName, updateDocument.ObjectId.ToString(),
                    updateDocument.Name, updateDocument.Description, updateDocument.CategoryId,

                    updateDocument.LastProcessName,
                    updateDocument.LastAfterProcessName);

                return Json(r);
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
                DocumentManager.GetCategoriesModel r = DocumentManager.GetCategories(getCategories.Mode, getCategories.ObjectName);
                return Json(r);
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
                DocumentManager.GetConfigModel r = DocumentManager.GetConfig(getConfig.ObjectName);
                return Json(r);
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
                DocumentManager.GetDriveAccountModel r = DocumentManager.GetDriveAccount(getDriveAccount.Code);
                return Json(r);
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error getting drive account", e, Response));
            }
        }

        [HttpPost]
        [Compress]
        [BlacklistCheck]
        public ActionResult GetDriveToken()
        {
            try
            {
                DocumentManager.GetDriveTokenModel r = DocumentManager.GetDriveToken();
                return Json(r);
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
                DocumentManager.DownloadAllDocumentsModel r = DocumentManager.DownloadAllDocuments(downloadAllDocuments.ObjectName, downloadAllDocuments.ObjectId.ToString(), downloadAllDocuments.AdditionalWhere, downloadAllDocuments.CategoryId);
                return Json(r);
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error downloading all documents", e, Response));
            }
        }
    }
}
