/*
 * Exposes three POST endpoints for a scheduler UI: one fetches a template by module name, one
 * fetches configuration for a given scheduler value, and one runs the scheduler query from a large
 * set of request fields. Each action forwards its bound request model to the matching Scheduler UI
 * method and returns the result as JSON. A LocalizedException becomes a JSON error payload
 * instead, and other exceptions are not caught here.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Exceptions;
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui.SchedulerControllerModel;
namespace OBRIVIA.Backend.Controllers.ui
{
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class SchedulerController : FLXController
    {
        [HttpPost]
        [BlacklistCheck()]
        [Compress()]
        public ActionResult GetSchedulerTemplate(GetSchedulerTemplate getSchedulerTemplate)
        {
            try
            {
                return Json(OBRIVIA.UI.Scheduler.GetSchedulerTemplate(getSchedulerTemplate.ModuleName));
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error getting scheduler template", e, Response));
            }
        }
        [HttpPost]
        [BlacklistCheck()]
        [Compress()]
        public ActionResult GetSchedulerConfig(GetSchedulerConfig getSchedulerConfig)
        {
            try
            {
                return Json(OBRIVIA.UI.Scheduler.GetSchedulerConfig(getSchedulerConfig.Scheduler));
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error getting scheduler configuration", e, Response));
            }
        }
        [HttpPost]
        [BlacklistCheck()]
        [Compress()]
        public ActionResult GetSchedulerResult(GetSchedulerResult getSchedulerResult)
        {
            try
            {
                // Fields are passed by position, so this argument order must match the parameter
                // list of Scheduler.GetSchedulerResult exactly. Swapping two arguments of the same
                // type would still compile but would silently pass the wrong values.
                return Json(OBRIVIA.UI.Scheduler.GetSchedulerResult(getSchedulerResult.ObjectName, getSchedulerResult.ViewName, getSchedulerResult.Start, getSchedulerResult.End, getSchedulerResult.StartDate, getSchedulerResult.EndDate, getSchedulerResult.StartTime, getSchedulerResult.EndTime, getSchedulerResult.Duration, getSchedulerResult.DescripTemplate, getSchedulerResult.Keys, getSchedulerResult.Color, getSchedulerResult.UserIdField, getSchedulerResult.Filter, getSchedulerResult.TextColor, getSchedulerResult.AdditionalWhere, getSchedulerResult.TokenDefault, getSchedulerResult.AllDayField));
            }
            catch (LocalizedException e)
            {
                return Json(AjaxError.AjaxGenericException("Error getting scheduler results", e, Response));
            }
        }
    }
}
