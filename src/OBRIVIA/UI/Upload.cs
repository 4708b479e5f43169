using System.Text.Json.Nodes;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
    /// <summary>Upload modules (TypeId 'upload'): settings Folder (inside the files folder) and Extensions (a comma list; none: any).</summary>
    public static class Upload
    {
        /// <summary>An upload module's folder and allowed extensions.</summary>
        public static object GetConfig(string objectName, string objectWhere, string moduleName, string pageName) => new Module(moduleName).Settings;

        /// <summary>Writes a file into an upload module's folder (path), refusing an extension it does not allow; answers its name and folder.</summary>
        public static object UploadFile(string base64, string name, string path, string mode, string objectName, string propertyName, object formValues)
        {
            var settings = SQLUtilities.GetValueSQL("SELECT Settings FROM dbo.Modules WHERE CASE WHEN TypeId = 'upload' THEN Settings::json->>'Folder' END = @path", parameters: new { path })
                ?? throw new LocalizedException($"Folder {path} takes no uploads");
            string extensions = JsonNode.Parse(settings.ToString())["Extensions"]?.ToString() ?? "", extension = Path.GetExtension(name = FileStore.Name(name)).TrimStart('.').ToLower();
            if (extensions != "" && !extensions.ToLower().Split(',').Select(e => e.Trim()).Contains(extension)) throw new LocalizedException($"Files .{extension} are not allowed here");
            FileStore.Write(FileStore.PathOf(path, name), base64);
            return new { Name = name, Path = path };
        }
    }
}
