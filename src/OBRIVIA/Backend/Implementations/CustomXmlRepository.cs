using System.Data;
using System.Xml.Linq;
using Microsoft.AspNetCore.DataProtection.Repositories;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.Backend.Implementations
{
    /// <summary>
    /// Keeps the data-protection keys in dbo.DataProtectionKeys.
    /// </summary>
    public class CustomXmlRepository : IXmlRepository
    {
        public CustomXmlRepository(IServiceCollection services) { }

        public IReadOnlyCollection<XElement> GetAllElements()
            => SQLUtilities.ExecuteSqlToDataTable("SELECT Xml FROM dbo.DataProtectionKeys").Rows.Cast<DataRow>().Select(r => XElement.Parse(r["Xml"].ToString())).ToList();

        public void StoreElement(XElement element, string friendlyName)
            => SQLUtilities.ExecuteNonQuery("INSERT INTO dbo.DataProtectionKeys (FriendlyName, Xml) VALUES (@friendlyName, @xml)", parameters: new { friendlyName, xml = element.ToString(SaveOptions.DisableFormatting) });
    }
}
