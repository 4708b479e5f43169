/*
 * Supplies stored report layouts to the DevExpress web reporting components. GetData loads a
 * layout by report name, and GetUrls lists DevExpress-type reports from sysReports as
 * name-to-description pairs.
 */
using System.Collections.Generic;
using DevExpress.XtraReports.Web.Extensions;
using OBRIVIA.Backend.Models.ui.ReportControllerModel;
using OBRIVIA.UI;
using OBRIVIA.Web;

namespace OBRIVIA.Backend.Services.DevExpress
{
    public class CustomReportStorage : ReportStorageWebExtension
    {
        public override byte[] GetData(string reportName)
        {
            DevExpressReport report = ReportDevExpress.LoadReportLayout(reportName);
            return report.Layout;
        }

        public override Dictionary<string, string> GetUrls()
        {
            var reportCollection = new Objects.EntityCollection("sysReports", "Reports.TypeId in ('devexpress','devexpressfile')", GlobalVars.ConfToken);
            Dictionary<string, string> urls = new Dictionary<string, string>();

            foreach (var item in reportCollection)
            {
                var key = item["ReportName"]?.ToString() ?? "";
                var value = item["ReportDescrip"]?.ToString() ?? "";
                // Dictionary.Add throws on a repeated key, so two reports with the same name, or
                // two with no name, make the whole listing fail.
                urls.Add(key, value);
            }

            return urls;
        }
    }
}
