using System.Collections.Generic;
using System.IO.Compression;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Utilities;

namespace OBRIVIA.UI
{
    /// <summary>
    /// The files folder (setting FilesFolder) that the file, image, document and upload jobs share.
    /// </summary>
    public static class FileStore
    {
        /// <summary>
        /// The full path of a path inside the files folder.
        /// </summary>
        public static string PathOf(params string[] parts) => Inside(Path.GetFullPath(Config.AppSettings["FilesFolder"]?.Value ?? "files"), parts);

        /// <summary>
        /// The full path of a path inside a folder; a path that leaves the folder throws.
        /// </summary>
        public static string Inside(string folder, params string[] parts)
        {
            string path = Path.GetFullPath(Path.Combine(parts.Select(p => p ?? "").Prepend(folder).ToArray()));
            if (path != folder && !path.StartsWith(folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)) throw new LocalizedException("Invalid path");
            return path;
        }

        /// <summary>
        /// Writes base64 contents (a data URL's too) to a file, or appends them, making its folder.
        /// </summary>
        public static void Write(string path, string base64, bool append = false)
        {
            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String((base64 ?? "").Substring((base64 ?? "").IndexOf(',') + 1));
            }
            catch (FormatException)
            {
                throw new LocalizedException("The file's contents are no base64");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var stream = new FileStream(path, append ? FileMode.Append : FileMode.Create);
            stream.Write(bytes);
        }

        /// <summary>
        /// Zips files (name in the zip, path) into a temporary file; answers a download token, valid a day, that deletes it after download.
        /// </summary>
        public static string Zip(IEnumerable<(string Name, string Path)> files, string zipName)
        {
            string zipPath = PathOf("temp", Guid.NewGuid().ToString("N") + ".zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                foreach (var file in files) zip.CreateEntryFromFile(file.Path, file.Name);
            return Download.CreateToken(zipPath, zipName, DateTime.Now.AddDays(1), true);
        }

        /// <summary>
        /// Deletes a token's file and the token.
        /// </summary>
        public static void Remove(string token)
        {
            if (Download.GetDocumentFromToken(token) is Download download) System.IO.File.Delete(download.Path);
            Utilities.SQL.SQLUtilities.ExecuteNonQuery("DELETE FROM dbo.Downloads WHERE Token = @token", parameters: new { token });
        }

        /// <summary>
        /// Runs a process on an object's row (by its id) when a name is given; a process that fails throws.
        /// </summary>
        public static void RunProcess(string processName, string objectName, string objectId)
        {
            if (string.IsNullOrEmpty(processName)) return;
            string keyField = EntityCollection.GetDefinition(objectName)["KeyFields"].ToString().Split(',')[0];
            var result = Process.ExecProcessChain(processName, objectName, $"{keyField} = '{objectId?.Replace("'", "''")}'", null, null);
            if (!result.Success) throw new LocalizedException(result.Message);
        }
    }
}
