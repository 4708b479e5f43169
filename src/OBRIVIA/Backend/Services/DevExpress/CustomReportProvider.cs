using DevExpress.XtraReports.Services;
using DevExpress.XtraReports.UI;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Services.DevExpress
{
    /// <summary>
    /// Sets the object data sources of a report from the application's services.
    /// </summary>
    public interface IObjectDataSourceInjector
    {
        void Process(XtraReport report);
    }

    /// <summary>
    /// Gives a report from its stored layout, with its object data sources injected.
    /// </summary>
    public class CustomReportProvider : IReportProvider
    {
        private readonly IObjectDataSourceInjector injector;

        public CustomReportProvider(IObjectDataSourceInjector injector) => this.injector = injector;

        public XtraReport GetReport(string id, ReportProviderContext context)
        {
            var report = new XtraReport();
            report.LoadLayoutFromXml(new MemoryStream(ReportDevExpress.LoadReportLayout(id).Layout));
            injector.Process(report);
            return report;
        }
    }
}
