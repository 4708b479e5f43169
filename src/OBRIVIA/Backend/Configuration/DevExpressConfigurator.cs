/*
 * Registers the reporting services on the service collection. It first passes every configured
 * connection string to the report data layer, then registers scoped storage, provider and
 * data-source injector implementations. It returns the same collection so calls can be chained.
 */
using DevExpress.DataAccess;
using DevExpress.XtraReports.Services;
using DevExpress.XtraReports.Web.Extensions;
using OBRIVIA.Backend.Services.DevExpress;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;

namespace OBRIVIA.Backend.Configuration
{
    /// <summary>
    /// Configuration for DevExpress service.
    /// </summary>
    public static class DevExpressConfigurator
    {
        /// <summary>
        /// Configure DevExpress connection.
        /// </summary>
        public static IServiceCollection ConfigureDevExpress(this IServiceCollection services, IConfiguration configuration)
        {
            // AsEnumerable(true) makes the keys relative to the ConnectionStrings section, so the
            // report layer sees bare connection names.
            DefaultConnectionStringProvider.AssignConnectionStrings(configuration.GetSection("ConnectionStrings").AsEnumerable(true).ToDictionary(x => x.Key, x => x.Value));

            // Scoped lifetimes give each request scope its own instance of these services.
            services.AddScoped<ReportStorageWebExtension, CustomReportStorage>();
            services.AddScoped<IReportProvider, CustomReportProvider>();
            services.AddScoped<IObjectDataSourceInjector, ObjectDataSourceInjector>();

            return services;
        }
    }
}
