/*
 * Exposes page-building operations as authenticated POST endpoints under
 * api/backend/Page/{action}, and each action takes one request model from PageControllerModel.
 * Each action reads the fields of its model and passes them, by position, to a matching static
 * method on Page. It then returns whatever that method gives back through Json. Only
 * LocalizedException is caught, and it is turned into a JSON error by
 * AjaxError.AjaxGenericException, which also receives the current Response. Other exception types
 * leave the action uncaught. The actions share no fields, and no order of calls between them is
 * required.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Exceptions;
using OBRIVIA.UI;
using Microsoft.AspNetCore.Mvc;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// Page controller
    /// </summary>
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class PageController : FLXController
    {

        #region --- GetPage ---

        /// <summary>
        /// Get page by name
        /// </summary>
        /// <param name="getPageByName"></param>
        /// <returns></returns>
        [Authorize, BlacklistCheck, Compress]
        [HttpPost]
        public ActionResult GetPageByName(PageControllerModel.GetPageByName getPageByName)
        {
            // The try covers only the Page call, so a LocalizedException thrown while the page is
            // looked up becomes a JSON error for the client instead of escaping the action.
            try
            {
                // The arguments are positional: page name, object name, object where. Their order
                // must match the parameters of Page.GetPageByName.
                return Json(Page.GetPageByName(getPageByName.PageName, getPageByName.ObjectName, getPageByName.ObjectWhere));
            }catch (LocalizedException ex)
            {
                // The English text is a fixed context message passed to AjaxError together with
                // the exception and this.Response. The JSON built from that call is the client's
                // whole reply on failure.
                return Json(AjaxError.AjaxGenericException("Error getting page by name", ex, this.Response));
            }

        }


        #endregion


        #region --- GetModuleManager ---

        /// <summary>
        /// Get module manager
        /// </summary>
        /// <param name="getModuleManagerModules"></param>
        /// <returns></returns>
        [Authorize, BlacklistCheck, Compress]
        [HttpPost]
        public ActionResult GetModuleManagerModules(PageControllerModel.GetModuleManagerModules getModuleManagerModules)
        {
            try
            {
                // Only the page name is forwarded; the rest of the model plays no part in choosing
                // the module manager modules.
                return Json(Page.GetModuleManagerModules(getModuleManagerModules.PageName));
            }catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting module manager", ex, this.Response));
            }

        }


        #endregion


        #region --- GetHelpById ---

        /// <summary>
        /// Get help by id
        /// </summary>
        /// <param name="getHelpById"></param>
        /// <returns></returns>
        [Authorize, BlacklistCheck, Compress]
        [HttpPost]
        public ActionResult GetHelpById(PageControllerModel.GetHelpById getHelpById)
        {
            try
            {
                // Help text is looked up by HelpId together with the user's language from the
                // request, so the same id can return different content per UserLang.
                return Json(Page.GetHelpById(getHelpById.HelpId, getHelpById.UserLang));
            }catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting help by id", ex, this.Response));
            }

        }


        #endregion


        #region --- GetPageByObject ---

        /// <summary>
        /// Get Page by object
        /// </summary>
        /// <param name="getPageByObject"></param>
        /// <returns></returns>
        [Authorize, BlacklistCheck, Compress]
        [HttpPost]
        public ActionResult GetPageByObject(PageControllerModel.GetPageByObject getPageByObject)
        {
            try
            {
                // IsClone is forwarded as the fourth argument after type, object name and where;
                // it is the only thing that separates this call from GetPageObjectDefaults.
                return Json(Page.GetPageByObject(getPageByObject.StrType, getPageByObject.ObjectName, getPageByObject.ObjectWhere, getPageByObject.IsClone));
            }catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting page by object", ex, this.Response));
            }

        }


        #endregion


        #region --- GetPageObjectDefaults ---

        /// <summary>
        /// Get page object defaults
        /// </summary>
        /// <param name="getPageObjectDefaults"></param>
        /// <returns></returns>
        [Authorize, BlacklistCheck, Compress]
        [HttpPost]
        public ActionResult GetPageObjectDefaults(PageControllerModel.GetPageObjectDefaults getPageObjectDefaults)
        {
            try
            {
                // Takes the same type, object name and where triple as GetPageByObject but without
                // IsClone, so callers can fetch defaults for an object without loading the page.
                return Json(Page.GetPageObjectDefaults(getPageObjectDefaults.StrType, getPageObjectDefaults.ObjectName, getPageObjectDefaults.ObjectWhere));
            }catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting page object defaults", ex, this.Response));
            }

        }


        #endregion


        #region --- GetPageTabModules ---

        /// <summary>
        /// Get page tab modules
        /// </summary>
        /// <param name="getPageTabModules"></param>
        /// <returns></returns>
        [Authorize, BlacklistCheck, Compress]
        [HttpPost]
        public ActionResult GetPageTabModules(PageControllerModel.GetPageTabModules getPageTabModules)
        {
            try
            {
                // The argument order here differs from the other actions: object name and where
                // come first and module name last. This order must stay aligned with
                // Page.GetPageTabModules.
                return Json(Page.GetPageTabModules(getPageTabModules.ObjectName, getPageTabModules.ObjectWhere, getPageTabModules.ModuleName));
            }catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting page tab modules", ex, this.Response));
            }

        }


        #endregion


        #region --- SavePageConfig ---

        /// <summary>
        /// Save page configuration
        /// </summary>
        /// <param name="savePageConfig"></param>
        /// <returns></returns>
        [Authorize, BlacklistCheck, Compress]
        [HttpPost]
        public ActionResult SavePageConfig(PageControllerModel.SavePageConfig savePageConfig)
        {
            try
            {
                // The Modules collection from the request is passed as received, alongside the
                // page, layout and object names. Whatever Page.SavePageConfig returns is sent back
                // as JSON.
                return Json(Page.SavePageConfig(savePageConfig.PageName, savePageConfig.LayoutName, savePageConfig.ObjectName, savePageConfig.Modules));
            }catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error saving page configuration", ex, this.Response));
            }

        }


        #endregion


        #region --- GetExternalAuth ---

        /// <summary>
        /// Get External Auth
        /// </summary>
        /// <param name="getExternalAuth"></param>
        /// <returns></returns>
        [Authorize, BlacklistCheck, Compress]
        [HttpPost]
        public ActionResult GetExternalAuth(PageControllerModel.GetExternalAuth getExternalAuth)
        {
            try
            {
                // Only the application name from the request selects the external authentication
                // data that is returned.
                return Json(Page.GetExternalAuth(getExternalAuth.AppName));
            }catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting external token", ex, this.Response));
            }
        }


        #endregion

        #region --- IsObserverModule ---

        /// <summary>
        /// Get or set module viewers
        /// </summary>
        /// <param name="isObserverModule"></param>
        /// <returns></returns>
        [Authorize, BlacklistCheck, Compress]
        [HttpPost]
        public ActionResult IsObserverModule(PageControllerModel.IsObserverModule isObserverModule)
        {
            try
            {
                // The action name differs from the Page method it calls. User id, module, object
                // name and where come first, and the RemoveElement flag from the request is passed
                // last.
                return Json(Page.GetSetModuleViewers(isObserverModule.UserId, isObserverModule.ModuleName, isObserverModule.ObjectName, isObserverModule.ObjectWhere, isObserverModule.RemoveElement));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting module viewers", ex, this.Response));
            }
        }


        #endregion
    }
}
