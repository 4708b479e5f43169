/*
 * Serves the planner UI through authenticated POST actions under api/backend/Planner/{action}.
 * Each action reads one PlannerControllerModel request and returns the result of a static Planner
 * method as JSON. GetPlanner builds the full planner configuration, while GetCellCards and
 * GetDraggableCards fetch card lists for a single cell or a single card mode. A LocalizedException
 * becomes a JSON error through AjaxError.AjaxGenericException; other exceptions are not caught.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Exceptions;
using OBRIVIA.UI;
using Microsoft.AspNetCore.Mvc;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// Planner controller
    /// </summary>
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class PlannerController : FLXController
    {

        #region --- GetPlanner ---

        /// <summary>
        /// Get planner
        /// </summary>
        /// <param name="getPlanner"></param>
        /// <returns></returns>
        [Authorize, BlacklistCheck, Compress]
        [HttpPost]
        public ActionResult GetPlanner(PlannerControllerModel.GetPlanner getPlanner)
        {
            try
            {
                // Thirteen request fields are forwarded by position to Planner.GetPlannerConfig.
                // They cover object and where, module and page, extra where and filters, the
                // initial date and mode, search id, time mode and defaults. A new model field has
                // to be placed at its matching position here.
                return Json(Planner.GetPlannerConfig(getPlanner.ObjectName, getPlanner.ObjectWhere, getPlanner.ModuleName, getPlanner.PageName, getPlanner.AdditionalWhere, getPlanner.GroupsFilter, getPlanner.DraggableFilter, getPlanner.PlannerInitDate, getPlanner.PlannerInitMode, getPlanner.FilterValues, getPlanner.SearchId, getPlanner.TimeMode, getPlanner.Defaults));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting planner", ex, this.Response));
            }
        }


        #endregion


        #region --- GetCellListCards ---

        /// <summary>
        /// Get cell cards list
        /// </summary>
        /// <param name="getCellCards"></param>
        /// <returns></returns>
        [Authorize, BlacklistCheck, Compress]
        [HttpPost]
        public ActionResult GetCellCards(PlannerControllerModel.GetCellCards getCellCards)
        {
            try
            {
                // A single cell is identified by three values: the planner mode id, the cell day
                // and the cell row id.
                return Json(Planner.GetCellListCards(getCellCards.PlannerModeId, getCellCards.CellDay, getCellCards.CellRowId));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting cell cards", ex, this.Response));
            }
        }

        #endregion


        #region --- GetDraggableCards ---

        /// <summary>
        /// Get draggable cards
        /// </summary>
        /// <param name="getDraggableCards"></param>
        /// <returns></returns>
        [Authorize, BlacklistCheck, Compress]
        [HttpPost]
        public ActionResult GetDraggableCards(PlannerControllerModel.GetDraggableCards getDraggableCards)
        {
            try
            {
                // Draggable cards are selected by card mode id, narrowed by the group filter, and
                // given the request's Defaults.
                return Json(Planner.GetCardModeDraggableCards(getDraggableCards.ModeCardId, getDraggableCards.GroupFilter, getDraggableCards.Defaults));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting cell cards", ex, this.Response));
            }
        }


        #endregion
    }
}
