using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using OBRIVIA.Data;
using OBRIVIA.Models.ui;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;
using SkiaSharp;

namespace OBRIVIA.Utilities.General
{
    /// <summary>
    /// General utilities.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Writes a top-level key of conf/appsettings.json.
        /// </summary>
        public static void UpdateJson(string key, string value)
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), "conf", "appsettings.json");
            var json = JsonNode.Parse(File.ReadAllText(path));
            json[key] = value;
            File.WriteAllText(path, json.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        public static void LogError(string message, string source) => Log("Error", message, source);

        public static void LogWarning(string message, string source) => Log("Warning", message, source);

        private static void Log(string type, string message, string source)
        {
            var user = GlobalVars.ConfToken.UserSecurity;
            SQLUtilities.ExecuteNonQuery("INSERT INTO dbo.Logs (LogType, Source, Message, UserName, UserId) VALUES (@type, @source, @message, @userName, @userId)",
                parameters: new { type, source, message, userName = user.UserName, userId = user.UserId });
        }

        public static bool IsBlank(object value) => value == null || value == DBNull.Value || string.IsNullOrWhiteSpace(value.ToString());

        /// <summary>
        /// A PNG thumbnail of an image file within width x height (200 x 200 when not given), in proportion; null when the file is no image.
        /// </summary>
        public static byte[] GetMiniature(string path, int width, int height)
        {
            using var bitmap = SKBitmap.Decode(path);
            if (bitmap == null) return null;
            float scale = Math.Min(1f, Math.Min((width > 0 ? width : 200f) / bitmap.Width, (height > 0 ? height : 200f) / bitmap.Height));
            using var resized = bitmap.Resize(new SKImageInfo(Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale))), new SKSamplingOptions(SKFilterMode.Linear));
            using var image = SKImage.FromBitmap(resized);
            return image.Encode(SKEncodedImageFormat.Png, 100).ToArray();
        }

        /// <summary>
        /// The data models of dbo.DbConnectionStrings for a connection id, with whether their NuGet feed has a newer version.
        /// </summary>
        public static List<DataModel> LoadDataModels(string connectionString, string connStringId)
        {
            using var dataManager = new DataManager(connectionString);
            string currentVersion = dataManager.ExecuteScalar("select dbo.fNet_GetCurrentVersion()")?.ToString() ?? "1.0.0.0";
            return dataManager.DataTable("SELECT ConnStringId, PackageId, NugetUrl, PreReleaseVersions FROM dbo.DbConnectionStrings WHERE Active = 1 AND ConnStringId = @connStringId", new { connStringId })
                .Rows.Cast<DataRow>().Select(row => new DataModel
                {
                    ConnStringId = row["ConnStringId"].ToString(),
                    PackageId = row["PackageId"]?.ToString(),
                    NugetUrl = row["NugetUrl"]?.ToString(),
                    CurrentVersion = currentVersion,
                    NewVersion = NewestVersion(row["NugetUrl"]?.ToString(), row["PackageId"]?.ToString(), row["PreReleaseVersions"] != DBNull.Value && Convert.ToBoolean(row["PreReleaseVersions"]))
                }).ToList();
        }

        /// <summary>
        /// The newest version of a package on a NuGet v3 feed, or null when it can't be read.
        /// </summary>
        public static string NewestVersion(string nugetUrl, string packageId, bool preRelease)
        {
            if (IsBlank(nugetUrl) || IsBlank(packageId)) return null;
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                var index = JsonNode.Parse(client.GetStringAsync(nugetUrl).Result);
                string baseAddress = index["resources"].AsArray().First(r => r["@type"].ToString().StartsWith("PackageBaseAddress"))["@id"].ToString().TrimEnd('/');
                var versions = JsonNode.Parse(client.GetStringAsync($"{baseAddress}/{packageId.ToLowerInvariant()}/index.json").Result)["versions"].AsArray().Select(v => v.ToString());
                return versions.Where(v => preRelease || !v.Contains('-')).OrderBy(v => Version.Parse(v.Split('-')[0])).LastOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
