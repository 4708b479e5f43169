using System.IO.Compression;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Utilities;

namespace OBRIVIA.UI
{
    /// <summary>The files folder (setting FilesFolder) of the file, image, document and upload classes.</summary>
    public static class FileStore
    {
        /// <summary>The full path of a path inside the files folder.</summary>
        public static string PathOf(params string[] parts) => Inside(Path.GetFullPath(Config.AppSettings["FilesFolder"]?.Value ?? "files"), parts);

        /// <summary>The full path of a path inside a folder; a path that leaves it throws.</summary>
        public static string Inside(string folder, params string[] parts)
        {
            string path = Path.GetFullPath(Path.Combine([folder, .. parts.Select(p => p ?? "")]));
            if (path != folder && !path.StartsWith(folder.TrimEnd('/') + "/")) throw new LocalizedException("Invalid path");
            return path;
        }

        /// <summary>A file name without folders; an empty one throws.</summary>
        public static string Name(string name) => Path.GetFileName(name ?? "") is { Length: > 0 } n ? n : throw new LocalizedException("The file has no name");

        /// <summary>Appends a part to a file a partial upload started (path.part); the last part completes it.</summary>
        public static void Append(string path, string base64, bool last)
        {
            if (!System.IO.File.Exists(path + ".part")) throw new LocalizedException("No upload of this file started");
            Write(path + ".part", base64, true);
            if (last) System.IO.File.Move(path + ".part", path, true);
        }

        /// <summary>Writes or appends base64 contents (a data URL's too) to a file, making its folder.</summary>
        public static void Write(string path, string base64, bool append = false)
        {
            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(base64?.Split(',')[^1] ?? "");
            }
            catch (FormatException)
            {
                throw new LocalizedException("The contents are no base64");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var stream = new FileStream(path, append ? FileMode.Append : FileMode.Create);
            stream.Write(bytes);
        }

        /// <summary>Zips files (name in the zip, path); answers a download token, valid a day, that deletes the zip after download.</summary>
        public static string Zip(IEnumerable<(string Name, string Path)> files, string zipName)
        {
            string zipPath = PathOf("temp", Guid.NewGuid() + ".zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                foreach (var file in files) zip.CreateEntryFromFile(file.Path, file.Name);
            return Download.CreateToken(zipPath, zipName, DateTime.Now.AddDays(1), true);
        }

        /// <summary>Deletes a token's file and the token.</summary>
        public static void Remove(string token)
        {
            if (Download.GetDocumentFromToken(token) is Download download) System.IO.File.Delete(download.Path);
            Utilities.SQL.SQLUtilities.ExecuteNonQuery("DELETE FROM dbo.Downloads WHERE Token = @token", parameters: new { token });
        }

        /// <summary>Runs a process, when named, on an object's row by its id; a failure throws.</summary>
        public static void RunProcess(string processName, string objectName, string objectId)
        {
            if (string.IsNullOrEmpty(processName)) return;
            string keyField = EntityCollection.GetDefinition(objectName)["KeyFields"].ToString().Split(',')[0];
            var result = Process.ExecProcessChain(processName, objectName, $"{keyField} = '{objectId?.Replace("'", "''")}'", null, null);
            if (!result.Success) throw new LocalizedException(result.Message);
        }
    }
}
