// Plays the DevExpress report host's part, which no program here does: asks the report storage for the report list and
// each report's layout, and the report provider for each report with its object data sources injected, and prints them.
// Run from a folder whose conf/appsettings.json, or the environment (ConnectionStrings__ConfConnectionString), names the database.
using DevExpress.DataAccess.ObjectBinding;
using DevExpress.XtraReports.Services;
using DevExpress.XtraReports.Web.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using OBRIVIA.Backend.Configuration;

var services = new ServiceCollection().AddSingleton(OBRIVIA.Config.Configuration).ConfigureDevExpress(OBRIVIA.Config.Configuration);
using var scope = services.BuildServiceProvider().CreateScope();
var storage = scope.ServiceProvider.GetRequiredService<ReportStorageWebExtension>();
var provider = scope.ServiceProvider.GetRequiredService<IReportProvider>();
foreach (var url in storage.GetUrls())
{
    Console.WriteLine($"report {url.Key}: {url.Value}, layout {storage.GetData(url.Key).Length} bytes");
    var report = provider.GetReport(url.Key, new ReportProviderContext());
    foreach (ObjectDataSource dataSource in report.ComponentStorage.OfType<ObjectDataSource>())
        Console.WriteLine($"  data source {dataSource.Name}: {dataSource.DataSource?.GetType().FullName}");
}
