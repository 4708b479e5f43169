/*
 * Exposes list, search, paging, count, bag-page and filter queries as POST endpoints under
 * api/backend/List/{action}. Each action forwards its bound request model to the List method of
 * the same name and returns the result as JSON. GetList and GetSearch share their first ten
 * arguments. GetPageList and GetCount work from an encrypted SQL string plus filters instead of an
 * object where clause. Each action catches only LocalizedException and answers with an AjaxError
 * payload that carries its own message.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Exceptions;
using OBRIVIA.UI;
using Microsoft.AspNetCore.Mvc;
using static OBRIVIA.Backend.Models.ui.ListControllerModel;


namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// Controller for managing lists.
    /// </summary>
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class ListController : FLXController
    {
        /// <summary>
        /// Get list for DbInfo.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetList(GetList getList)
        {
            try
            {
                // The sixteen fields are passed by position, so this order must follow the
                // parameter order of List.GetList. If two fields of the same type were swapped,
                // the code would still compile but the values would bind to the wrong parameters.
                return Json(List.GetList(getList.ObjectName,
                    getList.ObjectWhere,
                    getList.ModuleName,
                    getList.PageName,
                    getList.Page,
                    getList.OrderInfo,
                    getList.AdditionalWhere,
                    getList.Mode,
                    getList.SearchId,
                    getList.FilterValues,
                    getList.TemplateId,
                    getList.ViewId,
                    getList.PageSize,
                    getList.PresetId,
                    getList.GroupsInfo,
                    getList.Defaults));
            }
            catch (LocalizedException ex)
            {
                // On a LocalizedException the list result is replaced by the AjaxError payload;
                // other exception types are not caught here.
                return Json(AjaxError.AjaxGenericException("Error getting list", ex, Response));
            }
        }

        /// <summary>
        /// Get search window from DbInfo search.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetSearch(GetSearch getSearch)
        {
            try
            {
                // Passes the first ten GetList fields in the same order. None of the template,
                // view, page size, preset, groups or defaults values are passed.
                return Json(List.GetSearch(getSearch.ObjectName,
                    getSearch.ObjectWhere,
                    getSearch.ModuleName,
                    getSearch.PageName,
                    getSearch.Page,
                    getSearch.OrderInfo,
                    getSearch.AdditionalWhere,
                    getSearch.Mode,
                    getSearch.SearchId,
                    getSearch.FilterValues));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting search", ex, Response));
            }
        }

        /// <summary>
        /// Used to obtain all paging information.
        /// SQL is specified encrypted, parameters in clear.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetPageList(GetPageList getPageList)
        {
            try
            {
                // Page and PageSize are sent next to the encrypted SQL, followed by RemoveKeys and
                // Filters, with the module and page names last.
                return Json(List.GetPageList(getPageList.ObjectName,
                    getPageList.CryptedSql,
                    getPageList.Page,
                    getPageList.PageSize,
                    getPageList.RemoveKeys,
                    getPageList.Filters,
                    getPageList.ModuleName,
                    getPageList.PageName));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting page list", ex, Response));
            }
        }

        /// <summary>
        /// Used to obtain all count.
        /// SQL is specified encrypted, parameters in clear.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetCount(GetCount getCount)
        {
            try
            {
                // Takes the same inputs as GetPageList minus Page, PageSize and RemoveKeys, so the
                // same CryptedSql, Filters, ModuleName and PageName can be reposted here
                // unchanged.
                return Json(List.GetCount(getCount.ObjectName, getCount.CryptedSql, getCount.Filters, getCount.ModuleName, getCount.PageName));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting count", ex, Response));
            }
        }

        /// <summary>
        /// Get bag page.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetBagPage(GetBagPage getBagPage)
        {
            try
            {
                // Only the object name, object where clause and additional where are forwarded; no
                // paging, ordering or module values reach GetBagPage.
                return Json(List.GetBagPage(getBagPage.ObjectName, getBagPage.ObjectWhere, getBagPage.AdditionalWhere));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting bag page", ex, Response));
            }
        }

        /// <summary>
        /// Load the filters of a collection.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult LoadFilters(LoadFilters loadFilters)
        {
            try
            {
                // Filters are looked up by CollectionName alone, with no object, module or page
                // scoping taken from the request.
                return Json(List.LoadFilters(loadFilters.CollectionName));
            }
            catch (LocalizedException ex)
            {
                // A failed load returns the AjaxError payload instead of the filter result.
                return Json(AjaxError.AjaxGenericException("Error loading filters", ex, Response));
            }
        }
    }
}
