/*
 * Exposes server-side operations of the `Sys` class as HTTP endpoints, each reached at
 * `api/backend/Sys/{methodName}`. Each action takes fields from a request model bound by the
 * framework and passes them unchanged to the matching `Sys` method. It returns that method's
 * result serialized as JSON. Most actions catch any exception and turn it into a JSON error
 * payload built by `AjaxError` with the current `Response`, and some of them give
 * `UnauthorizedAccessException` its own security-warning shape. The controller keeps no state of
 * its own, so actions can be called in any order, and any ordering rules live inside `Sys`.
 */
using Microsoft.AspNetCore.Authorization;
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.Entities;
using OBRIVIA.UI;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Web;

namespace OBRIVIA.Backend.Controllers.Entities
{
    /// <summary>
    /// `[controller]` resolves to "Sys" (the class name minus its "Controller" suffix) and
    /// `[action]` to the method name, so for example `createObject` answers POST
    /// `api/backend/Sys/createObject`; renaming a method changes its URL. `[ApiController]` makes
    /// complex parameters bind from the request body and rejects invalid models with a 400 before
    /// the action body runs.
    /// </summary>
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class SysController : FLXController
    {
        // Methods
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult createObject(SysControllerModel.createObject createObject)
        {
            try
            {
                // `StoredParams` is forwarded as received, and whatever `Sys.CreateObject` returns
                // becomes the JSON body.
                return Json(Sys.CreateObject(createObject.StoredParams));
            }
            catch (Exception ex)
            {
                // The check compares the full runtime type name as a string, so it matches only an
                // exact `UnauthorizedAccessException`; a subclass falls through to the generic
                // error branch.
                var exType = ex.GetType().ToString();
                // The security branch passes only `ex.Message` to `AjaxError`, so the client gets
                // no details of the exception object beyond that text.
                if (exType == "System.UnauthorizedAccessException") return Json(AjaxError.AjaxSecurityException("Security warning", ex.Message, this.Response));
                // Every other failure, including exceptions thrown by the model's property
                // getters, is wrapped with the label "Error in Sys createObject".
                return Json(AjaxError.AjaxException("Error in Sys createObject", ex, this.Response));
            }
        }

        /// <summary>
        /// POST with no body; the schema comes entirely from server-side state.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult getDBSchema()
        {
            try
            {
                return Json(Sys.GetDBSchema());
            }
            catch (Exception ex)
            {
                var exType = ex.GetType().ToString();
                if (exType == "System.UnauthorizedAccessException") return Json(AjaxError.AjaxSecurityException("Security warning", ex.Message, this.Response));
                return Json(AjaxError.AjaxException("Error in Sys getDBSchema", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult getSubqueriesColumns(SysControllerModel.getSubqueriesColumns getSubqueriesColumns)
        {
            try
            {
                // `connStringId` chooses which connection `Sys` uses to resolve the columns of the
                // given subqueries.
                return Json(Sys.GetSubqueriesColumns(getSubqueriesColumns.subqueries, getSubqueriesColumns.connStringId));
            }
            catch (Exception ex)
            {
                var exType = ex.GetType().ToString();
                if (exType == "System.UnauthorizedAccessException") return Json(AjaxError.AjaxSecurityException("Security warning", ex.Message, this.Response));
                return Json(AjaxError.AjaxException("Error in Sys getSubqueriesColumns", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult updateObject(SysControllerModel.updateObject updateObject)
        {
            try
            {
                // Mirrors `createObject`, with the same two-branch error handling.
                return Json(Sys.UpdateObject(updateObject.StoredParams));
            }
            catch (Exception ex)
            {
                var exType = ex.GetType().ToString();
                if (exType == "System.UnauthorizedAccessException") return Json(AjaxError.AjaxSecurityException("Security warning", ex.Message, this.Response));
                return Json(AjaxError.AjaxException("Error in Sys updateObject", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult setSkinCacheVars(SysControllerModel.setSkinCacheVars setSkinCacheVars)
        {
            try
            {
                // Takes both the variable values and the skin id, whereas `saveSkinCacheVars`
                // below takes only the id. Any values that `saveSkinCacheVars` persists therefore
                // come from `Sys` itself, not from its own request.
                return Json(Sys.SetSkinCacheVars(setSkinCacheVars.VarValues, setSkinCacheVars.SkinId));
            }
            catch (Exception ex)
            {
                var exType = ex.GetType().ToString();
                if (exType == "System.UnauthorizedAccessException") return Json(AjaxError.AjaxSecurityException("Security warning", ex.Message, this.Response));
                // The error label reads "changeCacheVars" rather than the action name, so clients
                // that match on message text see that string.
                return Json(AjaxError.AjaxException("Error in changeCacheVars", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult saveSkinCacheVars(SysControllerModel.saveSkinCacheVars saveSkinCacheVars)
        {
            try
            {
                // Only `SkinId` is sent, so what gets saved depends entirely on state that `Sys`
                // already holds.
                return Json(Sys.SaveSkinCacheVars(saveSkinCacheVars.SkinId));
            }
            catch (Exception ex)
            {
                var exType = ex.GetType().ToString();
                if (exType == "System.UnauthorizedAccessException") return Json(AjaxError.AjaxSecurityException("Security warning", ex.Message, this.Response));
                return Json(AjaxError.AjaxException("Error in saveSkinCacheVars", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult resetSkinCacheVars()
        {
            try
            {
                // Takes no arguments, so any reset is not limited to one skin by this endpoint.
                return Json(Sys.ResetSkinCacheVars());
            }
            catch (Exception ex)
            {
                var exType = ex.GetType().ToString();
                if (exType == "System.UnauthorizedAccessException") return Json(AjaxError.AjaxSecurityException("Security warning", ex.Message, this.Response));
                return Json(AjaxError.AjaxException("Error in resetSkinCacheVars", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult SearchObjects(SysControllerModel.SearchObjects searchObjects)
        {
            try
            {
                // This action and the ones after it, except `saveView` and `updateChanges`, have
                // no `UnauthorizedAccessException` branch, so such exceptions get the generic
                // error shape.
                return Json(Sys.SearchObjects(searchObjects.FindString, searchObjects.EnableCount, searchObjects.ObjectName));
            }
            catch (Exception ex)
            {
                return Json(AjaxError.AjaxException("Error in searchObjects", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult getUserSearchSettings()
        {
            try
            {
                // No parameters are sent; any per-user selection happens inside `Sys`.
                return Json(Sys.GetUserSearchSettings());
            }
            catch (Exception ex)
            {
                return Json(AjaxError.AjaxException("Error in getUserSearchSettings", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult saveUserSearchSettingsOrder(SysControllerModel.saveUserSearchSettingsOrder saveUserSearchSettingsOrder)
        {
            try
            {
                return Json(Sys.SaveUserSearchSettingsOrder(saveUserSearchSettingsOrder.OrderedObjects));
            }
            catch (Exception ex)
            {
                // `nameof` yields the bare string "saveUserSearchSettingsOrder" with no "Error in"
                // prefix, unlike the labels written out as literals.
                return Json(AjaxError.AjaxException(nameof(saveUserSearchSettingsOrder), ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult saveUserSearchSettingsCheck(SysControllerModel.saveUserSearchSettingsCheck saveUserSearchSettingsCheck)
        {
            try
            {
                // `SearchId` and `Checked` are forwarded as a pair, so each call sets one search
                // entry.
                return Json(Sys.SaveUserSearchSettingsCheck(saveUserSearchSettingsCheck.SearchId, saveUserSearchSettingsCheck.Checked));
            }
            catch (Exception ex)
            {
                return Json(AjaxError.AjaxException(nameof(saveUserSearchSettingsCheck), ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult AreParents(SysControllerModel.AreParents areParents)
        {
            try
            {
                return Json(Sys.AreParents(areParents.ObjectName1, areParents.ObjectName2));
            }
            catch (Exception ex)
            {
                // Inside this method the parameter is `areParents` in lower case, so
                // `nameof(AreParents)` refers to the method and yields "AreParents".
                return Json(AjaxError.AjaxException(nameof(AreParents), ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult getRelatedObjetsAndProps(SysControllerModel.getRelatedObjetsAndProps getRelatedObjetsAndProps)
        {
            try
            {
                // The model field and the `Sys` method share the spelling
                // `getRelatedObjetsAndProps`, and both must stay in step with the URL segment.
                return Json(Sys.getRelatedObjetsAndProps(getRelatedObjetsAndProps.ObjectName));
            }
            catch (Exception ex)
            {
                return Json(AjaxError.AjaxException("Error in getRelatedObjetsAndProps", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult getView(SysControllerModel.getView getView)
        {
            try
            {
                // A view is identified by the object name and the view name together.
                return Json(Sys.GetView(getView.ObjectName, getView.ViewName));
            }
            catch (Exception ex)
            {
                return Json(AjaxError.AjaxException("Error in getView", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult getFilters(SysControllerModel.getFilters getFilters)
        {
            try
            {
                // Only `ObjectName` is sent; all filters are looked up from it.
                return Json(Sys.GetFilters(getFilters.ObjectName));
            }
            catch (Exception ex)
            {
                return Json(AjaxError.AjaxException("Error in getFilters", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult saveFilter(SysControllerModel.saveFilter saveFilter)
        {
            try
            {
                // Six model fields are passed by position, so changing the order of the parameters
                // of `Sys.saveFilter` must be matched here.
                return Json(Sys.saveFilter(saveFilter.SearchId, saveFilter.FilterName, saveFilter.ObjectName, saveFilter.Type, saveFilter.Generic, saveFilter.Properties));
            }
            catch (Exception ex)
            {
                return Json(AjaxError.AjaxException("Error in saveFilter", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult saveView(SysControllerModel.saveView saveView)
        {
            try
            {
                // `Mode` and `SQL` come straight from the request body and reach `Sys.saveView`
                // without any check in this controller.
                return Json(Sys.saveView(saveView.ObjectName, saveView.ViewName, saveView.Mode, saveView.Properties, saveView.SQL));
            }
            catch (Exception ex)
            {
                // `saveView` is one of the few actions after `resetSkinCacheVars` that keeps the
                // separate security-warning branch.
                var exType = ex.GetType().ToString();
                if (exType == "System.UnauthorizedAccessException") return Json(AjaxError.AjaxSecurityException("Security warning", ex.Message, this.Response));
                return Json(AjaxError.AjaxException("Error in saveView", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult validateView(SysControllerModel.validateView validateView)
        {
            try
            {
                // Its error label is "Error in view", not the action name.
                return Json(Sys.validateView(validateView.ObjectName, validateView.SQL));
            }
            catch (Exception ex)
            {
                return Json(AjaxError.AjaxException("Error in view", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public bool testView(SysControllerModel.testView testView)
        {
            // Has no try/catch and returns a bare `bool` rather than `Json(...)`. Exceptions
            // therefore reach the framework pipeline instead of becoming an `AjaxError` payload,
            // and the framework's output formatter serializes the result.
            return OBRIVIA.UI.Sys.testView(testView.ObjectName, testView.SQL);
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult updateChanges(SysControllerModel.updateChanges updateChanges)
        {
            try
            {
                // `version` is forwarded with the changes so that `Sys.UpdateChanges` can relate
                // them to a version.
                return Json(Sys.UpdateChanges(updateChanges.version, updateChanges.changes));
            }
            catch (Exception ex)
            {
                var exType = ex.GetType().ToString();
                if (exType == "System.UnauthorizedAccessException") return Json(AjaxError.AjaxSecurityException("Security warning", ex.Message, this.Response));
                return Json(AjaxError.AjaxException("Error in updateChanges", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult IsConnectionAlive()
        {
            try
            {
                // Whatever `Sys.IsConnectionAlive` returns is sent back as JSON, and a thrown
                // exception comes back as an error payload rather than a transport failure.
                return Json(Sys.IsConnectionAlive());
            }
            catch (Exception ex)
            {
                return Json(AjaxError.AjaxException("Error in IsConnectionAlive", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult IsObserverModule(SysControllerModel.IsObserverModule isObserverModule)
        {
            try
            {
                // `UserId` is taken from the request body, not from the authenticated identity, so
                // the caller decides which user is checked.
                return Json(Sys.IsObserverModule(isObserverModule.UserId, isObserverModule.ModuleName, isObserverModule.ObjectName, isObserverModule.ObjectWhere));
            }
            catch (Exception ex)
            {
                return Json(AjaxError.AjaxException("Error in IsObserverModule", ex, this.Response));
            }
        }

        /// <summary>
        /// `force` is a simple type, so with `[ApiController]` it binds from the query string or
        /// route rather than the body; when it is absent it defaults to false.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public async Task<ActionResult> GetVersion(bool force)
        {
            try
            {
                // The `await` sits inside the `try`, so faults in the asynchronous task are caught
                // here as well as synchronous ones.
                return Json(await Sys.GetVersion(force));
            }
            catch (Exception ex)
            {
                return Json(AjaxError.AjaxException("Error in GetVersion", ex, this.Response));
            }
        }

        /// <summary>
        /// Unlike the other `Sys` actions, this one answers GET, so it can be called without a
        /// request body.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpGet]
        public async Task<ActionResult> GetApplicationVersions()
        {
            try
            {
                return Json(await Sys.GetApplicationVersions());
            }
            catch (Exception ex)
            {
                return Json(AjaxError.AjaxException("Error in GetApplicationVersions", ex, this.Response));
            }
        }

        /// <summary>
        /// `[AllowAnonymous]` lets unauthenticated callers reach this action. It also has no
        /// `BlacklistCheck` or `Compress` filter and no try/catch, so exceptions reach the
        /// framework pipeline.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public ActionResult ApplicationStatus()
        {
            return Json(Sys.ApplicationStatus());
        }

        /// <summary>
        /// Also anonymous GET, without the `BlacklistCheck` and `Compress` filters; `objectName`
        /// binds from the query string and may arrive as null when it is omitted.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public IActionResult GetFriendlyObjectInformation(string objectName)
        {
            try
            {
                // Unlike `ApplicationStatus`, failures here are still converted to an `AjaxError`
                // JSON payload.
                return Json(Sys.GetFriendlyObjectInformation(objectName));
            }
            catch (Exception ex)
            {
                return Json(AjaxError.AjaxException("Error in GetFriendlyObjectInformation", ex, this.Response));
            }
        }
    }
}
