/*
 * Serves kanban data as POST endpoints under api/backend/Kanban/{action}. GetKanban forwards a
 * board query, and GetKanbanColumn forwards the same query plus a ColumnId. Both return the Kanban
 * result as JSON, and a LocalizedException becomes an AjaxError payload.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Exceptions;
using OBRIVIA.UI;
using Microsoft.AspNetCore.Mvc;
using static OBRIVIA.Backend.Models.ui.KanbanControllerModel;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// Controller for managing kanban.
    /// </summary>
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class KanbanController : FLXController
    {
        /// <summary>
        /// Get kanban.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetKanban(GetKanban getKanban)
        {
            try
            {
                // The object, where clause, module, additional where, search id and filter values
                // are passed through in that order, with no checks here.
                return Json(Kanban.GetKanban(getKanban.ObjectName, getKanban.ObjectWhere, getKanban.ModuleName, getKanban.AdditionalWhere, getKanban.searchId, getKanban.filterValues));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting kanban", ex, Response));
            }
        }

        /// <summary>
        /// Get kanban column.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetKanbanColumn(GetKanbanColumn getKanbanColumn)
        {
            try
            {
                // The arguments follow GetKanban's order, with ColumnId inserted before searchId
                // and filterValues, so a client can repost the board's fields with a column id
                // added.
                return Json(Kanban.GetKanbanColumn(getKanbanColumn.ObjectName, getKanbanColumn.ObjectWhere, getKanbanColumn.ModuleName, getKanbanColumn.AdditionalWhere, getKanbanColumn.ColumnId, getKanbanColumn.searchId, getKanbanColumn.filterValues));
            }
            catch (LocalizedException ex)
            {
                // This uses the same message text as GetKanban, so the message alone does not show
                // which of the two actions failed.
                return Json(AjaxError.AjaxGenericException("Error getting kanban", ex, Response));
            }
        }
    }
}
