using OBRIVIA.Exceptions;
using OBRIVIA.Objects;

namespace OBRIVIA.UI
{
    /// <summary>An object's folder: files folder's browser/ObjectName/key values of the row objectWhere picks.</summary>
    public static class FileBrowser
    {
        /// <summary>Acts on a path's entries (actionType "newfolder", "delete" or "download" the selected ones: DownloadLink), then lists it.</summary>
        public static object GetData(string objectName, string objectWhere, string moduleName, string actionType, string[] selectedEntries, string newFolderName, string path)
        {
            string folder = FileStore.Inside(Folder(objectName, objectWhere), path ?? "");
            var selected = (selectedEntries ?? []).Select(e => FileStore.Inside(folder, e)).ToList();
            string link = null;
            actionType = actionType?.ToLower();
            if (actionType == "newfolder") Directory.CreateDirectory(FileStore.Inside(folder, FileStore.Name(newFolderName)));
            if (actionType == "delete")
                foreach (string entry in selected)
                    if (Directory.Exists(entry)) Directory.Delete(entry, true); else System.IO.File.Delete(entry);
            if (actionType == "download")
                link = FileStore.Zip(selected.SelectMany(e => Directory.Exists(e) ? Directory.GetFiles(e, "*", SearchOption.AllDirectories) : [e]).Select(f => (Path.GetRelativePath(folder, f), f)), "files.zip");
            return new
            {
                Path = path ?? "",
                DownloadLink = link,
                Entries = Directory.CreateDirectory(folder).GetFileSystemInfos().OrderBy(e => e is FileInfo).ThenBy(e => e.Name)
                    .Select(e => new { e.Name, IsFolder = e is DirectoryInfo, Size = (e as FileInfo)?.Length, Modified = e.LastWriteTime })
            };
        }

        /// <summary>Writes a file into a path of the folder (docAction "replace" overwrites); partialUpload starts it. Answers the listing.</summary>
        public static object SetDocument(string objectName, string objectWhere, string moduleName, string documentName, string documentType, string base64, string docAction, bool partialUpload, string currentPath)
        {
            string file = FilePath(objectName, objectWhere, currentPath, documentName);
            if (System.IO.File.Exists(file) && docAction != "replace") throw new LocalizedException($"{Path.GetFileName(file)} already exists");
            FileStore.Write(partialUpload ? file + ".part" : file, base64);
            return GetData(objectName, objectWhere, moduleName, null, null, null, currentPath);
        }

        /// <summary>Appends a part to a file SetDocument started; the last one completes it. Answers the listing.</summary>
        public static object AppendToDocument(string objectName, string objectWhere, string moduleName, string documentName, string currentPath, string base64, bool lastAppend)
        {
            FileStore.Append(FilePath(objectName, objectWhere, currentPath, documentName), base64, lastAppend);
            return GetData(objectName, objectWhere, moduleName, null, null, null, currentPath);
        }

        /// <summary>Removes the object's folder.</summary>
        public static bool RemoveDocument(string objectName, string objectWhere, string moduleName)
        {
            string folder = Folder(objectName, objectWhere);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            return true;
        }

        private static string Folder(string objectName, string objectWhere)
        {
            var row = new EntityObject(objectName, objectWhere);
            return FileStore.PathOf("browser", objectName, string.Join("_", row.KeyFields.Select(k => row[k])));
        }

        private static string FilePath(string objectName, string objectWhere, string path, string name) => FileStore.Inside(Folder(objectName, objectWhere), path ?? "", FileStore.Name(name));
    }
}
