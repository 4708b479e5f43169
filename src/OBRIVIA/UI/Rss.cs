using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Xml.Linq;
using OBRIVIA.Exceptions;

namespace OBRIVIA.UI
{
    /// <summary>
    /// RSS module: the items of a feed (RSS or Atom) rendered with the module's template.
    /// </summary>
    public static class Rss
    {
        private static readonly HttpClient client = new();

        /// <summary>
        /// The items of the feed at the module's URL (setting Url, with placeholders).
        /// </summary>
        public static object GetHTML(string objectName, string objectWhere, string moduleName, string pageName)
        {
            var data = new ModuleData(objectName, objectWhere, moduleName);
            var items = ReadFeed(Module.Fill(data.Module.Settings["Url"]?.ToString(), data.Row));
            return new { data.Title, Html = string.Concat(items.Select(data.Render)), Items = items };
        }

        /// <summary>
        /// The newest item of the product's release feed (setting ReleaseFeedUrl).
        /// </summary>
        public static Dictionary<string, object> GetVersionInfo(string objectName, string objectWhere, string moduleName, string pageName)
            => ReadFeed(Config.AppSettings["ReleaseFeedUrl"]?.Value)
                .OrderByDescending(i => DateTimeOffset.TryParse(i.GetValueOrDefault("pubDate")?.ToString() ?? i.GetValueOrDefault("updated")?.ToString(), CultureInfo.InvariantCulture, out var date) ? date : DateTimeOffset.MinValue)
                .FirstOrDefault() ?? throw new LocalizedException("The release feed has no items");

        /// <summary>
        /// The items (or entries) of a feed, each a dictionary of its elements' values (a link's href).
        /// </summary>
        private static List<Dictionary<string, object>> ReadFeed(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) throw new LocalizedException("The feed has no URL");
            try
            {
                return XDocument.Parse(client.GetStringAsync(url).GetAwaiter().GetResult()).Descendants().Where(e => e.Name.LocalName is "item" or "entry")
                    .Select(e => e.Elements().GroupBy(c => c.Name.LocalName).ToDictionary(g => g.Key, g => (object)(g.First().Attribute("href")?.Value ?? g.First().Value), StringComparer.OrdinalIgnoreCase))
                    .ToList();
            }
            catch (Exception e)
            {
                throw new LocalizedException($"The feed {url} could not be read", inner: e);
            }
        }
    }
}
