/*
 * Reports maintenance mode as enabled when the first data model loaded for the
 * ConfConnectionString connection has UpdateAvailable set.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Configuration;
using OBRIVIA.Models.ui;
using MaintenanceControllerModel = OBRIVIA.Models.ui.MaintenanceControllerModel;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Backend.Services.Maintenance
{
    public sealed class Maintenance
    {
        private readonly IApplicationInfoProvider _appInfo;
        private readonly IConfiguration _cfg;
        public Maintenance(IApplicationInfoProvider appInfo, IConfiguration cfg) { _appInfo = appInfo; _cfg = cfg; }
        public MaintenanceControllerModel.MaintenanceStatusResponse GetStatus(System.Threading.CancellationToken ct = default)
        {
            bool enabled = false;
            string confConn = "";
            // The connection string is assigned inside the condition; when it is missing or blank,
            // nothing is loaded and maintenance reports as disabled.
            if (!String.IsNullOrWhiteSpace(confConn = _cfg.GetConnectionString("ConfConnectionString")))
            {
                var model = Util.LoadDataModels(confConn, "ConfConnectionString").FirstOrDefault();
                // Having no model at all also yields disabled.
                enabled = model != null && model.UpdateAvailable;
            }
            return new MaintenanceControllerModel.MaintenanceStatusResponse
            {
                Enabled = enabled
            };
        }
    }
}
