using System.Text.Json.Nodes;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Upload modules (TypeId 'upload'): settings Folder (inside the files folder) and Extensions (a comma list; none: any).
    /// </summary>
    public static class Upload
    {
        /// <summary>
        /// An upload module's folder and allowed extensions.
        /// </summary>
        public static object GetConfig(string objectName, string objectWhere, string moduleName, string pageName)
        {
            var module = new Module(moduleName);
            return new { Folder = module.Settings["Folder"]?.ToString(), Extensions = module.Settings["Extensions"]?.ToString() };
        }

        /// <summary>
        /// Writes a file into an upload module's folder (path), refusing an extension the module does not allow; answers its name and folder.
        /// </summary>
        public static object UploadFile(string base64, string name, string path, string mode, string objectName, string propertyName, object formValues)
        {
            var settings = SQLUtilities.GetRows("SELECT Settings FROM dbo.Modules WHERE CASE WHEN TypeId = 'upload' THEN Settings::json->>'Folder' END = @path", parameters: new { path }).FirstOrDefault()
                ?? throw new LocalizedException($"Folder {path} takes no uploads");
            string extensions = JsonNode.Parse(settings["Settings"].ToString())["Extensions"]?.ToString() ?? "";
            name = Path.GetFileName(name ?? "");
            if (name == "") throw new LocalizedException("The file has no name");
            string extension = Path.GetExtension(name).TrimStart('.').ToLowerInvariant();
            if (extensions.Trim() != "" && !extensions.Split(',').Select(e => e.Trim().TrimStart('.').ToLowerInvariant()).Contains(extension))
                throw new LocalizedException($"Files .{extension} are not allowed here");
            FileStore.Write(FileStore.PathOf(path, name), base64);
            return new { Name = name, Path = path };
        }
    }
}
