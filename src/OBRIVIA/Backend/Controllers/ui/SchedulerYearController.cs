/*
 * Serves three POST endpoints for a yearly scheduler: holidays for a module within a range, the
 * year configuration for an object, and the filter combo data for a module. Each one only copies
 * fields from its bound request model into the matching UI call and wraps the return value in
 * JSON. The three actions share no state here and need no call order.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using Microsoft.AspNetCore.Mvc;
namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// With [ApiController], each complex parameter below is read from the request body, and a
    /// model that fails validation gets a 400 response before the action runs.
    /// </summary>
    [Route("api/backend/[controller]/[action]")]
    [ApiController]

    public class SchedulerYearController : FLXController
    {
        /// <summary>
        /// Gets scheduler holidays info.
        /// </summary>
        /// <param name="getSchedulerHolidays">Scheduler holidays arguments.</param>
        /// <returns>Holidays info.</returns>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetSchedulerHolidays(SchedulerYearControllerModel.GetSchedulerHolidays getSchedulerHolidays)
        {
            try
            {
                // Init and End are passed through exactly as bound, as the two bounds of the
                // holiday range.
                return Json(OBRIVIA.UI.SchedulerYear.GetSchedulerHolidays(getSchedulerHolidays.ModuleName, getSchedulerHolidays.Init, getSchedulerHolidays.End));
            }
            catch (OBRIVIA.Exceptions.LocalizedException ex)
            {
                // Only LocalizedException is caught, and any other exception escapes the action to
                // the framework pipeline.
                return Json(AjaxError.AjaxGenericException("Error getting holidays", ex, this.Response));
            }
        }

        /// <summary>
        /// Gets scheduler year configuration.
        /// </summary>
        /// <param name="getSchedulerYearConfig">Scheduler args.</param>
        /// <returns>Scheduler year configuration.</returns>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetSchedulerYearConfig(SchedulerYearControllerModel.GetSchedulerYearConfig getSchedulerYearConfig)
        {
            try
            {
                // The UI call takes its arguments by position, so the order must stay object name,
                // object where, module, start, end, additional where, filter.
                return Json(OBRIVIA.UI.SchedulerYear.GetSchedulerYearConfig(getSchedulerYearConfig.ObjName, getSchedulerYearConfig.ObjectWhere, getSchedulerYearConfig.ModuleName, getSchedulerYearConfig.Start, getSchedulerYearConfig.End, getSchedulerYearConfig.AdditionalWhere, getSchedulerYearConfig.Filter));
            }
            catch (OBRIVIA.Exceptions.LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting scheduler year configuration", ex, this.Response));
            }
        }

        /// <summary>
        /// Gets scheduler year filter configuration.
        /// </summary>
        /// <param name="getSchedulerCombo">Scheduler Combo.</param>
        /// <returns>Scheduler combo info.</returns>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetSchedulerCombo(SchedulerYearControllerModel.GetSchedulerCombo getSchedulerCombo)
        {
            try
            {
                return Json(OBRIVIA.UI.SchedulerYear.GetSchedulerCombo(getSchedulerCombo.ModuleName));
            }
            catch (OBRIVIA.Exceptions.LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting scheduler combo", ex, this.Response));
            }
        }
    }
}
