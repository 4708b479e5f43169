/*
 * Provides two POST endpoints backed by the UI timeline. One builds a timeline for an object on a
 * page, passing along a search id and filter values. The other returns timeline items and takes no
 * arguments. Each result is serialized as JSON, and a localized failure becomes a JSON error.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using Microsoft.AspNetCore.Mvc;
namespace OBRIVIA.Backend.Controllers.ui
{
    [Route("api/backend/[controller]/[action]")]
    [ApiController]

    public class TimelineController : FLXController
    {
        /// <summary>
        /// Gets timeline.
        /// </summary>
        /// <param name="getTimeline">Timeline arguments.</param>
        /// <returns>Timeline result.</returns>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetTimeline(TimelineControllerModel.GetTimeline getTimeline)
        {
            try
            {
                // Six request fields go to the UI call by position, in the order page, module,
                // object name, object where, search id, filter values.
                return Json(OBRIVIA.UI.Timeline.GetTimeline(getTimeline.PageName, getTimeline.ModuleName, getTimeline.ObjectName, getTimeline.ObjectWhere, getTimeline.SearchId, getTimeline.FilterValues));
            }
            catch (OBRIVIA.Exceptions.LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting timeline", ex, this.Response));
            }
        }

        /// <summary>
        /// Gets items.
        /// </summary>
        /// <returns>Items.</returns>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetItems()
        {
            try
            {
                return Json(OBRIVIA.UI.Timeline.GetItems());
            }
            catch (OBRIVIA.Exceptions.LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting items", ex, this.Response));
            }
        }
    }
}
