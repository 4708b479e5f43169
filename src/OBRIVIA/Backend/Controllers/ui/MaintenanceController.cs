using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Services.Maintenance;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// Controller for the maintenance status.
    /// </summary>
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class MaintenanceController : FLXController
    {
        /// <summary>
        /// Get whether a database update is available.
        /// </summary>
        [HttpPost]
        public ActionResult GetStatus([FromServices] Maintenance maintenance) => Json(maintenance.GetStatus());
    }
}
