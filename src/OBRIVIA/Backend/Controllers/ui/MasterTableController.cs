/*
 * Serves generic table maintenance for the UI through POST actions under
 * api/backend/MasterTable/{action}. Each action forwards a table name from a
 * MasterTableControllerModel request to the MasterTable method of the same name and returns that
 * method's result as JSON. For writes it also forwards key and value sets. GetSettings and
 * GetTableData only read; Insert takes values, Update takes keys and values, and Delete takes
 * keys. A LocalizedException in any action becomes an AjaxError payload with that action's own
 * message.
 */
using System.Web;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Exceptions;
using OBRIVIA.UI;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models;
using static OBRIVIA.Backend.Models.ui.MasterTableControllerModel;

namespace OBRIVIA.Backend.Controllers.ui
{
    #region snippet_Class
    /// <summary>
    /// [ApiController] binds each request model from the body and returns a 400 for an invalid
    /// model before the action runs.
    /// </summary>
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class MasterTableController : FLXController
    {
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetSettings(GetSettings getSettings)
        {
            try
            {
                // Only TableName is read from the request, and MasterTable works out which
                // settings come back.
                return Json(MasterTable.GetSettings(getSettings.TableName));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting settings", ex, this.Response));
            }
        }

        /// <summary>
        /// Obtiene datos de las tablas.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetTableData(GetTableData getTableData)
        {
            try
            {
                // As with GetSettings, the table name is the only input, so no paging or filtering
                // reaches MasterTable.GetTableData from here.
                return Json(MasterTable.GetTableData(getTableData.TableName));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting table data", ex, this.Response));
            }
        }

        /// <summary>
        /// Insert row
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult Insert(Insert insert)
        {
            try
            {
                // Only the values are passed here, with no keys, unlike Update and Delete.
                return Json(MasterTable.Insert(insert.TableName, insert.values));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error inserting", ex, this.Response));
            }
        }

        /// <summary>
        /// Update a row
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult Update(Update update)
        {
            try
            {
                // The keys go before the values, matching the order MasterTable.Update declares
                // its parameters.
                return Json(MasterTable.Update(update.TableName, update.keys, update.values));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error updating", ex, this.Response));
            }
        }

        /// <summary>
        /// Delete a row
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult Delete(Delete delete)
        {
            try
            {
                // Only the keys are passed; no values are needed to remove a row.
                return Json(MasterTable.Delete(delete.TableName, delete.keys));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error deleting", ex, this.Response));
            }
        }
    }
}
#endregion
