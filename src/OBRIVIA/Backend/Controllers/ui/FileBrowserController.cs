/*
 * Exposes four POST endpoints for documents stored against an object: reading a listing, saving a
 * document, appending to one and removing one. Each action receives a request model, which
 * [ApiController] binds from the JSON body because it is a complex type. It passes the model's
 * fields in order to the matching static method of OBRIVIA.UI.FileBrowser and returns that
 * method's result as JSON. The controller holds no state, so requests that build on one another
 * rely on the client's order and on FileBrowser.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Exceptions;
using OBRIVIA.UI;
using OBRIVIA.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Data;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <exclude />
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class FileBrowserController : FLXController
    {
        #region Constructors
        #endregion

        #region Methods
        /// <summary>
        /// The route template maps this action to api/backend/FileBrowser/GetData, and every action
        /// in these controllers maps the same way from its controller and action names.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetData(FileBrowserControllerModel.GetData getData)
        {
            // Only a LocalizedException becomes a JSON error payload here; any other exception
            // goes uncaught and reaches the ASP.NET Core pipeline.
            try
            {
                // ActionType, SelectedEntries, NewFolderName and Path are forwarded as sent, so
                // any branching on the action type happens inside FileBrowser.GetData.
                return Json(OBRIVIA.UI.FileBrowser.GetData(getData.ObjectName, getData.ObjectWhere, getData.ModuleName, getData.ActionType, getData.SelectedEntries, getData.NewFolderName, getData.Path));
            }
            catch (LocalizedException exc)
            {
                return Json(AjaxError.AjaxGenericException("Error getting data", exc, Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult SetDocument(FileBrowserControllerModel.SetDocument setDocument)
        {
            try
            {
                // The document content arrives as a Base64 string in the body, and DocAction and
                // PartialUpload are passed through for FileBrowser.SetDocument to interpret.
                return Json(OBRIVIA.UI.FileBrowser.SetDocument(setDocument.ObjectName, setDocument.ObjectWhere, setDocument.ModuleName, setDocument.DocumentName, setDocument.DocumentType, setDocument.Base64, setDocument.DocAction, setDocument.PartialUpload, setDocument.CurrentPath));
            }
            catch (LocalizedException exc)
            {
                return Json(AjaxError.AjaxGenericException("Error setting document", exc, Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult AppendToDocument(FileBrowserControllerModel.AppendToDocument appendToDocument)
        {
            try
            {
                // Each request carries one Base64 piece and the LastAppend flag as sent; nothing
                // is kept between calls here, so the order of the pieces is up to the client.
                return Json(OBRIVIA.UI.FileBrowser.AppendToDocument(appendToDocument.ObjectName, appendToDocument.ObjectWhere, appendToDocument.ModuleName, appendToDocument.DocumentName, appendToDocument.CurrentPath, appendToDocument.Base64, appendToDocument.LastAppend));
            }
            catch (LocalizedException exc)
            {
                return Json(AjaxError.AjaxGenericException("Error appending document", exc, Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult RemoveDocument(FileBrowserControllerModel.RemoveDocument removeDocument)
        {
            try
            {
                // Unlike the other actions, no document name or path is sent; the object name,
                // filter and module are all that identify what is removed.
                return Json(OBRIVIA.UI.FileBrowser.RemoveDocument(removeDocument.ObjectName, removeDocument.ObjectWhere, removeDocument.ModuleName));
            }
            catch (LocalizedException exc)
            {
                return Json(AjaxError.AjaxGenericException("Error removing document", exc, Response));
            }
        }

        #endregion

    }
}
