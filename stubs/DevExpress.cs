// Stand-in for DevExpress reporting (XtraReports), which no registry serves here: the types the project uses,
// with only the members it calls. A report is its REPX layout (XML); no rendering is done.
using System.Xml.Linq;
using DevExpress.DataAccess.ObjectBinding;
using DevExpress.XtraReports.UI;

namespace DevExpress.DataAccess
{
    /// <summary>The connection strings that reports' SQL data sources may name.</summary>
    public static class DefaultConnectionStringProvider
    {
        public static Dictionary<string, string> ConnectionStrings { get; } = new();

        public static void AssignConnectionStrings(Dictionary<string, string> connectionStrings)
        {
            foreach (var pair in connectionStrings) ConnectionStrings[pair.Key] = pair.Value;
        }
    }
}

namespace DevExpress.DataAccess.ObjectBinding
{
    /// <summary>A data source whose DataSource is a type (to be resolved) or an object.</summary>
    public class ObjectDataSource
    {
        public string Name { get; set; }
        public object DataSource { get; set; }
    }
}

namespace DevExpress.XtraReports.UI
{
    /// <summary>A report loaded from its layout: its name and the data sources its layout declares.</summary>
    public class XtraReport
    {
        public string Name { get; set; }
        public List<object> ComponentStorage { get; } = new();

        /// <summary>Reads the layout's report name and its ObjectDataSource items (ObjectType, Name, DataSource as a type name).</summary>
        public void LoadLayoutFromXml(Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            Name = (string)root.Attribute("Name");
            foreach (var item in root.Descendants().Where(e => ((string)e.Attribute("ObjectType") ?? "").Contains("ObjectDataSource")))
            {
                string type = (string)item.Attribute("DataSource");
                ComponentStorage.Add(new ObjectDataSource { Name = (string)item.Attribute("Name"), DataSource = type == null ? null : Type.GetType(type) ?? (object)type });
            }
        }
    }
}

namespace DevExpress.XtraReports.Native.Data
{
    public class UniqueDataSourceEnumerator
    {
        public IEnumerable<object> EnumerateDataSources(XtraReport report, bool includeSubreports) => report.ComponentStorage.Distinct();
    }
}

namespace DevExpress.XtraReports.Services
{
    public class ReportProviderContext { }

    /// <summary>Gives the report of an id to the report host.</summary>
    public interface IReportProvider
    {
        XtraReport GetReport(string id, ReportProviderContext context);
    }
}

namespace DevExpress.XtraReports.Web.Extensions
{
    /// <summary>The report host's storage of report layouts by url.</summary>
    public abstract class ReportStorageWebExtension
    {
        public virtual byte[] GetData(string url) => throw new NotSupportedException();
        public virtual Dictionary<string, string> GetUrls() => new();
    }
}
