using System.Text;
using OBRIVIA.Backend.Models.ui.ReportControllerModel;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
    /// <summary>
    /// The DevExpress reports of dbo.Reports.
    /// </summary>
    public static class ReportDevExpress
    {
        public static DevExpressReport LoadReportLayout(string reportName)
        {
            var layout = SQLUtilities.GetValueSQL("SELECT Layout FROM dbo.Reports WHERE ReportName = @reportName", parameters: new { reportName })
                ?? throw new LocalizedException($"Report {reportName} not found");
            return new DevExpressReport { ReportName = reportName, Layout = Encoding.UTF8.GetBytes(layout.ToString()) };
        }
    }
}
