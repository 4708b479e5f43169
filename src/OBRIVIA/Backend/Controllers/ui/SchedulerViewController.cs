/*
 * Serves scheduler view configuration through two POST endpoints that delegate to the
 * SchedulerView UI layer and return its result as JSON. The first looks up configuration by module
 * name alone. The second takes an object name, where clause, module, start and end, an extra where
 * clause and a scheduler configuration value.
 */
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui.SchedulerViewControllerModel;

namespace OBRIVIA.Backend.Controllers.ui
{
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class SchedulerViewController : FLXController
    {
        [HttpPost]
        [BlacklistCheck()]
        [Compress()]
        public ActionResult GetSchedulerConfig(GetSchedulerConfig getSchedulerConfig)
        {
            try
            {               
                return Json(OBRIVIA.UI.SchedulerView.GetSchedulerConfig(getSchedulerConfig.ModuleName));
            }
            catch (OBRIVIA.Exceptions.LocalizedException e)
            {
                return Json(OBRIVIA.Backend.Models.AjaxError.AjaxGenericException("Error getting scheduler configuration", e, Response));
            }
        }
        [HttpPost]
        [BlacklistCheck()]
        [Compress()]
        public ActionResult GetSchedulerViewConfig(GetSchedulerViewConfig getSchedulerViewConfig)
        {
            try
            {
                // Because [ApiController] is applied, the complex request model is bound from the
                // request body, and an invalid model state is answered with a 400 response before
                // this code runs.
                return Json(OBRIVIA.UI.SchedulerView.GetSchedulerViewConfig(getSchedulerViewConfig.ObjName, getSchedulerViewConfig.ObjectWhere, getSchedulerViewConfig.ModuleName, getSchedulerViewConfig.Start, getSchedulerViewConfig.End, getSchedulerViewConfig.AdditionalWhere, getSchedulerViewConfig.SchedulerConfig));
            }
            catch (OBRIVIA.Exceptions.LocalizedException e)
            {
                return Json(OBRIVIA.Backend.Models.AjaxError.AjaxGenericException("Error getting scheduler view configuration", e, Response));
            }
        }
    }
}
