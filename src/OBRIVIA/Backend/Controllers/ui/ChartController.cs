/*
 * Serves chart data to the UI through two POST actions. One builds chart HTML from an object name,
 * two filters, a module and a page; the other loads settings by chart setting name. Both hand
 * their request fields straight to the static Chart helpers.
 */
using System.Linq;
using OBRIVIA.Backend.Models;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.UI;
using OBRIVIA.Utilities.General;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using PostSharp.Patterns.Diagnostics;
using Newtonsoft.Json.Linq;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// This is the Controller for all actions from the ChartController
    /// </summary>
    [Microsoft.AspNetCore.Mvc.Route("api/backend/[controller]/[action]")]
    [Microsoft.AspNetCore.Mvc.ApiController]
    public class ChartController : Controllers.FLXController
    {
        #region Charts

        /// <summary>
        /// Gets HTML for charts
        /// </summary>
        [Log]
        [BlacklistCheck]
        [Compress]
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public ActionResult GetHTML(ChartControllerModel.GetHTML getHtml)
        {
            try
            {
                // ObjectWhere and AdditionalWhere are passed separately, leaving any combination
                // of them to Chart.GetHTML.
                return Json(Chart.GetHTML(getHtml.ObjectName, getHtml.ObjectWhere, getHtml.AdditionalWhere, getHtml.ModuleName, getHtml.PageName));
            }
            catch (LocalizedException ex)
            {
                // Only LocalizedException becomes an error payload via AjaxGenericException. Other
                // exception types are not caught here and leave the action.
                return Json(AjaxError.AjaxGenericException("Error getting chart HTML", ex, Response));
            }
        }

        /// <summary>
        /// Gets chart settings
        /// </summary>
        [Log]
        [BlacklistCheck]
        [Compress]
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public ActionResult GetSettings(ChartControllerModel.GetSettings getSettings)
        {
            try
            {
                return Json(Chart.GetSettings(getSettings.ChartSettingName));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting chart settings", ex, Response));
            }
        }
        #endregion

    }
}
